/*
 * Shows a star rating by switching star objects on and off, and makes single stars blink, counting
 * blink indices from the end of the array.
 */
using UnityEngine;

public class UIStarDisplay : MonoBehaviour
{
	[SerializeField] private UIBlinkObject[] m_star_on_states = null;
	[SerializeField] private GameObject[] m_star_off_states = null;

	public void reset_star_display()
	{
		for(int i = 0; i < m_star_on_states.Length; i++)
		{
			if(m_star_on_states[i] != null)
			{
				m_star_on_states[i].stop_blink_object();
				m_star_on_states[i].set_widgets_enabled(true);
			}
		}
	}

	public void update_star_display(int number_of_stars)
	{
		int i = 0;
		// The on and off objects of the first number_of_stars slots are both activated, and both
		// are deactivated for the rest; m_star_off_states must be at least as long as
		// m_star_on_states.
		for(; i < number_of_stars && i < m_star_on_states.Length; i++)
		{
			if(m_star_on_states[i] != null)
			{
				NGUITools.SetActive(m_star_on_states[i].gameObject, true);
			}
			if(m_star_off_states[i] != null)
			{
				NGUITools.SetActive(m_star_off_states[i].gameObject, true);
			}
		}
		for(; i < m_star_on_states.Length; i++)
		{
			if(m_star_on_states[i] != null)
			{
				NGUITools.SetActive(m_star_on_states[i].gameObject, false);
			}
			if(m_star_off_states[i] != null)
			{
				NGUITools.SetActive(m_star_off_states[i].gameObject, false);
			}
		}
	}

	public void blink_star_at_index(int index)
	{
		// Counts from the end: with three stars, index 0 blinks the last one.
		int target_idx = m_star_on_states.Length - index - 1;
		if(MathHelper.within(target_idx, 0, m_star_on_states.Length) && m_star_on_states[target_idx] != null && 
			!m_star_on_states[target_idx].is_blinking())
		{
			m_star_on_states[target_idx].start_blink_object(true);
		}
	}
}
