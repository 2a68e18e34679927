/*
 * Plays a puzzle's solution automatically. Once enabled, every new puzzle display starts, or
 * restarts, a coroutine that taps the letter buttons in solution order through the Interface UI
 * camera, with the taps spread evenly over the configured time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleSolver : MonoBehaviour {
	private float m_time_to_complete = 0.0f;
	private bool m_soluction_running = false;

	public void enable_auto_puzzle_solving(float time_to_complete_puzzles = 0.0f) {
		m_time_to_complete = time_to_complete_puzzles;

		SolutionUIManager.s_puzzle_display_created_event += solve_current_puzzle;
	}

	/// <summary>
	/// Stopping by name works because the coroutine is started by name, so a running solve is
	/// replaced rather than doubled.
	/// </summary>
	public void solve_current_puzzle() {
		if(m_soluction_running)
			StopCoroutine("simulate_solution_touches");

		StartCoroutine("simulate_solution_touches");
	}

	public IEnumerator simulate_solution_touches() {
		m_soluction_running = true;
		List<UILetterButton> ui_letter_buttons = SolutionUIManager.Instance.UILetterButtonPool;
		string solution = SolutionUIManager.Instance.SolutionNoSpaces;
		// Example: 10 s for a 5-letter solution gives a 2 s wait before each tap, and 0 s gives
		// zero-length waits.
		float time_between_touches = m_time_to_complete / solution.Length;

		if(ui_letter_buttons == null || string.IsNullOrEmpty(solution))
			yield break;

		for(int i = 0; i < solution.Length; ++i) {

			yield return new WaitForSeconds(time_between_touches);

			// Find the button to touch from the choices available, then touch it
			foreach(UILetterButton button in ui_letter_buttons) {
				// Skips buttons already in Solution state and takes the first free button showing
				// the letter. Its world position is converted to a screen point before the tap is
				// forced.
				if(button.CurrentState != UILetterButton.State.Solution && button.CharacterOnButton == solution[i]) {
					// Called with the position of the button we want to touch
					UICamera ui_camera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("Interface"));

					if(ui_camera) {
						Vector3 letter_button_position = ui_camera.camera.WorldToScreenPoint(button.gameObject.transform.position);
						ui_camera.force_input(letter_button_position);
						break;
					}
				}
			}
		}
		m_soluction_running = false;
	}
}
