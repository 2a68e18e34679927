/*
 * Keeps one page type visible at a time out of a static list of page parents, along with its
 * selection dots, label and style indicator. Awake claims the single static instance and picks the
 * old or new layout from the "AlternatePremiumContentButton" case study. Parents join the list
 * through add_parent, and destroyed entries are dropped whenever the pages are hidden or
 * refreshed. Next and previous moves stop at the ends of the list, and each switch re-runs
 * update_layout and sets the expand tweens to toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/////////////////////////////////////////////////////
// Manages the current layout/pages of the rows of
// puzzle groups.
/////////////////////////////////////////////////////
public class PuzzleGroupStyleSelector : MonoBehaviour
{
	#region Variables
	#region Member Variables
	[SerializeField]
	private GameObject m_old_layout;
	[SerializeField]
	private GameObject m_new_layout;
	[SerializeField]
	private UILabel m_current_page_label;
	[SerializeField]
	private UIPlayTween[] m_button_expand_tweens;
	[SerializeField]
	private GameObject[] m_current_style_indicator_buttons;
	
	/// <summary>
	/// True only when the case study's parameter is exactly "new"; with no case, or any other
	/// parameter, the old layout is shown.
	/// </summary>
	private bool m_use_new_layout = false;
	#endregion

	#region Static
	/// <summary>
	/// The first selector to Awake becomes the instance; later ones only log a warning and never
	/// call update_layout themselves.
	/// </summary>
	private static PuzzleGroupStyleSelector s_instance = null;
	private static List<PuzzleGroupUIParent> s_group_page_types = new List<PuzzleGroupUIParent>();
	/// <summary>
	/// Static, so the selected page persists across selector instances; only go_to_first_page
	/// resets it to zero.
	/// </summary>
	private static int s_page_type_index = 0;
	#endregion
	#endregion
	
	#region Member Functions
	// Use this for initialization
	void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;

			// Grab the case study.
			Case layout_case_study = CaseStudyManager.get_current_case_study_case("AlternatePremiumContentButton");
			m_use_new_layout = (layout_case_study != null) && (layout_case_study.m_parameter_name == "new");
			
			// Set the right layout active.
			update_layout();
		}
		else
		{
			Debug.LogWarning("PuzzleGroupStyleSelector attempting to set instance more than once.");
		}
	}

	/// <summary>
	/// Runs after every next or previous call, even when the index did not move at an end of the
	/// list.
	/// </summary>
	void set_tweens_toggle()
	{
		for (int i = 0; i < m_button_expand_tweens.Length; i++)
		{
			m_button_expand_tweens[i].playDirection = AnimationOrTween.Direction.Toggle;
		}
	}

	/// Used to cycle between types of page arrays
	public void show_next_page_type()
	{
		if (s_group_page_types != null && s_group_page_types.Count > 0)
		{
			// Stops at the last page: with three pages and the index at 2, nothing changes.
			// Otherwise the current page and its dots are hidden before the index advances and the
			// new page is shown.
			if (s_page_type_index < s_group_page_types.Count - 1)
			{
				s_group_page_types[s_page_type_index].gameObject.SetActive(false);
				s_group_page_types[s_page_type_index].show_page_selection_dots(false);
				s_page_type_index++;
				s_group_page_types[s_page_type_index].gameObject.SetActive(true);
				s_group_page_types[s_page_type_index].show_page_selection_dots(true);
				if (m_current_page_label != null)
				{
					m_current_page_label.text = s_group_page_types[s_page_type_index].PageName;
				}
				
				update_layout();
			}
		}
		set_tweens_toggle();
	}
	
	public void show_last_page_type()
	{
		if (s_group_page_types != null && s_group_page_types.Count > 0)
		{
			if (s_page_type_index > 0)
			{
				s_group_page_types[s_page_type_index].gameObject.SetActive(false);
				s_group_page_types[s_page_type_index].show_page_selection_dots(false);
				s_page_type_index--;
				s_group_page_types[s_page_type_index].gameObject.SetActive(true);
				s_group_page_types[s_page_type_index].show_page_selection_dots(true);
				if (m_current_page_label != null)
				{
					m_current_page_label.text = s_group_page_types[s_page_type_index].PageName;
				}

				update_layout();
			}
		}
		set_tweens_toggle();
	}

	/// <summary>
	/// Used by go_to_first_page so the label matches the page chosen by refresh_pages.
	/// </summary>
	void update_page_name()
	{
		if (m_current_page_label != null)
		{
			m_current_page_label.text = s_group_page_types[s_page_type_index].PageName;
		}

		update_layout();
	}
	
	public static void go_to_first_page()
	{
		if (s_instance != null)
		{
			s_page_type_index = 0;
			refresh_pages();
			s_instance.update_page_name();
		}
	}
	
	public static void add_parent(PuzzleGroupUIParent new_page)
	{
		if (new_page != null)
		{
			// Destroyed parents stay in this static list until the pages are next hidden or
			// refreshed.
			s_group_page_types.Add(new_page);
		}
	}
	
	public static void show_pages(bool show)
	{
		if (show)
		{
			refresh_pages();
		}
		else
		{
			hide_pages();
		}
	}
	
	public static void hide_pages()
	{
		// Destroyed parents compare equal to null in Unity, so they are removed before their
		// gameObject is touched.
		s_group_page_types.RemoveAll(page => page == null);
		for (int i = 0; i < s_group_page_types.Count; i++)
		{
			s_group_page_types[i].gameObject.SetActive(false);
			s_group_page_types[i].show_page_selection_dots(false);
		}
	}
	
	public static void refresh_pages()
	{
		s_group_page_types.RemoveAll(page => page == null);
		for (int i = 0; i < s_group_page_types.Count; i++)
		{
			// Only the indexed page and its dots are active; with index 1 of three pages, pages 0
			// and 2 are hidden.
			s_group_page_types[i].gameObject.SetActive(i == s_page_type_index);
			s_group_page_types[i].show_page_selection_dots(i == s_page_type_index);
		}

		if (s_instance != null)
		{
			s_instance.update_layout();
		}
	}
	
	private void update_layout()
	{
		if (m_old_layout != null)
			m_old_layout.SetActive(!m_use_new_layout);
		if (m_new_layout != null)
			m_new_layout.SetActive(m_use_new_layout);
		
		// Indicator buttons are matched to page types by position, so indicator i lights only
		// while page i is selected.
		for (int i = 0; i < m_current_style_indicator_buttons.Length; i++)
		{
			if (m_current_style_indicator_buttons[i] != null)
			{
				m_current_style_indicator_buttons[i].SetActive(s_page_type_index == i);
			}
		}
	}
	
	protected void OnEnable()
	{
		StartCoroutine(refresh_pages_on_enable());
	}

	/// <summary>
	/// Defers the refresh to the end of the current frame, after other objects enabled in that
	/// frame have run their own setup.
	/// </summary>
	IEnumerator refresh_pages_on_enable()
	{
		yield return new WaitForEndOfFrame();
		refresh_pages();
	}

	#region Properties
	/// <summary>
	/// Gets the PuzzleGroupUIParent for the page that is currently showing.
	/// </summary>
	/// <value>The PuzzleGroupUIParent for the corrent page that is showing.</value>
	public static PuzzleGroupUIParent GetCurrentPage
	{
		get
		{
			// Returns null while no page is registered; otherwise returns the page at the shared
			// index.
			if (s_group_page_types.Count > 0)
			{
				return (s_group_page_types[s_page_type_index]);
			}
			return (null);
		}
	}
	#endregion
	#endregion
}
