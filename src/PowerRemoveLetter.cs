/*
 * Power that removes up to m_num_letters_to_remove letters from the pool and stops early when none
 * are left. For example, 3 requested with 2 removable removes 2 and still succeeds.
 */
using UnityEngine;

public class PowerRemoveLetter : PowerBase {
	[SerializeField]
	private int m_num_letters_to_remove = 3;

	public override void init_power ()
	{
		m_power_type = PowerType.RemoveLetter;
		base.init_power ();
	}

	public override bool can_use_power() {
		if(PuzzleGroupManager.Instance != null)
			return PuzzleGroupManager.Instance.are_letters_available_for_removal();

		return false;
	}

	public override bool activate_power() {
		if(PuzzleGroupManager.Instance != null && PuzzleGroupManager.Instance.are_letters_available_for_removal()) {
			for(int i = 0; i < m_num_letters_to_remove && PuzzleGroupManager.Instance.are_letters_available_for_removal(); ++i) {
				PuzzleGroupManager.Instance.remove_letter_from_pool();
			}
			// Clearing this power's half-cost flag is what lets PowerManager.use_power restore all
			// prices afterwards.
			m_is_power_use_half_cost = false;
            activate_power_use_event();
			return true;
		}
		return false;
	}
}
