// Levels for DebugManager and LoggerUtilities, from the most to the least verbose.
public enum LogLevel
{
	LogVerbose,
	LogDebug,
	LogWarning,
	LogError,
	LogNone
}
