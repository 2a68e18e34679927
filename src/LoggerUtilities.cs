using UnityEngine;

/// <summary>
/// Writes DebugManager's messages to the device log when their level is at or above the one set.
/// </summary>
public class LoggerUtilities
{
	private static LogLevel s_log_level = LogLevel.LogNone;

	public static void set_log_level(LogLevel level)
	{
		s_log_level = level;
	}

	public static void log_msg(LogLevel level, string message, Object context)
	{
		if (level == LogLevel.LogNone || level < s_log_level)
		{
			return;
		}

		if (level == LogLevel.LogError)
		{
			Debug.LogError(message, context);
		}
		else if (level == LogLevel.LogWarning)
		{
			Debug.LogWarning(message, context);
		}
		else
		{
			Debug.Log(message, context);
		}
	}
}
