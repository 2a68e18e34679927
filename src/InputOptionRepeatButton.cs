/*
 * Button that changes how many playback passes AutomationSetup runs, either by a fixed step or by
 * typed entry on a phone-pad keyboard. It keeps the count within 0 to 999 and turns ForceInput on
 * only while the count is above zero.
 */
using UnityEngine;

public class InputOptionRepeatButton : MonoBehaviour {
	private const int MAX_REPETITIONS = 999;

	[SerializeField]
	private bool m_keyboard_input = false;

	[SerializeField]
	private int m_increment = 1;

	void OnClick () {
		AutomationSetup manager = AutomationSetup.Instance;
		// Opens a keyboard only if none is open yet, prefilled with the current count.
		if(m_keyboard_input && AutomationSetup.s_keyboard_input == null) {
			AutomationSetup.keyboard_input_complete_event += keyboard_input_listener;
			AutomationSetup.s_keyboard_input = TouchScreenKeyboard.Open(AutomationSetup.TimesToRepeat.ToString(), TouchScreenKeyboardType.PhonePad);
		}
		else if (m_increment != 0) {
			AutomationSetup.TimesToRepeat += m_increment;
			// Example: 998 plus an increment of 5 gives 1003, which is clamped to 999.
			if(AutomationSetup.TimesToRepeat >= MAX_REPETITIONS)
				AutomationSetup.TimesToRepeat = MAX_REPETITIONS;
			else if(AutomationSetup.TimesToRepeat < 0)
				AutomationSetup.TimesToRepeat = 0;

			if(manager != null)
				manager.ForceInput = AutomationSetup.TimesToRepeat > 0;
		}
	}

	private void keyboard_input_listener(string input) {
		int result = 0;

		// Non-numeric text changes nothing. A negative number leaves the count as it was, but
		// ForceInput is still recomputed.
		if(int.TryParse (input, out result)) {
			if(result >= MAX_REPETITIONS)
				AutomationSetup.TimesToRepeat = MAX_REPETITIONS;
			else if(result >= 0)
				AutomationSetup.TimesToRepeat = result;

			AutomationSetup manager = AutomationSetup.Instance;
			if(manager != null)
				manager.ForceInput = AutomationSetup.TimesToRepeat > 0;
		}
	}
}
