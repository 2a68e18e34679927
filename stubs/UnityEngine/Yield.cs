// Stand-in for Unity's yield instructions and Time (not the engine). A frame is 1/30 s of game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	/// <summary>
	/// Something a coroutine can wait on until it is done (WWW).
	/// </summary>
	internal interface IYieldWait
	{
		bool keep_waiting { get; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum WaitKind { None, NextFrame, Seconds, FixedUpdate, EndOfFrame, Child, Custom }

		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_method_name;
		internal WaitKind m_wait;
		internal double m_wait_until;
		internal int m_yield_frame;
		internal IYieldWait m_custom;
		internal bool m_done;
		internal readonly List<Coroutine> m_waiting_parents = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public static class Time
	{
		public const float FRAME_SECONDS = 1.0f / 30.0f;

		internal static double s_time;
		internal static double s_realtime;
		internal static double s_realtime_read;
		internal static readonly Stopwatch s_frame_watch = Stopwatch.StartNew();
		internal static float s_delta_time = FRAME_SECONDS;
		internal static int s_frame_count;
		private static float s_time_scale = 1.0f;

		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get { return s_delta_time; } }
		/// <summary>
		/// Moves on by a frame's time each frame and, within a frame, by the real time since it began;
		/// never back.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return (float)(s_realtime_read = Math.Max(s_realtime_read, s_realtime + s_frame_watch.Elapsed.TotalSeconds)); }
		}
		public static int frameCount { get { return s_frame_count; } }
		public static float timeScale { get { return s_time_scale; } set { s_time_scale = value < 0.0f ? 0.0f : value; } }
	}
}
