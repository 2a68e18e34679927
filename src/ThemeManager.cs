/*
 * Lazily finds its single instance on GameUIManager's object, loads the saved current theme, and
 * exposes static queries and purchase calls over the serialized theme list. Changing the current
 * theme reloads every registered background anchor, recolours child ThemeWidgets, refreshes the
 * theme screen and saves the index. Purchases are stored as per-index save flags, and each new
 * purchase raises s_theme_purchased_event. After platinum completion popups it can show an unlock
 * message for one theme, remembered in a saved bit array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ThemeManager : MonoBehaviour {
	#region Constants
	public const string SAVE_THEME_PREFIX = "THEME::";
	public const string SAVE_CURRENT_SUFFIX = "Current";
	public const string SAVE_MESSAGE_SHOWN_SUFFIX = "Shown";
	#endregion
	#region events

	public static event Action<Theme> s_theme_purchased_event;
	
	#endregion
	#region Static Methods
	public static bool is_theme_available() {
		foreach(Theme theme in s_instance.m_themes) {
			if(!theme.is_purchased() && theme.is_buyable()) {
				return true;
			}
		}
		return false;
	}

	public static bool are_all_themes_purchased() {
		foreach(Theme theme in s_instance.m_themes) {
			if(!theme.is_purchased()) {
				return false;
			}
		}
		return true;
	}

	public static bool theme_exists(int index) {
		validate_instance();
		// A negative index is not rejected here.
		return index < s_instance.Themes.Count && s_instance.Themes[index] != null;
	}
	
	public static int get_theme_count() {
		validate_instance();
		return s_instance.Themes.Count;
	}
	
	public static Theme get_current_theme() {
		validate_instance();

		if(s_instance.CurrentTheme == null) {
			// Falls back to the first theme when init found no valid saved index.
			set_current_theme_index(0);
		}

		return s_instance.CurrentTheme;
	}
	
	public static Theme get_theme(int index) {
		validate_instance();

		if(index >= 0 && index < s_instance.Themes.Count) {
			return s_instance.Themes[index];
		}
		return null;
	}
	
	public static int get_theme_index(Theme theme) {
		validate_instance();
		return s_instance.Themes.IndexOf(theme);
	}
	
	public static void set_current_theme(Theme theme) {
		validate_instance();

		// An unknown theme gives IndexOf -1, which takes the invalid-index path.
		set_current_theme_index(s_instance.Themes.IndexOf(theme));
	}

	public static void set_current_theme_index(int index) {
		validate_instance();

		// On an invalid index CurrentTheme is left unchanged, but widgets are recoloured with
		// index 0 and 0 is saved.
		if(MathHelper.within(index, 0, s_instance.Themes.Count)) {
			s_instance.CurrentTheme = s_instance.Themes[index];
		} else {
			Debug.LogError("ThemeManager::set_current_theme_index - index = " + index + " is invalid.");
			index = 0;
		}

		//refresh all of the widgets on the screen
		ThemeWidget[] widgets = s_instance.gameObject.GetComponentsInChildren<ThemeWidget>();
		for(int i = 0; i < widgets.Length; ++i) {
			widgets[i].apply_theme(index, false);
		}

		//Let the theme screen know theme was updated.
		GameUIManager.Instance.refresh_theme_screen();

		//Finally, save out the new theme
		SaveSystem.set_int(SAVE_THEME_PREFIX + SAVE_CURRENT_SUFFIX, index);
	}
	
	/// <summary>
	/// Colours are matched by position. If source equals slot 2 of the first theme's palette, slot
	/// 2 of theme index is returned. A colour not found returns source unchanged.
	/// </summary>
	public static Color get_replacement_color(int index, Color source) {
		validate_instance();

		List<Color> base_colors = s_instance.Themes[0].Colors;
		for(int i = 0; i < base_colors.Count; ++i) {
			if(base_colors[i].Equals(source)) {
				return s_instance.Themes[index].Colors[i];
			}
		}
		return source;
	}
	
	public static void revert_current_theme() {
		validate_instance();

		int current_index = get_current_theme().Index;
		ThemeWidget[] widgets = s_instance.gameObject.GetComponentsInChildren<ThemeWidget>(true);
		for(int i=0; i<widgets.Length; ++i){
			widgets[i].revert_theme(current_index);
		}
	}

	/// <summary>
	/// The flag key is the prefix plus the list position, e.g. "THEME::2". The event fires only the
	/// first time the flag is set.
	/// </summary>
	public static void buy_theme(Theme theme) {
		if(theme != null) {
			int theme_index = get_theme_index(theme);
			if(theme_index != -1) {
				string key = SAVE_THEME_PREFIX + theme_index;
				if(!SaveSystem.get_bool(key, false)) {
					SaveSystem.set_bool(key, true);

					//Fire the event to let any screens that need to update their state the the theme has been purchased.
					if(s_theme_purchased_event != null) {
						s_theme_purchased_event(theme);
					}
				}
			}
		}
	}

	public static void register_background_anchor(GameObject anchor) {
		validate_instance();

		// Each anchor is loaded once on registration and again from the CurrentTheme setter
		// whenever the theme changes.
		if(!s_instance.m_background_anchors.Contains(anchor)) {
			s_instance.m_background_anchors.Add(anchor);
			s_instance.m_current_theme.load_background(anchor);
		}
	}

	private static void validate_instance() {
		if(s_instance == null) {
			// s_instance is assigned before init runs, so the nested validate_instance calls made
			// during init do not start init again.
			s_instance = GameUIManager.Instance.gameObject.GetComponent<ThemeManager>();
			s_instance.init();
		}
	}

	private void init() {
		//First load the last theme that was viewed.
		int index = SaveSystem.get_int(SAVE_THEME_PREFIX + SAVE_CURRENT_SUFFIX, 0);
		if(index < m_themes.Count) {
			// The saved current theme is always marked owned. An out-of-range saved index is
			// skipped and left for get_current_theme's fallback.
			buy_theme(m_themes[index]);
			set_current_theme_index(index);
		}

		//Load up the message shown bit array and check to make sure it has the right number of entries.
		m_theme_message_shown = SaveSystem.get_bit_array(SAVE_THEME_PREFIX + SAVE_MESSAGE_SHOWN_SUFFIX, m_themes.Count, false);

		//Load has iap purchased flag
		m_iap_purchased = SaveSystem.get_bool(SAVE_THEME_PREFIX + "iap_purchased", false);

		//Listen for completed popups so we can show the player a message about has just unlocked a theme if they qualified.
		PopupUIManager.s_popup_dismiss_event += puzzle_group_completed_listener;

		//Lastly, set the index for each theme in case they get rearranged.
		for(int i = 0; i < m_themes.Count; ++i) {
			m_themes[i].Index = i;
		}
	}

	/// <summary>
	/// After a platinum popup that showed its completion view, and only if the all-themes purchase
	/// has not been made, at most one message is shown per dismissal. The first theme that is not
	/// yet messaged and is buyable gets it, provided it is unowned or the purchase-theme tutorial
	/// popup is shown.
	/// </summary>
	private void puzzle_group_completed_listener(PopupBase popup) {
		//Show the theme message if it has not already been shown.
		if(popup.popup_type == PopupBase.PopupType.PlatinumStartOrFinish) {
			if(m_iap_purchased) {
				return;
			}

			PopupPlatinumComplete platinum_popup = popup as PopupPlatinumComplete;
			if(platinum_popup == null || platinum_popup.ShowingCompletionPopup == false) {
				return;
			}
			
			for(int i = 0; i < m_themes.Count; ++i) {
				if(!m_theme_message_shown[i]) {
					if(m_themes[i].is_buyable()) {
						if(!m_themes[i].is_purchased() || PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PurchaseTheme)) {
							GameUIManager.Instance.show_theme_message(string.Format("{0} Theme Unlocked", m_themes[i].Name), m_themes[i], true);
							m_theme_message_shown[i] = true;
							SaveSystem.set_bit_array(SAVE_THEME_PREFIX + SAVE_MESSAGE_SHOWN_SUFFIX, m_theme_message_shown);
							break;
						}
					}
				}
			}
		}
	}

	#region Helper Methods
	private Theme CurrentTheme {
		get {
			return m_current_theme;
		}
		// Setting a theme immediately reloads the background on every registered anchor.
		set {
			m_current_theme = value;
			for(int i = 0; i < m_background_anchors.Count; ++i) {
				m_current_theme.load_background(m_background_anchors[i]);
			}
		}
	}
	
	private List<Theme> Themes {
		get {
			return m_themes;
		}
	}
	
	#endregion
	#endregion

	#region Themes Buy IAP
	
	public static bool is_buy_themes_purchased() {
		return are_all_themes_purchased() || m_iap_purchased;
	}

	public static void buy_all_themes() {
		for (int i = 0; i < get_theme_count(); ++i) {
			buy_theme(get_theme(i));
		}

		m_iap_purchased = true;
		SaveSystem.set_bool(SAVE_THEME_PREFIX + "iap_purchased", m_iap_purchased);
	}

	/// <summary>
	/// Returns the current case's player-pref id for the "BuyThemesPurchase" case study, or 0 when
	/// no case is found.
	/// </summary>
	public static int get_theme_iap_case_study_result() {
		Case curr_case = CaseStudyManager.get_current_case_study_case("BuyThemesPurchase");
		if (curr_case != null)
		{
			Debug.Log("ThemeManager.get_theme_iap_case_study_result: curr_case = " + curr_case);
			return curr_case.m_playerpref_id;
		}
		else
		{
			Debug.Log("ThemeManager.get_theme_iap_case_study_result: curr_case not found.");
			return 0;
		}
	}
	
	
	#endregion
	
	#region Variables
	#region Static Variables
	private static ThemeManager				s_instance			= null;
	#endregion
	private Theme 							m_current_theme		= null;
	[SerializeField] private List<Theme>	m_themes			= new List<Theme>();
	private List<GameObject>				m_background_anchors = new List<GameObject>();

	/// <summary>
	/// Static and saved under its own key; once set, it counts as owning every theme and stops the
	/// unlock messages.
	/// </summary>
	static private bool						m_iap_purchased = false;

	private BitArray						m_theme_message_shown;
	#endregion
}
