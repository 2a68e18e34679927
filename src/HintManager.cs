/*
 * Decides when to show one-time hint popups, remembers which were shown across sessions, and
 * closes a hint once the player does what it suggests. The Instance getter creates the singleton
 * and runs init. init loads the saved bits, picks the popup set for the screen shape, gives each
 * popup its condition check and subscribes to puzzle and menu events. Outside code calls
 * update_manager, which shows the first unshown hint whose conditions pass. A passing condition
 * subscribes a dismiss helper to the event of the suggested action, and the popup's unregister
 * action later removes it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class HintManager : MonoBehaviour {

	#region Constants

	/// <summary>
	/// Idle times are seconds on the current puzzle and are compared with &gt;=. Puzzle counts must
	/// be exceeded, since they are compared with &gt;.
	/// </summary>
	private const float SWITCH_GROUP_IDLE_TIME = 20.0f;
	private const float USE_POWER_IDLE_TIME = 5.0f;
	private const float USE_POWER_SPECIAL_OFFER_IDLE_TIME = 5.0f;
	private const float ASK_FRIEND_NOT_LOGGED_IN_IDLE_TIME = 5.0f;
	private const float ASK_FRIEND_IDLE_TIME = 5.0f;
	private const int USE_POWER_SPECIAL_OFFER_NUM_PUZZLES = 5;
	private const int ASK_FRIEND_NOT_LOGGED_IN_NUM_PUZZLES = 8;
	private const int ASK_FRIEND_NUM_PUZZLES = 6;
	/// <summary>
	/// Save key for the shown bits; changing it makes previously saved status unreachable.
	/// </summary>
	private const string HINT_STATUS_SAVE_STRING = "HintManager::m_hint_popup_shown_status";

	#endregion

	#region Serialized fields

	/// <summary>
	/// Both arrays are indexed by (int)PopupHint.HintType, so element i must be the popup of type
	/// i.
	/// </summary>
	[SerializeField]
	private PopupHint[] m_popup_hints;
	[SerializeField]
	private PopupHint[] m_popup_hints_for_3x4;
	/// <summary>
	/// A hint shows only after more than this many puzzle loads since the last hint; with 3, the
	/// fourth load allows one.
	/// </summary>
	[SerializeField]
	private int m_num_puzzle_between_showing_hints = 3;

	#endregion

	#region static fields and properties

	private static HintManager s_instance = null;
	/// <summary>
	/// Builds the manager from its prefab on first access, registers it with the UI manager and
	/// runs init once; later reads return the same instance.
	/// </summary>
	public static HintManager Instance {
		get {
			if (s_instance == null) {
				s_instance = UnityHelper.instantiate_singleton<HintManager>(UIPrefabReferences.HintManager, string.Empty, 5);
				GameUIManager.Instance.register_display_object(s_instance.gameObject, GameUIManager.PanelScreenTypes.None, true);
				s_instance.init();
				s_instance.gameObject.SetActive(true);
			}
			return s_instance;
		}
	}

	#endregion

	#region fields

	// maps directly to bits in m_hint_popup_shown_status. (1 being shown)
	private BitArray m_hint_popup_shown_status;
	// get as bitmask for comparison
	private int m_hints_all_shown_bitmask;
	/// <summary>
	/// Once set, update_manager does nothing more for the rest of the session.
	/// </summary>
	private bool m_have_hints_all_been_shown;
	private bool m_is_hint_manager_initialized = false;
	private int[] m_int_from_bitarray_storage = new int[1];
	private int m_num_puzzles_shown_without_hint = 0;
	/// <summary>
	/// Cleared on each puzzle load and set by a wrong answer; only use_power_conditions reads it.
	/// </summary>
	private bool m_incorrect_answer_has_been_entered_on_current_puzzle = false;

	#endregion

	#region initialization

	/// <summary>
	/// The saved bits must load before the mask loop, which takes its length from them. The popup
	/// array must be final before conditions are attached by index.
	/// </summary>
	private void init () {
		// load values for hints which have been previously seen or not
		load_instance_data();

		// init popup hints
		for (int i = 0; i < m_popup_hints.Length; ++i) {
			m_popup_hints[i].init(this.gameObject);
		}

		// this is so we can test all bits set to 1 first instead of everytime checking loop index against amount of hints and if all bits are ON
		for (int i = 0; i < m_hint_popup_shown_status.Length; ++i) {
			// One mask bit per hint: with six bits loaded the mask is 0b111111, or 63.
			m_hints_all_shown_bitmask |= 1 << (i % 32);
		}

		// individual runtime management
		MPTKAspectRatio aspect_ratio = AspectRatios.GetAspectRatio();
		// In each branch the set passed first is kept and the other is destroyed; Nook devices
		// with a 3:4 screen keep the 3x4 set.
		if (Platforms.platform == Platform.Nook && (aspect_ratio == MPTKAspectRatio.R_3_BY_4 || aspect_ratio == MPTKAspectRatio.R_3_BY_4_BIS)) {
			UnityHelper.destroy_other_set_of_monobehaviours(m_popup_hints_for_3x4, m_popup_hints);
			m_popup_hints = m_popup_hints_for_3x4;
		}
		else {
			UnityHelper.destroy_other_set_of_monobehaviours(m_popup_hints, m_popup_hints_for_3x4);
		}
		m_popup_hints_for_3x4 = null; // destroyed above.

		// runtime conditions... on seeing hints higher in the heirarchy... means visit the hint popup and look at these conditions.
		m_popup_hints[(int)PopupHint.HintType.SwitchGroup].set_conditions_and_unregister_action(switch_group_conditions, () => { GameUIManager.s_switch_to_main_menu_event -= dismiss_switch_group; } );
		m_popup_hints[(int)PopupHint.HintType.UsePower].set_conditions_and_unregister_action(use_power_conditions, () => { PowerBase.s_power_used -= dismiss_use_power; } );
		m_popup_hints[(int)PopupHint.HintType.UsePowerSpecialOffer].set_conditions_and_unregister_action(use_power_special_offer_conditions, () => { PowerBase.s_power_used -= dismiss_use_power_special_offer; } );
		m_popup_hints[(int)PopupHint.HintType.AskFriendNotLoggedIn].set_conditions_and_unregister_action(ask_friend_not_logged_in_conditions, () => { SocialNetworkingManager.s_facebook_button_pressed_event -= dismiss_ask_friend_not_logged_in; } );
		m_popup_hints[(int)PopupHint.HintType.AskFriend].set_conditions_and_unregister_action(ask_friend_conditions, () => { SocialNetworkingManager.s_facebook_button_pressed_event -= dismiss_ask_friend; } );

		// listeners...
		PuzzleGroupManager.s_puzzle_incorrect_event += puzzle_incorrect;
		Puzzle.s_puzzle_loaded_event += new_puzzle_loaded;
		GameUIManager.s_switch_to_main_menu_event += on_switch_to_main_menu;

		// commence
		m_is_hint_manager_initialized = true;
	}
	
	/// <summary>
	/// Editor check: each child must belong to one popup array, both arrays must be equally long,
	/// and each slot's Type must equal its index. The Conditional attribute removes calls to it
	/// from non-editor builds.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		foreach (Transform child in this.transform) {
			bool found = false;
			for (int i = 0; i < m_popup_hints.Length && !found; ++i) { 
				if (m_popup_hints[i].gameObject == child.gameObject) {
					found = true;
				}
			}
			for (int i = 0; i < m_popup_hints_for_3x4.Length && !found; ++i) { 
				if (m_popup_hints_for_3x4[i].gameObject == child.gameObject) {
					found = true;
				}
			}
			if (!found) {
				UnityEngine.Debug.LogError("child object (" + child.gameObject + ") not hooked up in hint manager.", child.gameObject);
			}
		}

		if (m_popup_hints_for_3x4.Length != m_popup_hints.Length) {
			UnityEngine.Debug.LogError("missing hints in HintManager::m_popup_hints_for_3x4 array!", this);
		}
		else {

			for (int i = 0; i < m_popup_hints.Length; ++i) {
				PopupHint popup = m_popup_hints[i];
				if (popup != null) {
					PopupHint.HintType expected_type = (PopupHint.HintType) i;
					if (popup.Type != expected_type) {
						UnityEngine.Debug.LogError("HintManager::m_popup_hints[" + i + "] should be of type " + expected_type.ToString() + "!", this);
					}
				}
				else {
					UnityEngine.Debug.LogError("HintManager::m_popup_hints[" + i + "] is null!", this);
				}
			}

			for (int i = 0; i < m_popup_hints_for_3x4.Length; ++i) {
				PopupHint popup = m_popup_hints_for_3x4[i];
				if (popup != null) {
					PopupHint.HintType expected_type = (PopupHint.HintType) i;
					if (popup.Type != expected_type) {
						UnityEngine.Debug.LogError("HintManager::m_popup_hints_for_3x4[" + i + "] should be of type " + expected_type.ToString() + "!", this);
					}
				}
				else {
					UnityEngine.Debug.LogError("HintManager::m_popup_hints_for_3x4[" + i + "] is null!", this);
				}
			}
		}
    }
	#endregion

	#region methods

	/// <summary>
	/// None and SIZE are ignored. The popup is moved under its attach target before showing, and
	/// resetting the counter restarts the gap before the next hint.
	/// </summary>
	public void show_hint(PopupHint.HintType hint_type) {
		if (hint_type != PopupHint.HintType.None && hint_type != PopupHint.HintType.SIZE) {
			PopupHint popup = m_popup_hints[(int)hint_type];
			UnityHelper.add_child_to_parent(popup.gameObject, popup.ObjectToAttachToWhenShowing, true);
			popup.show();
			m_num_puzzles_shown_without_hint = 0;
		}
	}

	public void dismiss_hint_after_doing_desired_action(PopupHint.HintType hint_type) {
		if (hint_type != PopupHint.HintType.None && hint_type != PopupHint.HintType.SIZE) {
			PopupHint popup = m_popup_hints[(int)hint_type];
			popup.desired_action_was_performed();
		}
	}

	/// <summary>
	/// Dismisses only the first active hint found and reports whether one was open.
	/// </summary>
	public bool try_close_misc_hint() {
        for (int i = 0; i < m_popup_hints.Length; ++i) {
            if (m_popup_hints[i].gameObject.activeInHierarchy) {
				m_popup_hints[i].dismiss();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Platinum groups get no hints. At most one hint shows per call: the first in enum order whose
	/// bit is off, whose gap has passed and whose conditions pass.
	/// </summary>
	public void update_manager() {
		if (PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum) {
			return;
		}
		if (!m_have_hints_all_been_shown && m_is_hint_manager_initialized) {
			for (int i = 0; i < m_popup_hints.Length; ++i) {
				// The condition check comes last because a passing check subscribes listeners and
				// may halve a power's cost. Short-circuiting limits those effects to the case
				// where the hint is shown.
				if (m_hint_popup_shown_status[i] == false && m_num_puzzles_shown_without_hint > m_num_puzzle_between_showing_hints && m_popup_hints[i].are_conditions_met()) {
					show_hint((PopupHint.HintType)i);
					// The bit is set on showing, not on dismissal, so each hint appears at most
					// once per saved state.
					m_hint_popup_shown_status.Set(i, true);
					break;
				}
			}

			int? current_bit_mask_result = get_int_from_bitarray(m_hint_popup_shown_status);

			// XOR with the full mask is zero only when every bit is on: 63 ^ 63 = 0, while 31 ^ 63
			// = 32. A null result leaves the flag unset.
			if (current_bit_mask_result != null && (((int)current_bit_mask_result) ^ m_hints_all_shown_bitmask) == 0) {
				m_have_hints_all_been_shown = true;
			}
		}
	}

	#endregion

	#region Saving and loading for next session

	public void save_instance_data() {
		SaveSystem.set_bit_array(HINT_STATUS_SAVE_STRING, m_hint_popup_shown_status);
	}

	private void load_instance_data() {
		m_hint_popup_shown_status = SaveSystem.get_bit_array(HINT_STATUS_SAVE_STRING, (int)PopupHint.HintType.SIZE, false);
	}

	#endregion

	#region listeners

	/// <summary>
	/// Raises the gap counter used by update_manager and clears the wrong-answer flag for the new
	/// puzzle.
	/// </summary>
	private void new_puzzle_loaded(Puzzle puzzle) {
		++m_num_puzzles_shown_without_hint;

		m_incorrect_answer_has_been_entered_on_current_puzzle = false;
	}

	private void puzzle_incorrect(PuzzleGroup unused = null) {
		m_incorrect_answer_has_been_entered_on_current_puzzle = true;
	}

	private void on_switch_to_main_menu()
	{
		try_close_misc_hint();
	}

	#endregion
	
	#region popup conditions

	private bool enough_coins_for_power_usage() {
		return PowerManager.Instance.can_spend_currency_amount(PowerBase.PowerType.SolveLetter);
	}

	/// <summary>
	/// Marks SwitchGroup as shown and returns false, so update_manager never displays that hint.
	/// </summary>
	private bool switch_group_conditions() {
		m_hint_popup_shown_status.Set((int)PopupHint.HintType.SwitchGroup, true);
		return false;
	}

	private bool use_power_conditions() {

		Puzzle current_puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		// Needs at least 5 idle seconds, a wrong answer on this puzzle and enough coins for
		// SolveLetter. Using any power then closes the hint as performed.
		if (current_puzzle != null && current_puzzle.IdleTime >= USE_POWER_IDLE_TIME && m_incorrect_answer_has_been_entered_on_current_puzzle && enough_coins_for_power_usage()) {
			PowerBase.s_power_used += dismiss_use_power;
			return true;
		}

		return false;
	}

	private bool use_power_special_offer_conditions() {

		Puzzle current_puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		// Needs more than 5 puzzles without a power, so at least 6. Passing halves the next
		// power's cost before the hint appears.
		if (current_puzzle != null && current_puzzle.IdleTime >= USE_POWER_SPECIAL_OFFER_IDLE_TIME && enough_coins_for_power_usage() && PuzzleGroupManager.Instance.NumPuzzlesWithoutUsingPower > USE_POWER_SPECIAL_OFFER_NUM_PUZZLES) {
			PowerManager.Instance.set_next_power_use_cost_in_half();
			PowerBase.s_power_used += dismiss_use_power_special_offer;
			return true;
		}

		return false;
	}

	private bool ask_friend_not_logged_in_conditions() {

		Puzzle current_puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		// Needs more than 8 puzzles without a Facebook login; pressing the Facebook button then
		// closes the hint.
		if (current_puzzle != null && current_puzzle.IdleTime >= ASK_FRIEND_NOT_LOGGED_IN_IDLE_TIME && SocialNetworkingManager.NumPuzzlesWithoutLoggingIntoFacebook > ASK_FRIEND_NOT_LOGGED_IN_NUM_PUZZLES) {
			SocialNetworkingManager.s_facebook_button_pressed_event += dismiss_ask_friend_not_logged_in;
			return true;
		}

		return false;
	}

	private bool ask_friend_conditions() {

		Puzzle current_puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		// Only for players who have logged into Facebook before and have gone more than 6 puzzles
		// without asking a friend.
		if (current_puzzle != null && current_puzzle.IdleTime >= ASK_FRIEND_IDLE_TIME && SocialNetworkingManager.HasEverLoggedIntoFacebook && SocialNetworkingManager.NumPuzzlesWithoutAskingAFriend > ASK_FRIEND_NUM_PUZZLES) {
			SocialNetworkingManager.s_facebook_button_pressed_event += dismiss_ask_friend;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Needs the UsePower hint already shown, the RewardedShopIdleHint case with parameter "show",
	/// and under 100 coins. Passing subscribes dismiss_visit_shop to sub-screen activation.
	/// </summary>
	private bool visit_shop_case_study_condition_met() {

		// has seen idle power use hint and coins less than 100
		if (m_hint_popup_shown_status[Convert.ToInt32(PopupHint.HintType.UsePower)]) {
			Case current_visit_shop_case_study = CaseStudyManager.get_current_case_study_case("RewardedShopIdleHint");
			if (current_visit_shop_case_study != null && current_visit_shop_case_study.m_parameter_name == "show" && PowerManager.Instance.CurrentCurrency < 100) {
				GameUIManager.s_sub_screen_activated_event += dismiss_visit_shop;
				return true;
			}
		}

		return false;
	}

	#endregion

	#region helpers

	/// <summary>
	/// Packs up to 32 bits into one int with bit i at position i, so hints 0, 1 and 2 shown give 7.
	/// Longer arrays log an error and return null.
	/// </summary>
	private int? get_int_from_bitarray(BitArray bitarray) {
		if (bitarray.Length > 32) {
			UnityEngine.Debug.LogError("bitarray length must be 32 bits or less!");
			return null;
		}
		bitarray.CopyTo(m_int_from_bitarray_storage, 0);
		return m_int_from_bitarray_storage[0];
	}

	private void dismiss_switch_group() {
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.SwitchGroup);
	}

	private void dismiss_use_power(PowerBase unused = null) {
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.UsePower);
	}

	private void dismiss_use_power_special_offer(PowerBase unused = null) {
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.UsePowerSpecialOffer);
	}

	private void dismiss_ask_friend_not_logged_in() {
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.AskFriendNotLoggedIn);
	}

	private void dismiss_ask_friend() {
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.AskFriend);
	}

	/// <summary>
	/// Only the shop sub-screen counts: opening it grants 50 currency and closes the hint, while
	/// other sub-screens leave the hint open.
	/// </summary>
	private void dismiss_visit_shop(GameUIManager.PanelScreenTypes subscreen) {
		if (subscreen == GameUIManager.PanelScreenTypes.ShopSubScreen) {
			PowerManager.Instance.change_currency_amount(50, false, false);
			dismiss_hint_after_doing_desired_action(PopupHint.HintType.VisitShop);
		}
	}

	#endregion
}
