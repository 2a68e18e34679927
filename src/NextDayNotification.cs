/*
 * Notification for the next day, schedulable when no puzzle group is waiting on a timed unlock but
 * some unlocked group is still uncompleted.
 */
using System;
using System.Collections;
using UnityEngine;

public class NextDayNotification : FourPicsNotification
{
	[SerializeField]
	private string[] m_notification_texts;


	public override string Name { get { return "NextDayNotification"; } }

	public override bool Schedulable { get { return PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock == TimeSpan.MaxValue && PuzzleGroupManager.Instance.IsAnyUncompletedPuzzleGroupUnlocked; } }

	public override string AlertBodyText { get { return m_notification_texts[UnityEngine.Random.Range( 0, m_notification_texts.Length )]; } }

	public override string TickerText { get { return m_notification_texts[UnityEngine.Random.Range( 0, m_notification_texts.Length )]; } }

	public override Hashtable CustomData { get { return null; } }

	/// <summary>
	/// Aims for this time tomorrow, moved into the window; at 20:00 with a 09:00–17:00 window, 24 -
	/// 20 + 9 = 13 hours are added, so it fires at 09:00 the day after tomorrow.
	/// </summary>
	public override DateTime FireTime { get { return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddDays( 1 ), get_ideal_notification_start_time(), get_ideal_notification_end_time() ); } }


	public override void process_notification( Hashtable custom_data )
	{}

}
