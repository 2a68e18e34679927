/*
 * Notification for the next timed puzzle-group unlock. It is schedulable whenever an unlock timer
 * is pending, which PuzzleGroupManager signals with a value other than TimeSpan.MaxValue.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimedUnlockNotification : FourPicsNotification
{
	[SerializeField]
	private string[] m_notification_texts;

	
	public override string Name { get { return "TimedUnlockNotification"; } }

	public override bool Schedulable { get { return PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock != TimeSpan.MaxValue; } }

	public override string AlertBodyText { get { return m_notification_texts[UnityEngine.Random.Range( 0, m_notification_texts.Length )]; } }

	public override string TickerText { get { return m_notification_texts[UnityEngine.Random.Range( 0, m_notification_texts.Length )]; } }

	public override Hashtable CustomData { get { return null; } }

	/// <summary>
	/// Fires when the shortest pending unlock ends, pushed into the window; an unlock due at 03:00
	/// moves to 09:00 with the fields' initial 09:00–17:00 strings.
	/// </summary>
	public override DateTime FireTime { get { return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now + PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock, get_ideal_notification_start_time(), get_ideal_notification_end_time() ); } }

	
	public override void process_notification( Hashtable custom_data )
	{}

}
