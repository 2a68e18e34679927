/*
 * Drives a timed button: set_timer_value shows the remaining seconds as text and as a sprite fill
 * fraction, while set_timer_enabled shows one group of objects, hides the other, and switches the
 * ribbon label between the unlock and locked strings.
 */
using UnityEngine;

public class UIPlatinumButton : UIActionButton
{
	private const string LOCKED_STRING = "LOCKED";
	private const string UNLOCK_NOW_STRING = "UNLOCK";

	[SerializeField] private UILabel m_timer_label;
	[SerializeField] private UISprite m_timer_filled_sprite;
	[SerializeField] private GameObject[] m_gameobjects_to_hide_if_inactive;
	[SerializeField] private GameObject[] m_gameobjects_to_hide_if_active;
	[SerializeField] private UILabel m_ribbon_label;

	public void set_timer_value(float seconds_left, float total_seconds)
	{
		if (m_timer_label != null)
		{
			// The "00" format pads to two digits, so 7.6 seconds rounds to 8 and shows as "08";
			// the fill is the plain ratio, so 30 of 60 seconds gives 0.5.
			m_timer_label.text = Mathf.RoundToInt(seconds_left).ToString("00");
		}
		if (m_timer_filled_sprite != null)
		{
			m_timer_filled_sprite.fillAmount = seconds_left / total_seconds;
		}
	}

	public void set_timer_enabled(bool enabled)
	{
		for (int i = 0; i < m_gameobjects_to_hide_if_inactive.Length; i++)
		{
			if (m_gameobjects_to_hide_if_inactive[i] != null)
			{
				// Hidden objects are tagged "Keep Off" and shown ones "Untagged"; the second loop
				// applies the opposite choice to the other group.
				m_gameobjects_to_hide_if_inactive[i].tag = enabled ? "Untagged" : "Keep Off";
				NGUITools.SetActive(m_gameobjects_to_hide_if_inactive[i], enabled);
			}
		}
		for (int i = 0; i < m_gameobjects_to_hide_if_active.Length; i++)
		{
			if (m_gameobjects_to_hide_if_active[i] != null)
			{
				m_gameobjects_to_hide_if_active[i].tag = !enabled ? "Untagged" : "Keep Off";
				NGUITools.SetActive(m_gameobjects_to_hide_if_active[i], !enabled);
			}
		}
		if (m_ribbon_label != null)
		{
			m_ribbon_label.text = enabled ? UNLOCK_NOW_STRING : LOCKED_STRING;
		}
	}

}
