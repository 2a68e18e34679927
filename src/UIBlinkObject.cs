/*
 * Blinks a set of widgets by switching their enabled flag on a timer, with on and off durations
 * set per stage. Starting resets the state and applies stage 0. Update then counts down each frame
 * and flips the widgets when the switch timer runs out. On those flips it moves to the next stage
 * once that stage's delay has passed. Unless set to blink continuously it stops after a set number
 * of pulses, and disabling the component also stops it.
 */
using UnityEngine;

public class UIBlinkObject : MonoBehaviour 
{
	[System.Serializable]
	private class StageDescription
	{
		/// <summary>
		/// Delay before this stage takes over, counted from when the previous stage began; the
		/// value on stage 0 is never read.
		/// </summary>
		public float m_seconds_until_stage_since_last = 0.0f;
		public float m_seconds_to_stay_on = 0.25f;
		public float m_seconds_to_stay_off = 0.25f;
	}

	[SerializeField]
	private UIWidget[] m_widgets_to_blink = null;
	[SerializeField]
	private StageDescription[] m_blink_stages = new StageDescription[1];
	[SerializeField]
	private int m_num_times_to_pulse = 3;
	[SerializeField] 
	private bool m_blink_continuously = false;
	[SerializeField]
	private bool m_start_blinking = false;

	private bool m_current_blink_state = true;
	private bool m_currently_blinking = false;

	private float m_time_until_next_switch = 0.0f;
	private int m_times_blinked = 0;

	private float m_time_until_next_stage = 0.0f;
	private int m_current_stage = 0;

	public void start_blink_object(bool start_in_on_state = true)
	{
		if(m_blink_stages.Length == 0)
		{
			return;
		}
	
		m_current_stage = 0;
		m_times_blinked = 0;
		m_currently_blinking = true;
		m_current_blink_state = start_in_on_state;
		m_time_until_next_switch = m_current_blink_state ? m_blink_stages[m_current_stage].m_seconds_to_stay_on : m_blink_stages[m_current_stage].m_seconds_to_stay_off;
		
		if(m_blink_stages.Length > 1)
		{
			// With a single stage this timer keeps its old value, which does no harm because the
			// stage index stays clamped at 0.
			m_time_until_next_stage = m_blink_stages[m_current_stage + 1].m_seconds_until_stage_since_last;
		}
		
		set_widgets_enabled(m_current_blink_state);
	}

	/// <summary>
	/// Widgets keep whatever enabled state they had at the moment blinking stops.
	/// </summary>
	public void stop_blink_object()
	{
		m_currently_blinking = false;
	}

	public bool is_blinking()
	{
		return m_currently_blinking;
	}

	void Awake() 
	{
		if(m_start_blinking)
		{
			start_blink_object();
		}
	}
	
	void Update()
	{
		if(m_currently_blinking)
		{
			m_time_until_next_switch -= Time.deltaTime;
			m_time_until_next_stage -= Time.deltaTime;
			
			if(m_time_until_next_switch < 0.0f)
			{
				m_current_blink_state = !m_current_blink_state;
	
				set_widgets_enabled(m_current_blink_state);
				
				// Stages advance only on a flip, and Mathf.Min holds the index at the last stage.
				if(m_current_stage < m_blink_stages.Length && m_time_until_next_stage <= 0.0f)
				{
					m_current_stage = Mathf.Min(m_current_stage + 1, m_blink_stages.Length - 1);
					
					if((m_current_stage + 1) < m_blink_stages.Length)
					{
						m_time_until_next_stage = m_blink_stages[m_current_stage + 1].m_seconds_until_stage_since_last;
					}
				}
				
				// Adding rather than assigning keeps any overshoot, so a switch reached at -0.02
				// with a 0.25 second duration next leaves 0.23.
				m_time_until_next_switch += m_current_blink_state ? m_blink_stages[m_current_stage].m_seconds_to_stay_on : m_blink_stages[m_current_stage].m_seconds_to_stay_off;
				
				if(!m_blink_continuously)
				{
					// With 3 pulses the count passes 6 on the seventh flip, so a blink that
					// started on ends off.
					if(++m_times_blinked > (m_num_times_to_pulse * 2))
					{
						stop_blink_object();
					}
				}
			}
		}
	}

	void OnDisable()
	{
		stop_blink_object();
	}

	public void set_widgets_enabled(bool widget_enabled)
	{
		for(int i = 0; i < m_widgets_to_blink.Length; i++)
		{
			if(m_widgets_to_blink[i] != null)
			{
				m_widgets_to_blink[i].enabled = widget_enabled;
			}
		}
	}
}
