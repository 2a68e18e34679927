using System.Collections.Generic;

/// <summary>
/// One ad configuration: the networks it uses with their ids, and the banner and interstitial
/// mediations by placement alias. Made by AdSystemProfileParserJSON.
/// </summary>
public class AdSystemProfile
{
	private Dictionary<string, Dictionary<string, string>> m_sdk_ids;
	private Dictionary<string, AdMediation> m_banner_mediations;
	private Dictionary<string, AdMediation> m_interstitial_mediations;

	public AdSystemProfile(Dictionary<string, Dictionary<string, string>> sdk_ids,
		Dictionary<string, AdMediation> banner_mediations,
		Dictionary<string, AdMediation> interstitial_mediations)
	{
		m_sdk_ids = sdk_ids;
		m_banner_mediations = banner_mediations;
		m_interstitial_mediations = interstitial_mediations;
	}

	/// <summary>
	/// The ids of the network with this identity, or null when the profile does not use it.
	/// </summary>
	public Dictionary<string, string> get_id_dictionary(string identity)
	{
		Dictionary<string, string> ids;
		return m_sdk_ids.TryGetValue(identity, out ids) ? ids : null;
	}

	/// <summary>
	/// The banner mediation of this alias, or null when the profile has none.
	/// </summary>
	public AdMediation get_banner_mediation(string placement_alias)
	{
		AdMediation mediation;
		return m_banner_mediations.TryGetValue(placement_alias, out mediation) ? mediation : null;
	}

	/// <summary>
	/// The interstitial mediation of this alias, or null when the profile has none.
	/// </summary>
	public AdMediation get_interstitial_mediation(string placement_alias)
	{
		AdMediation mediation;
		return m_interstitial_mediations.TryGetValue(placement_alias, out mediation) ? mediation : null;
	}
}
