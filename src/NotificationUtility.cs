/*
 * Shifts a fire time by whole hours so its hour lands inside the window, comparing hours only.
 */
using System;

public class NotificationUtility
{
	public static DateTime get_ideal_notification_fire_time( DateTime ideal_fire_time, DateTime minimum_fire_time, DateTime maximum_fire_time )
	{
		// At 06:40 with a start hour of 9, three hours are added, giving 09:40.
		if( ideal_fire_time.Hour < minimum_fire_time.Hour )
			return ideal_fire_time.AddHours( minimum_fire_time.Hour - ideal_fire_time.Hour );
		
		if( ideal_fire_time.Hour > maximum_fire_time.Hour )
			return ideal_fire_time.AddHours( 24 - ideal_fire_time.Hour + minimum_fire_time.Hour );
			
		return ideal_fire_time;
	}
}
