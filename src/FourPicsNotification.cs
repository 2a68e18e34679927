/*
 * Shared base for the game's local notifications: it supplies a title chosen by game build, a
 * fixed action label, and an allowed firing window read from two serialized time-of-day strings.
 * Subclasses pass the parsed start and end of that window to NotificationUtility, which reads only
 * their Hour.
 */
using System;
using UnityEngine;

public abstract class FourPicsNotification : Notification
{
	private const string GAME_NAME_SONGZ = "4 Pics 1 Song";
	private const string GAME_NAME_MOVIEZ = "4 Pics 1 Movie!";

	[SerializeField]
	private string m_min_notification_time = "09:00:00";
	
	
	[SerializeField]
	private string m_max_notification_time = "17:00:00";

	
	public override string AlertTitleText
	{
		get { return UnityHelper.game_dependent_value<string>( GAME_NAME_SONGZ, GAME_NAME_MOVIEZ ); }
	}
	
	
	public override string AlertActionText
	{
		get { return "Play!"; }
	}


	public DateTime get_ideal_notification_start_time()
	{
		DateTime dt;
		if( !DateTime.TryParse( m_min_notification_time, out dt ) )
		{}
		
		return dt;
	}


	public DateTime get_ideal_notification_end_time()
	{
		DateTime dt;
		if( !DateTime.TryParse( m_max_notification_time, out dt ) )
		{}
		
		return dt;
	}
}
