/*
 * Solves up to m_num_letters_to_solve letters through the puzzle group manager, and fires the
 * power-use event at full cost only if at least one letter was solved.
 */
using UnityEngine;

public class PowerSolveLetter : PowerBase
{

	bool m_solve_power_active = false;
	
	[SerializeField]
	int m_num_letters_to_solve = 1;

	public override void init_power() {
		m_power_type = PowerType.SolveLetter;

		base.init_power();

	}

	public override bool activate_power() {
		bool solved = false;
		m_solve_power_active = true;
		if (PuzzleGroupManager.Instance != null) {
			// Ends early once puzzle_complete_callback clears the active flag.
			for (int ii = 0; ii < m_num_letters_to_solve && m_solve_power_active; ii++) {
				if (PuzzleGroupManager.Instance.solve_letter ()) {
					solved = true;
				}
			}
		}
		if (solved) {
			m_is_power_use_half_cost = false;
			activate_power_use_event ();
		}
		m_solve_power_active = false;

		return solved;
	}

	void puzzle_complete_callback(PuzzleGroup puzzle_group) {
		m_solve_power_active = false;
	}
}
