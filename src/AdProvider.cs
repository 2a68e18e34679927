/// <summary>
/// One entry of a mediation: which network to ask, and what to ask it with.
/// </summary>
public class AdProvider
{
	/// <summary>
	/// The network's identity, as its adapter's get_identity returns it, e.g. "AdMob".
	/// </summary>
	public string m_provider;

	/// <summary>
	/// Passed to IInterstitial.show and cache; the network echoes it back as "provider: placement".
	/// </summary>
	public string m_placement_id;

	/// <summary>
	/// Banners only: seconds between banner refreshes.
	/// </summary>
	public int m_refresh_seconds;

	/// <summary>
	/// Banners only: passed to IBanner.enable, e.g. "HasInternet" or "NoInternet" for InternalBanner,
	/// or the ad space for Flurry.
	/// </summary>
	public string m_params;

	public AdProvider(string provider, string placement_id, int refresh_seconds, string params_in)
	{
		m_provider = provider;
		m_placement_id = placement_id;
		m_refresh_seconds = refresh_seconds;
		m_params = params_in;
	}
}
