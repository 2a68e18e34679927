using System;
using UnityEngine;

/// <summary>
/// Passes the application's pause, resume and quit on to static events. The first subscription to
/// any of them creates the GameObject "SessionManager", kept across scene loads, whose component
/// receives Unity's OnApplicationPause and OnApplicationQuit messages.
/// A resume starts a new session when the application was paused for at least
/// NEW_SESSION_PAUSE_SECONDS (timed with Time.realtimeSinceStartup), unless
/// set_start_new_session_on_resume(false) was called since the last resume.
/// </summary>
public class SessionManager : MonoBehaviour
{
	public const float NEW_SESSION_PAUSE_SECONDS = 5.0f * 60.0f;

	private static SessionManager s_instance;
	private static Action<bool> s_pause_event;
	private static Action<bool> s_resume_event;
	private static Action s_quit_event;
	private static bool s_start_new_session_on_resume = true;
	private static bool s_is_paused = false;
	private static float s_pause_time = 0.0f;

	/// <summary>
	/// Raised with true when the application goes to the background.
	/// </summary>
	public static event Action<bool> OnApplicationPauseEvent
	{
		add { create_instance(); s_pause_event += value; }
		remove { s_pause_event -= value; }
	}

	/// <summary>
	/// Raised when the application comes back from the background, with whether a new session
	/// starts. A resume without a pause before it is not passed on.
	/// </summary>
	public static event Action<bool> OnApplicationResumeEvent
	{
		add { create_instance(); s_resume_event += value; }
		remove { s_resume_event -= value; }
	}

	public static event Action OnApplicationQuitEvent
	{
		add { create_instance(); s_quit_event += value; }
		remove { s_quit_event -= value; }
	}

	/// <summary>
	/// False keeps the next resume in the current session however long the pause; every resume sets
	/// it back to true.
	/// </summary>
	public static void set_start_new_session_on_resume(bool start_new_session)
	{
		s_start_new_session_on_resume = start_new_session;
	}

	private static void create_instance()
	{
		if (s_instance == null)
		{
			GameObject session_object = new GameObject("SessionManager");
			DontDestroyOnLoad(session_object);
			s_instance = session_object.AddComponent<SessionManager>();
		}
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused && !s_is_paused)
		{
			s_is_paused = true;
			s_pause_time = Time.realtimeSinceStartup;
			if (s_pause_event != null)
			{
				s_pause_event(true);
			}
		}
		else if (!paused && s_is_paused)
		{
			s_is_paused = false;
			bool new_session = s_start_new_session_on_resume && Time.realtimeSinceStartup - s_pause_time >= NEW_SESSION_PAUSE_SECONDS;
			s_start_new_session_on_resume = true;
			if (s_resume_event != null)
			{
				s_resume_event(new_session);
			}
		}
	}

	private void OnApplicationQuit()
	{
		if (s_quit_event != null)
		{
			s_quit_event();
		}
	}
}
