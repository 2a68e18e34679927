/*
 * Button that sets how many seconds auto-solving may take per puzzle, by a fixed step or by
 * phone-pad keyboard entry. It keeps the value within 0 to 99, and auto-completion is on only
 * while the value is above zero.
 */
using UnityEngine;

public class SecondsToCompletePuzzleOptionButton : MonoBehaviour {
	private const int MAX_TIME = 99;

	[SerializeField]
	private bool m_keyboard_input = false;

	[SerializeField]
	private int m_increment = 1;

	void OnClick () {
		// A keyboard opens only when none is already open, prefilled with the current value.
		if(m_keyboard_input && AutomationSetup.s_keyboard_input == null) {
			AutomationSetup.keyboard_input_complete_event += keyboard_input_listener;
			AutomationSetup.s_keyboard_input = TouchScreenKeyboard.Open(AutomationSetup.SecondsToCompletePuzzle.ToString(), TouchScreenKeyboardType.PhonePad);
		}
		else if (m_increment != 0) {
			AutomationSetup.SecondsToCompletePuzzle += m_increment;
			// Example: 0 with an increment of -1 gives -1, which is clamped to 0 and turns
			// auto-completion off.
			if(AutomationSetup.SecondsToCompletePuzzle >= MAX_TIME)
				AutomationSetup.SecondsToCompletePuzzle = MAX_TIME;
			else if(AutomationSetup.SecondsToCompletePuzzle < 0)
				AutomationSetup.SecondsToCompletePuzzle = 0;

			AutomationSetup.AutoCompletePuzzle = AutomationSetup.SecondsToCompletePuzzle > 0;
		}
	}

	private void keyboard_input_listener(string input) {
		int result = 0;

		// Unparsable text changes nothing, and negative input keeps the old value.
		if(int.TryParse (input, out result)) {
			if(result >= MAX_TIME)
				AutomationSetup.SecondsToCompletePuzzle = MAX_TIME;
			else if(result >= 0)
				AutomationSetup.SecondsToCompletePuzzle = result;

			AutomationSetup.AutoCompletePuzzle = AutomationSetup.SecondsToCompletePuzzle > 0;
		}
	}
}
