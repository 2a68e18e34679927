/*
 * Routes debug messages and assertions to LoggerUtilities and to any OnLogEvent subscribers. Each
 * message is prefixed with the Type::Method name of the code that called the public entry point.
 * All logging methods carry Conditional attributes, so calls to them are compiled out unless DEBUG
 * or UNITY_EDITOR is defined. Every public helper forwards to internal_log with a stack unwind
 * count of 2. get_qualified_function_name uses that count to skip its own frame, internal_log and
 * the helper itself.
 */
using System;
using System.Reflection;

// Central point for debug logging and assertions
public class DebugManager
{
		private static Action<LogLevel, string> s_on_log_event;
		private static LogLevel s_log_level = LogLevel.LogNone;

		public static event Action<LogLevel, string> OnLogEvent {
				add { s_on_log_event += value; }
				remove { s_on_log_event -= value; }
		}

		/// <summary>
		/// Setting the level also pushes it to LoggerUtilities, so the stored value and the
		/// logger's filter stay in step.
		/// </summary>
		public static LogLevel LogLevel {
				get { return s_log_level; }
				set {
						s_log_level = value;
						LoggerUtilities.set_log_level (s_log_level);
				}
		}

		[System.Diagnostics.Conditional ("DEBUG")]
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		public static void log (LogLevel level, object message, UnityEngine.Object context = null)
		{
				internal_log (level, message, context, 2);
		}

		[System.Diagnostics.Conditional ("DEBUG")]
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		private static void internal_log (LogLevel level, object message, UnityEngine.Object context = null, int stack_unwinds = 1)
		{
				// message must be non-null, because ToString is called on it. With stack_unwinds 2
				// the frame read is 3: frame 0 is get_qualified_function_name, 1 is internal_log,
				// 2 is the public helper and 3 is its caller.
				string fullMessage = get_qualified_function_name (stack_unwinds) + "\n" + message.ToString ();
				// Subscribers receive the same prefixed text that goes to LoggerUtilities, and
				// they receive it first.
				if (s_on_log_event != null) {
						s_on_log_event (level, fullMessage);
				}
				LoggerUtilities.log_msg (level, fullMessage, context);
		}

		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		[System.Diagnostics.Conditional ("DEBUG")]
		public static void log_verbose (object message, UnityEngine.Object context = null)
		{
				internal_log (LogLevel.LogVerbose, message, context, 2);
		}

		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		[System.Diagnostics.Conditional ("DEBUG")]
		public static void log_debug (object message, UnityEngine.Object context = null)
		{
				internal_log (LogLevel.LogDebug, message, context, 2);
		}

		[System.Diagnostics.Conditional ("DEBUG")]
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		public static void log_warning (object message, UnityEngine.Object context = null)
		{
				internal_log (LogLevel.LogWarning, message, context, 2);
		}

		[System.Diagnostics.Conditional ("DEBUG")]
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		public static void log_error (object message, UnityEngine.Object context = null)
		{
				internal_log (LogLevel.LogError, message, context, 2);
		}

		[System.Diagnostics.Conditional ("DEBUG")]
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		public static void assert (bool test_value, object error_message = null, UnityEngine.Object context_object = null)
		{
				// A null or empty message falls back to a fixed default text. After it is logged
				// as an error, Debug.Break pauses the Unity editor.
				if (!test_value) {
						string errorStr = null;
						if (error_message != null) {
								errorStr = error_message.ToString ();
						}
						if (string.IsNullOrEmpty (errorStr)) {
								errorStr = "Debug Assertion Failed!";
						}
						internal_log (LogLevel.LogError, errorStr, context_object, 2);
						UnityEngine.Debug.Break ();
				}
		}

		private static string get_function_name (int num_stack_rewinds = 0)
		{
				// Frame 1 + n skips this method itself, so n counts the frames above its caller.
				// Only the bare method name is returned.
				MethodBase method = new System.Diagnostics.StackTrace ().GetFrame (1 + num_stack_rewinds).GetMethod ();
				return method.Name;
		}

		private static string get_qualified_function_name (int num_stack_rewinds = 0)
		{
				MethodBase method = new System.Diagnostics.StackTrace ().GetFrame (1 + num_stack_rewinds).GetMethod ();
				return method.DeclaringType.Name + "::" + method.Name;
		}
}
