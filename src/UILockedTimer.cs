/*
 * Shows how long a locked puzzle group has until it unlocks, as an hh:mm:ss label and a bar that
 * refills each minute. Update re-reads the time about once per second, and the resume and
 * main-menu events zero the countdown so the next frame refreshes at once.
 */
using UnityEngine;
using System;

public class UILockedTimer : MonoBehaviour
{
	private const float MINUTES_TO_SECONDS_PER_DEGREE = 1f / 6f;
	
	[SerializeField] private UILabel m_timer_label = null;
	[SerializeField] private UISprite m_progress_bar = null;

	private PuzzleGroup m_locked_puzzle_group = null;
	/// <summary>
	/// Seconds until the next read of the group's time; zero or below makes the next Update
	/// refresh.
	/// </summary>
	private float m_next_update_time = 0;
	
	public PuzzleGroup LockedPuzzleGroup
	{
		set
		{
			m_locked_puzzle_group = value;

			// Removed first so each timer stays subscribed once; OnDestroy removes them.
			SessionManager.OnApplicationResumeEvent -= update_timers;
			SessionManager.OnApplicationResumeEvent += update_timers;
			GameUIManager.s_switch_to_main_menu_event -= update_timers;
			GameUIManager.s_switch_to_main_menu_event += update_timers;

			Update();			
		}
	}

	private void Update()
	{
		if(m_locked_puzzle_group)
		{
			m_next_update_time -= Time.deltaTime;
			if(m_next_update_time <= 0)
			{
				TimeSpan time_left_to_unlock = m_locked_puzzle_group.TimeLeftToUnlock;
				// Waits only the sub-second remainder, so reads land on whole-second steps: with
				// 1:02:03.250 left, the next read comes 0.25 s later.
				m_next_update_time = time_left_to_unlock.Milliseconds / 1000f;

				if(time_left_to_unlock.TotalSeconds > 0)
				{
					m_timer_label.text = time_left_to_unlock.Hours.ToString("00") + ":" + 
											time_left_to_unlock.Minutes.ToString("00") + ":" +
											(time_left_to_unlock.Seconds).ToString("00");
				}
				else
				{
					m_timer_label.text = "00:00:00";
				}

				// The fill follows only the seconds component, so it restarts every minute: 30 s
				// left gives 0.5.
				m_progress_bar.fillAmount = ((float) time_left_to_unlock.Seconds)/60f;
			}
		}
	}

	private void update_timers()
	{
		update_timers(false);
	}

	private void update_timers( bool new_session = false )
	{
		m_next_update_time = 0;
	}

	private void OnDestroy()
	{
		SessionManager.OnApplicationResumeEvent -= update_timers;
		GameUIManager.s_switch_to_main_menu_event -= update_timers;
	}
}
