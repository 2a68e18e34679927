using System.Collections.Generic;

/// <summary>
/// The providers of one placement alias, in the order they are tried. A cursor marks the provider
/// tried last: first_provider starts again from the top, next_provider moves down the list.
/// </summary>
public class AdMediation
{
	private string m_placement_alias;
	private List<AdProvider> m_providers;
	private int m_current = -1;

	public AdMediation(string placement_alias, List<AdProvider> providers)
	{
		m_placement_alias = placement_alias;
		m_providers = providers;
	}

	public string get_placement_alias()
	{
		return m_placement_alias;
	}

	/// <summary>
	/// The first provider, or null when the list is empty.
	/// </summary>
	public AdProvider first_provider()
	{
		m_current = 0;
		return current_provider();
	}

	/// <summary>
	/// The provider after the one tried last, or null when all have been tried.
	/// </summary>
	public AdProvider next_provider()
	{
		if (m_current < m_providers.Count)
		{
			m_current++;
		}
		return current_provider();
	}

	private AdProvider current_provider()
	{
		return m_current < m_providers.Count ? m_providers[m_current] : null;
	}
}
