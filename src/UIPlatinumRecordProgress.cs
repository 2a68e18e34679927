/*
 * Writes the platinum record's best and running times into two labels through
 * TimeHelper.format_time_without_hours, skipping any label that is not assigned.
 */
using UnityEngine;

public class UIPlatinumRecordProgress : MonoBehaviour
{
	[SerializeField] private UILabel m_platinum_record_timer_label = null;
	[SerializeField] private UILabel m_platinum_record_best_label = null;

	public void set_platinum_record_best_time(float best_time)
	{
		if(null != m_platinum_record_best_label)
		{
			m_platinum_record_best_label.text = TimeHelper.format_time_without_hours(best_time);
		}
	}

	public void update_platinum_record_progress(float current_time)
	{
		if(null != m_platinum_record_timer_label)
		{
			m_platinum_record_timer_label.text = TimeHelper.format_time_without_hours(current_time);
		}
	}
}
