/*
 * Static helpers that return the seconds elapsed since the Unix epoch, either for the current UTC
 * time or for a given date.
 */
using System;

namespace RenleRia.Utility
{
	public class DateTimeUtils
	{
		public DateTimeUtils()
		{
		}

		public static String get_epoch_utc_timestamp() {
			TimeSpan t = (DateTime.UtcNow - new DateTime(1970, 1, 1));
			// Casting truncates toward zero, so the fractional part of the second is dropped.
			int timestamp = (int)t.TotalSeconds;
			return System.Convert.ToString(timestamp);
		}

		public static double get_epoch_utc_timestamp_double()
		{
			return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		public static double get_timestamp_from_epoch_double(DateTime date)
		{
			return (date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}
	}
}
