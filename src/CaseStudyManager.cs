using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's A/B tests. They ship in Resources/CaseStudies.json, a list of studies, each with its
/// name, the PlayerPrefs key of its chosen case and its cases' parameter names in order. A study
/// missing from the file has no case, and callers then keep their default behaviour.
/// </summary>
public static class CaseStudyManager
{
	private const string CASE_STUDIES_RESOURCE = "CaseStudies";

	private static Dictionary<string, CaseStudy> s_case_studies = null;

	/// <summary>
	/// Raised once, when the case studies have been read.
	/// </summary>
	public static event Action s_initialization_event;

	/// <summary>
	/// The case studies are read on first use, and asking this is a use, so it is true once read.
	/// </summary>
	public static bool IsInitialized
	{
		get
		{
			initialize();
			return s_case_studies != null;
		}
	}

	/// <summary>
	/// The study with this name, or null when there is none.
	/// </summary>
	public static CaseStudy get_case_study(string case_study_name)
	{
		initialize();
		CaseStudy case_study;
		return case_study_name != null && s_case_studies.TryGetValue(case_study_name, out case_study) ? case_study : null;
	}

	/// <summary>
	/// The chosen case of the study with this name, or null when there is no such study.
	/// </summary>
	public static Case get_current_case_study_case(string case_study_name)
	{
		CaseStudy case_study = get_case_study(case_study_name);
		return case_study != null ? case_study.get_selected_case() : null;
	}

	/// <summary>
	/// A missing or unreadable file leaves no studies.
	/// </summary>
	private static void initialize()
	{
		if (s_case_studies != null)
		{
			return;
		}

		s_case_studies = new Dictionary<string, CaseStudy>();
		TextAsset text_asset = Resources.Load(CASE_STUDIES_RESOURCE, typeof(TextAsset)) as TextAsset;
		Hashtable root = text_asset != null ? JSONUtility.decode_json(text_asset.text) as Hashtable : null;
		ArrayList studies = root != null ? root["case_studies"] as ArrayList : null;
		if (studies == null)
		{
			Debug.LogError("CaseStudyManager: no case studies in Resources/" + CASE_STUDIES_RESOURCE);
		}
		else
		{
			foreach (object study in studies)
			{
				Hashtable study_table = (Hashtable)study;
				List<string> parameter_names = new List<string>();
				foreach (object parameter_name in (ArrayList)study_table["cases"])
				{
					parameter_names.Add((string)parameter_name);
				}
				s_case_studies[(string)study_table["name"]] = new CaseStudy((string)study_table["player_pref"], parameter_names);
			}
		}

		if (s_initialization_event != null)
		{
			s_initialization_event();
		}
	}
}
