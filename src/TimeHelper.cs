/*
 * Provides time utilities built on DateTime. TimeStruct splits the 64-bit value of
 * DateTime.ToBinary into two ints so a moment can be stored as two int fields, and the helpers
 * rebuild it to measure elapsed seconds. register_logon_time keeps the first registered moment,
 * which get_timestamp_since_logon formats as hh:mm:ss. The format helpers split whole seconds into
 * hours, minutes and seconds.
 */
using System;
using UnityEngine;

public static class TimeHelper
{
	public class TimeStruct
	{
		public int top_half;	
		public int bottom_half;
		public void copy(TimeStruct other)
		{
			top_half = other.top_half;
			bottom_half = other.bottom_half;
		}
	}

	public const int MILLISECONDS_IN_A_SECOND = 1000;

	public const int SECONDS_IN_A_MINUTE = 60;

	public const int MINUTES_IN_AN_HOUR = 60;

	public const int HOURS_IN_A_DAY = 24;

	private static TimeStruct s_logon_time = null;

	public static void register_logon_time()
	{
		// Only the first call records a time; later calls keep it.
		if (s_logon_time == null)
		{
			s_logon_time = get_current_time_struct();
		}
	}

	public static int get_time_difference_in_seconds(int old_year, int old_month,int old_day,
		int old_hour,int old_minutes, int old_seconds, int new_year, 
		int new_month, int new_day, int new_hour, int new_minutes, int new_seconds)
	{
		DateTime old_date = new DateTime(old_year, old_month, old_day, old_hour, old_minutes, old_seconds);
		DateTime new_date = new DateTime(new_year, new_month, new_day, new_hour, new_minutes, new_seconds);
		// The result is truncated to whole seconds and is negative when the old date is later;
		// invalid components make the DateTime constructor throw.
		return (int)(new_date - old_date).TotalSeconds;
	} /* get_time_difference_in_seconds */
	
	
	public static int get_time_difference_in_seconds(int year, int month,int day,
		int hour,int minutes, int seconds)
	{
		DateTime old_date = new DateTime(year, month, day, hour, minutes, seconds);
		DateTime new_date = System.DateTime.Now;
		return (int)(new_date - old_date).TotalSeconds;
	} /* get_time_difference_in_seconds */
	
	
	public static int get_time_difference_in_seconds(TimeStruct binary_time)
	{
		// The low half goes through uint so its sign is not extended; for example, a bottom_half
		// of -1 adds 4294967295 instead of subtracting 1.
		long casted_time = ((long)binary_time.top_half << 32) + (uint)binary_time.bottom_half;
		DateTime old_date = DateTime.FromBinary(casted_time);
		DateTime new_date = System.DateTime.Now;
		return (int)(new_date - old_date).TotalSeconds;
	} /* get_time_difference_in_seconds */
	
	
	public static int get_time_difference_in_seconds(TimeStruct binary_time, TimeStruct now_time)
	{
		long casted_start_time = ((long)binary_time.top_half << 32) + (uint)binary_time.bottom_half;
		long casted_stop_time = ((long)now_time.top_half << 32) + (uint)now_time.bottom_half;
		DateTime start_date = DateTime.FromBinary(casted_start_time);
		DateTime stop_date = DateTime.FromBinary(casted_stop_time);
		return (int)(stop_date - start_date).TotalSeconds;
	} /* get_time_difference_in_seconds */

	
	public static TimeStruct get_current_time_struct()
	{
		DateTime current_time = System.DateTime.Now;
		return new TimeStruct
		{
			top_half = (int)(current_time.ToBinary() >> 32), 
			bottom_half = (int)(current_time.ToBinary() & 0xffffffff)
		};
	} /* get_current_time_struct() */
	
	
	public static DateTime get_date_time_from_time_struct(TimeStruct time)
	{
		// Same reassembly as get_time_difference_in_seconds, done in ulong arithmetic, which gives
		// the same bit result.
		ulong casted_time = ((ulong)time.top_half << 32) + (ulong)(uint)time.bottom_half;
		return DateTime.FromBinary((long)casted_time);
	}
	
	
	public static TimeStruct get_midnight_tomorrow()
	{
		// DateTime.Today is local midnight, so this is the start of the next local day.
		DateTime midnight_tomorrow = DateTime.Today.AddDays(1.0);
		return new TimeStruct
		{
			top_half = (int)(midnight_tomorrow.ToBinary() >> 32),
			bottom_half = (int)(midnight_tomorrow.ToBinary() & 0xffffffff)
		};
	} /* get_midnight_tomorrow() */
	
	
	public static void print_time_struct(TimeStruct time, string name)
	{
		DateTime timestamp = get_date_time_from_time_struct(time);
		
		Debug.Log(name + ": " + timestamp.ToString());
	} /* print_time_struct() */

	
	public static string get_timestamp_since_logon()
	{
		if (s_logon_time != null)
		{
			int seconds_since_logon = get_time_difference_in_seconds(s_logon_time);
			return format_time(seconds_since_logon);
		}
		return string.Empty;
	} /* get_timestamp_since_logon() */

	
	public static string format_time(float in_seconds)
	{
		// Mathf.RoundToInt rounds halves to the even integer, so 2.5 becomes 2.
		return format_time(Mathf.RoundToInt(in_seconds));
	} /* format_time() */
	
	
	public static string format_time(int in_seconds)
	{
		// For example, 3725 seconds gives 1 hour, 2 minutes and 5 seconds, formatted as
		// "01:02:05"; hours above 99 print more than two digits.
		int hours = Mathf.FloorToInt((float)in_seconds / (60 * 60f));
		int minutes = Mathf.FloorToInt((float)(in_seconds - (60 * 60 * hours)) / 60f);
		int seconds = Mathf.FloorToInt((float)(in_seconds - (60 * 60 * hours) - (60 * minutes)));
		return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
	}


	/// <summary>
	/// Extension method on float that rounds like format_time before formatting.
	/// </summary>
	public static string format_time_without_hours(this float in_seconds)
	{
		return format_time_without_hours(Mathf.RoundToInt(in_seconds));
	}
	
	
	public static string format_time_without_hours(int in_seconds)
	{
		// Minutes are not capped at 59; for example, 3725 seconds formats as "62:05".
		int minutes = Mathf.FloorToInt((float)in_seconds / 60f);
		int seconds = Mathf.FloorToInt((float)(in_seconds - (60 * minutes)));
		return minutes.ToString("00") + ":" + seconds.ToString("00");
	}
}
