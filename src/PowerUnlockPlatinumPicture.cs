/*
 * Fires the current puzzle's platinum event for its current platinum image, then the power-use
 * event, but only while a manager exists and that image index is below three.
 */
using UnityEngine;

public class PowerUnlockPlatinumPicture : PowerBase
{
	public override void init_power() {
		m_power_type = PowerType.RevealCluePower;

		base.init_power();

	}

	public override bool can_use_power() {
		if (PuzzleGroupManager.Instance != null && PuzzleGroupManager.Instance.CurrentPuzzle.CurrentPlatinumImage < 3 ) {
			return true;
		}
		return false;
	}
	
	public override bool activate_power() {

		if (can_use_power ()) {
			PuzzleGroupManager.Instance.CurrentPuzzle.fire_platinum_event(PuzzleGroupManager.Instance.CurrentPuzzle.CurrentPlatinumImage);
			activate_power_use_event();
			return true;
		}
		return false;
	}
}
