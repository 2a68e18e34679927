/*
 * Runs tutorials as sets of tip popups grouped by category, showing a set's tips in order, each
 * one started when the previous one is dismissed. Completion for each category is kept in a static
 * bit array that is loaded from and saved through SaveSystem, so need_to_show_tutorial works
 * before the singleton exists. The singleton is built from a prefab on first access, and its init
 * shows the first puzzles-and-clues tip if that category is still incomplete. It also offers
 * queries and bulk actions over whichever tips are active, and holds private methods meant to be
 * called by name.
 */
using UnityEngine;
using System.Collections;

// use this singleton to manage the series of tutorial popups
public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// Values from PuzzlesAndClues upward index the completion bit array, and SIZE, which is 7,
	/// sets its length; None is -1 and is checked before any indexing.
	/// </summary>
	public enum TutorialTipCategories
	{
		None = -1,
	
		PuzzlesAndClues = 0,
		PlatinumMode,
		PlatinumRecords,
		PlatinumClearPower,
		PlatinumNotUnlocked,
		PlatinumFeaturePopup,
		PurchaseTheme,
		SIZE
	}
	
	[SerializeField] private TutorialTipSet[] m_tutorial_tip_sets;
	
	[System.Serializable]
	private class TutorialTipSet
	{
		public PopupTutorial[] m_tutorial_tips;
		public TutorialManager.TutorialTipCategories m_category = TutorialManager.TutorialTipCategories.None;
		
		public GameObject m_tutorial_collider;
		
		public BoxCollider m_tutorial_collider_right;
		public BoxCollider m_tutorial_collider_center;
		
		/// <summary>
		/// When true, finishing the set does not mark the category complete, so the set can run
		/// again.
		/// </summary>
		public bool m_ignore_completion_status;
		/// <summary>
		/// Theme index applied by select_ftue_theme.
		/// </summary>
		public int m_tutorial_value;
	}

	private static TutorialManager s_instance = null;
	
	public static TutorialManager Instance
	{
		get{	
			if ( s_instance == null )
			{
				// First access instantiates the prefab, registers it with GameUIManager and runs
				// init, which may show a tip straight away.
				s_instance = UnityHelper.instantiate_singleton<TutorialManager>(UIPrefabReferences.TutorialTips);

				GameUIManager.Instance.register_display_object(s_instance.gameObject);
				
				s_instance.init();
			}
			return s_instance;
		}
	}
	
	private void init()
	{
		load_instance_data();
		
		gameObject.SetActive(true);
		
		// The true argument includes inactive children, so every anchor is switched on.
		UIAnchor[] anchors = gameObject.GetComponentsInChildren<UIAnchor>(true);

		foreach (UIAnchor anchor in anchors)
		{
			anchor.gameObject.SetActive(true);
		}

		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			for (int index_tips = 0; index_tips < m_tutorial_tip_sets[index_set].m_tutorial_tips.Length; index_tips++)
			{
				// PopupTutorial.init ends by turning the tip and its effects off, so every tip
				// starts hidden.
				m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tips].init();
			}

			if(m_tutorial_tip_sets[index_set].m_tutorial_collider != null)
			{
				m_tutorial_tip_sets[index_set].m_tutorial_collider.SetActive(false);
			}
			
			// When the power buttons are in the center, the right collider is destroyed; otherwise
			// the center one is.
			if(SolutionUIManager.ArePowerButtonsInCenter == false)
			{
				if(m_tutorial_tip_sets[index_set].m_tutorial_collider_center != null)
				{
					Destroy(m_tutorial_tip_sets[index_set].m_tutorial_collider_center.gameObject);
				}
			}	
			else if(m_tutorial_tip_sets[index_set].m_tutorial_collider_right != null)
			{
				Destroy(m_tutorial_tip_sets[index_set].m_tutorial_collider_right.gameObject);
			}
		}
		
		if(need_to_show_tutorial(TutorialTipCategories.PuzzlesAndClues))
		{
			play_next_tutorial_tip_in_set(TutorialTipCategories.PuzzlesAndClues);
		}
	}
	
	public bool is_tutorial_showing()
	{
		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			for (int index_tip = 0; index_tip < m_tutorial_tip_sets[index_set].m_tutorial_tips.Length; index_tip++)
			{
				// Returns true as soon as any tip in any set is active in the hierarchy.
				if (m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].gameObject.activeInHierarchy)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public bool dismiss_tutorial()
	{
		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			for (int index_tip = 0; index_tip < m_tutorial_tip_sets[index_set].m_tutorial_tips.Length; index_tip++)
			{
				// Only the first active tip that allows hardware-button dismissal is dismissed per
				// call; returns false when no tip qualifies.
				if (m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].gameObject.activeInHierarchy &&
					m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].CanDismissOnHardwareButton)
				{
					m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].dismiss();
					
					return true;
				}
			}
		}
		
		return false;
	}
	
	public void refresh_tutorial()
	{
		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			for (int index_tip = 0; index_tip < m_tutorial_tip_sets[index_set].m_tutorial_tips.Length; index_tip++)
			{
				if (m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].gameObject.activeInHierarchy)
				{
					m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].refresh();
				}
			}
		}
	}
	
	public void toggle_tutorial_fx (bool toggle_state) 
	{
		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			for (int index_tip = 0; index_tip < m_tutorial_tip_sets[index_set].m_tutorial_tips.Length; index_tip++)
			{
				if (m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].gameObject.activeInHierarchy)
				{
					m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].toggle_tutorial_fx_active(toggle_state);
				}
			}
		}
	}
	
	private void tutorial_pop_up_dismissed(PopupBase pop_up)
	{
		// Chains the set: each dismissal asks for the next tip in the category that is currently
		// running.
		play_next_tutorial_tip_in_set(m_current_category);
	}
	
	/// <summary>
	/// Index of the tip last shown in the current set, with -1 meaning none; it is incremented
	/// before use, so the first call shows tip 0.
	/// </summary>
	private int m_current_tutorial_tip = -1;
	private TutorialManager.TutorialTipCategories m_current_category = TutorialManager.TutorialTipCategories.None;
	
	public bool play_next_tutorial_tip_in_set(TutorialTipCategories category)
	{
		// None is rejected before the bit array is indexed, and a completed category returns false
		// without showing anything.
		if(category != TutorialTipCategories.None && s_tutorial_tips_completion_status[(int) category] == false)
		{
			m_current_category = category;
			
			TutorialTipSet current_tutorial_tip_set = get_tutorial_tip_set(m_current_category);
			
			if(current_tutorial_tip_set != null)
			{
				// For a set of three tips, calls one to three show tips 0, 1 and 2. The fourth
				// call reaches index 3, ends the set and returns true without showing a tip.
				m_current_tutorial_tip++;
				
				if (m_current_tutorial_tip < current_tutorial_tip_set.m_tutorial_tips.Length)
				{
					if(current_tutorial_tip_set.m_tutorial_collider != null && current_tutorial_tip_set.m_tutorial_collider.activeInHierarchy == false)
					{
						current_tutorial_tip_set.m_tutorial_collider.SetActive(true);
					}
					
					current_tutorial_tip_set.m_tutorial_tips[m_current_tutorial_tip].show();
					// Removing the handler before adding it keeps a single subscription even when
					// a tip is shown more than once.
					current_tutorial_tip_set.m_tutorial_tips[m_current_tutorial_tip].m_popup_dismiss_event -= tutorial_pop_up_dismissed;
					current_tutorial_tip_set.m_tutorial_tips[m_current_tutorial_tip].m_popup_dismiss_event += tutorial_pop_up_dismissed;
				}
				else
				{
					if(current_tutorial_tip_set.m_ignore_completion_status == false)
					{
						// Marks the category done unless the set ignores completion status.
						s_tutorial_tips_completion_status[(int) m_current_category] = true;
					}
					
					m_current_category = TutorialTipCategories.None;
					
					if(current_tutorial_tip_set.m_tutorial_collider != null && current_tutorial_tip_set.m_tutorial_collider.activeInHierarchy)
					{
						current_tutorial_tip_set.m_tutorial_collider.SetActive(false);
					}

					// Reset so the next run of any set starts from its first tip.
					m_current_tutorial_tip = -1;
					
					// Each time a set finishes, both the bit array and the whole game state are
					// saved.
					save_instance_data();
					SaveSystem.save_game_state();
				}
				
				// True means the category had a set and was not complete, whether a tip was shown
				// or the set just ended.
				return true;
			}
		}
		
		return false;
	}
	
	private TutorialTipSet get_tutorial_tip_set(TutorialTipCategories category)
	{
		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			if(m_tutorial_tip_sets[index_set].m_category == category)
			{
				return m_tutorial_tip_sets[index_set];
			}
		}	
		// Null when no set is set up for the category, which makes play_next_tutorial_tip_in_set
		// return false.
		return null;
	}
	
	public void save_instance_data()
	{
		SaveSystem.set_bit_array("Tutorial::CS", s_tutorial_tips_completion_status);
	}
	
	private static void load_instance_data()
	{
		// Reads SIZE bits under the same key that save_instance_data writes.
		s_tutorial_tips_completion_status = SaveSystem.get_bit_array("Tutorial::CS", (int) TutorialTipCategories.SIZE);
	}
	
	private static BitArray s_tutorial_tips_completion_status = null;
	
	public static bool need_to_show_tutorial(TutorialTipCategories category)
	{
		if(s_tutorial_tips_completion_status == null)
		{
			// Loading lazily lets this static check run before Instance has been created.
			load_instance_data();
		}
		
		return s_tutorial_tips_completion_status[(int) category] == false;
	}
	
	// METHODS REFERENCED IN PREFABS
	
	private void start_platinum_timer()
	{
		// These private methods can only be reached by name, for example through
		// MonoBehaviour.Invoke, so renaming one breaks the string that refers to it.
		PuzzleGroupManager.Instance.start_platinum_timer();
	}
	
	private void stop_platinum_timer()
	{
		PuzzleGroupManager.Instance.stop_platinum_timer();
	}
	
	private void switch_to_shop_theme_screen()
	{
		if (GameUIManager.Instance != null)
		{
			// Hides the theme message before opening the shop on its themes page; nothing happens
			// when GameUIManager.Instance is null.
			GameUIManager.Instance.hide_theme_message();
			
			GameUIManager.Instance.open_shop(ShopScreen.ShopPage.Themes);
		}
	}
	
	/// <summary>
	/// Uses the value of the first set that has a visible tip.
	/// </summary>
	private void select_ftue_theme()
	{
		// Scans sets in array order and stops at the first active tip; if no tip is active, the
		// current theme is left unchanged.
		for (int index_set = 0; index_set < m_tutorial_tip_sets.Length; index_set++)
		{
			for (int index_tip = 0; index_tip < m_tutorial_tip_sets[index_set].m_tutorial_tips.Length; index_tip++)
			{
				if (m_tutorial_tip_sets[index_set].m_tutorial_tips[index_tip].gameObject.activeInHierarchy)
				{	
					ThemeManager.set_current_theme_index(m_tutorial_tip_sets[index_set].m_tutorial_value);
					
					return;
				}
			}
		}
	}
	
	private void switch_to_home_selection_screen()
	{
		// Sends the style selector back to its first page through the static go_to_first_page.
		PuzzleGroupStyleSelector.go_to_first_page();
	}
}
