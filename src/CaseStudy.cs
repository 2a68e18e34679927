using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An A/B test: its cases in order, and the PlayerPrefs key that holds the index of the chosen case
/// (AutomationSetup writes it to force a case).
/// </summary>
public class CaseStudy
{
	private readonly string m_player_pref;
	private readonly List<Case> m_cases = new List<Case>();

	public CaseStudy(string player_pref, IList<string> parameter_names)
	{
		m_player_pref = player_pref;
		for (int i = 0; i < parameter_names.Count; i++)
		{
			m_cases.Add(new Case(parameter_names[i], i));
		}
	}

	/// <summary>
	/// The number of cases in this study.
	/// </summary>
	public int get_num_cases()
	{
		return m_cases.Count;
	}

	/// <summary>
	/// The case whose index is stored under the study's PlayerPrefs key; the first case when nothing
	/// is stored, and null when the stored index names no case.
	/// </summary>
	public Case get_selected_case()
	{
		int index = PlayerPrefs.GetInt(m_player_pref, 0);
		return UnityHelper.ValidIndex(m_cases, index) ? m_cases[index] : null;
	}
}
