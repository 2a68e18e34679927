/*
 * Notification set three days ahead and moved into the configured hour window, with its body and
 * ticker text each drawn at random from the serialized list.
 */
using System;
using System.Collections;
using UnityEngine;

public class ThreeDayNotification : FourPicsNotification
{
	[SerializeField]
	private string[] m_notification_texts;

	
	public override string Name { get { return "ThreeDayNotification"; } }

	public override string AlertBodyText { get { return m_notification_texts[UnityEngine.Random.Range( 0, m_notification_texts.Length )]; } }

	public override string TickerText { get { return m_notification_texts[UnityEngine.Random.Range( 0, m_notification_texts.Length )]; } }

	public override Hashtable CustomData { get { return null; } }

	public override DateTime FireTime { get { return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddDays( 3 ), get_ideal_notification_start_time(), get_ideal_notification_end_time() ); } }

	/// <summary>
	/// Schedulable only after every RewardNotification fire is used, while an uncompleted group is
	/// unlocked and some group still has a timed unlock pending, a state that NextDayNotification's
	/// condition excludes.
	/// </summary>
	public override bool Schedulable { get { return PuzzleGroupManager.Instance.IsAnyUncompletedPuzzleGroupUnlocked && SaveSystem.get_int( RewardNotification.REWARD_SAVE_STRING, 0 ) >= RewardNotification.TIMES_REWARD_NOTIFICATION_FIRES && PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock != TimeSpan.MaxValue; } }


	public override void process_notification( Hashtable custom_data )
	{}

}
