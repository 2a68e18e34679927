/*
 * Timed popup for one hint type. The manager supplies a condition check and an unregister action.
 * While shown, the popup listens for puzzle completion and application quit, which close it as not
 * performed. However it ends, cleanup removes those listeners, runs the unregister action and
 * raises s_hint_performed_desired_action_event with whether the action was done.
 */
using System;
using UnityEngine;

public class PopupHint : PopupTimed {

	#region HintType enum
	public enum HintType {
		None = -1,
		SwitchGroup = 0,
		UsePower,
		UsePowerSpecialOffer,
		AskFriendNotLoggedIn,
		AskFriend,
		VisitShop,
		SIZE
	}
	#endregion

	#region serialized fields

	[SerializeField]
	private HintType m_hint_type = HintType.None;

	[SerializeField]
	private GameObject m_object_to_attach_to_when_showing;

	#endregion

	#region fields

	private Func<bool> m_are_conditions_met;
	private Action m_unregister_action;
	private GameObject m_object_to_attach_to_after_dismissal;

	#endregion

	#region events

	public static event Action<HintType> s_hint_shown_event;
	public static event Action<HintType, bool> s_hint_performed_desired_action_event;

	#endregion

	#region initialization
	
	/// <summary>
	/// Keeps the object to return to on dismissal and starts hidden.
	/// </summary>
	public void init(GameObject object_to_attach_to_after_dismissal) {
		m_object_to_attach_to_after_dismissal = object_to_attach_to_after_dismissal;
		gameObject.SetActive(false);
	}

	#endregion

	#region conditions

	public PopupHint.HintType Type {
		get {
			return m_hint_type;
		}
	}

	public GameObject ObjectToAttachToWhenShowing {
		get {
			return m_object_to_attach_to_when_showing;
		}
	}

	public void set_conditions_and_unregister_action(Func<bool> conditions, Action unregister_action) {
		m_are_conditions_met = conditions;
		m_unregister_action = unregister_action;
	}

	/// <summary>
	/// Without a condition check the hint never qualifies.
	/// </summary>
	public bool are_conditions_met() {
		if (m_are_conditions_met != null) {
			return m_are_conditions_met();
		}
		return false;
	}

	#endregion

	#region desired behavior

	public void desired_action_was_performed() {
		dismiss_if_not_already_dismissed_and_perform_cleanup(true);
	}

	/// <summary>
	/// The two overloads fit the quit event with no arguments and the completion event with a
	/// PuzzleGroup.
	/// </summary>
	private void desired_action_not_performed_before_completing_puzzle_or_quitting() {
		desired_action_not_performed_before_completing_puzzle_or_quitting(null);
	}

	private void desired_action_not_performed_before_completing_puzzle_or_quitting(PuzzleGroup unused = null) {
		dismiss_if_not_already_dismissed_and_perform_cleanup(false);
	}
	
	#endregion

	#region helper methods

	/// <summary>
	/// Cleanup runs even when already dismissed, because the popup can be closed another way while
	/// its listeners are still subscribed.
	/// </summary>
	private void dismiss_if_not_already_dismissed_and_perform_cleanup(bool did_desired_action) {
		if (!IsDismissed) {
			dismiss();
		}
		
		PuzzleGroupManager.s_puzzle_completed_event -= desired_action_not_performed_before_completing_puzzle_or_quitting;
        SessionManager.OnApplicationQuitEvent -= desired_action_not_performed_before_completing_puzzle_or_quitting;
		
		if (m_unregister_action != null) {
			m_unregister_action();
		}

		if (s_hint_performed_desired_action_event != null) {
			s_hint_performed_desired_action_event(m_hint_type, did_desired_action);
		}
	}

	#endregion

	#region overrides

	/// <summary>
	/// These listeners are added on each show and removed in cleanup.
	/// </summary>
	protected override void on_show_start() {

		if (s_hint_shown_event != null) {
			s_hint_shown_event(m_hint_type);
		}

		PuzzleGroupManager.s_puzzle_completed_event += desired_action_not_performed_before_completing_puzzle_or_quitting;
		SessionManager.OnApplicationQuitEvent += desired_action_not_performed_before_completing_puzzle_or_quitting;
	}

	/// <summary>
	/// Moves the popup back under the object given to init, undoing the reparenting done when it
	/// was shown.
	/// </summary>
	protected override void on_dismiss_start() {
		UnityHelper.add_child_to_parent(this.gameObject, m_object_to_attach_to_after_dismissal, false);
	}

	#endregion
}
