/*
 * Notification that carries a coin reward, stored as a string under the reward key in its custom
 * data. It is schedulable while an uncompleted group is unlocked and fewer than three rewards have
 * been paid. Processing parses the amount back, pays it, counts it in save data and raises
 * s_reward_notification_awarded.
 */
using System;
using System.Collections;
using UnityEngine;

public class RewardNotification : FourPicsNotification
{
	public const string REWARD_SAVE_STRING = "SN::times_rewarded";
	public const int TIMES_REWARD_NOTIFICATION_FIRES = 3;

	private const string REWARD_KEY = "reward";
	
	
	public static event Action<int> s_reward_notification_awarded;
	
	
	[SerializeField]
	private int m_reward_amount;
	
	
	[SerializeField]
	private string m_notification_text = string.Empty;

	
	public override string Name { get { return "RewardNotification"; } }

	public override bool Schedulable { get { return PuzzleGroupManager.Instance.IsAnyUncompletedPuzzleGroupUnlocked && SaveSystem.get_int( REWARD_SAVE_STRING, 0 ) < TIMES_REWARD_NOTIFICATION_FIRES; } }

	public override string AlertBodyText { get { return m_notification_text; } }

	public override string TickerText { get { return m_notification_text; } }

	public override Hashtable CustomData
	{
		get
		{
			Hashtable ht = new Hashtable();
			ht.Add( REWARD_KEY, m_reward_amount.ToString() );
			return ht;
		}
	}

	/// <summary>
	/// The fire-count constant also sets the delay, so the notification targets three days from
	/// now, moved into the time window.
	/// </summary>
	public override DateTime FireTime { get { return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddDays( TIMES_REWARD_NOTIFICATION_FIRES ), get_ideal_notification_start_time(), get_ideal_notification_end_time() ); } }


	public override void process_notification( Hashtable custom_data )
	{
		// Missing data, a non-numeric value or an amount of zero or less pays nothing and leaves
		// the count unchanged.
		if( ( custom_data == null ) || !custom_data.ContainsKey( REWARD_KEY ) )
			return;


		int amount = 0;
		if( !int.TryParse( custom_data[REWARD_KEY] as string, out amount ) )
			return;
		
		if( amount <= 0 )
			return;
		
		// Finally, pass the reward
		PowerManager.Instance.change_currency_amount( amount );
		
		SaveSystem.set_int( REWARD_SAVE_STRING, SaveSystem.get_int( REWARD_SAVE_STRING, 0 ) + 1 );

		if( s_reward_notification_awarded != null )
			s_reward_notification_awarded( amount );
	}

}
