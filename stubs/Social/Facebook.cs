// Stand-in for the Prime31 Facebook plugin for Android (not the vendor's plugin): nobody is signed in,
// so a login answers loginFailedEvent; only a test's sign_in_next_login() signs someone in at the next
// login. The signed-in user has no friends and no app requests. Dialogs (feed posts, app requests) are
// recorded and logged. Answers arrive next frame on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public enum FacebookSessionDefaultAudience
{
	Friends
}

public static class FacebookAndroid
{
	private static string s_next_user_id = null;
	private static string s_next_user_name = null;
	private static bool s_session_valid = false;
	private static bool s_decline_next_reauthorization = false;
	private static string s_user_id = null;
	private static string s_user_name = null;
	private static List<object> s_permissions = new List<object>();
	private static List<(string dialog, Dictionary<string, string> parameters)> s_dialogs = new List<(string dialog, Dictionary<string, string> parameters)>();

	/// <summary>
	/// Stand-in only: the next login() opens a session for this user (sessionOpenedEvent); /me then
	/// answers this id and name.
	/// </summary>
	public static void sign_in_next_login(string user_id, string user_name)
	{
		s_next_user_id = user_id;
		s_next_user_name = user_name;
	}

	/// <summary>
	/// Stand-in only: the user declines the next reauthorization (reauthorizationFailedEvent next frame).
	/// </summary>
	public static void decline_next_reauthorization()
	{
		s_decline_next_reauthorization = true;
	}

	/// <summary>
	/// Stand-in only: every dialog shown while signed in (feed posts, app requests), with its parameters.
	/// </summary>
	public static IReadOnlyList<(string dialog, Dictionary<string, string> parameters)> dialogs_shown() { return s_dialogs; }

	internal static bool is_signed_in(out string user_id, out string user_name)
	{
		user_id = s_user_id;
		user_name = s_user_name;
		return s_session_valid;
	}

	public static void init(bool print_debug)
	{
	}

	public static bool isSessionValid() { return s_session_valid; }

	/// <summary>
	/// Opens a session for the user that a test signed in, or the one already open; otherwise fails.
	/// </summary>
	public static void login()
	{
		if (s_next_user_id == null && s_session_valid)
		{
			PlayerLoop.post(FacebookManager.session_opened);
			return;
		}
		if (s_next_user_id == null)
		{
			PlayerLoop.post(() => FacebookManager.login_failed(new P31Error("Nobody signed in to Facebook")));
			return;
		}
		string user_id = s_next_user_id;
		string user_name = s_next_user_name;
		s_next_user_id = null;
		s_next_user_name = null;
		PlayerLoop.post(() =>
		{
			s_session_valid = true;
			s_user_id = user_id;
			s_user_name = user_name;
			s_permissions = new List<object> { "basic_info" };
			FacebookManager.session_opened();
		});
	}

	public static void logout()
	{
		s_session_valid = false;
		s_user_id = null;
		s_user_name = null;
		s_permissions = new List<object>();
	}

	public static List<object> getSessionPermissions() { return new List<object>(s_permissions); }

	/// <summary>
	/// A signed-in user grants the permissions (reauthorizationSucceededEvent next frame) unless a test
	/// had them declined; without a session nothing happens.
	/// </summary>
	public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience audience)
	{
		if (!s_session_valid)
		{
			return;
		}
		if (s_decline_next_reauthorization)
		{
			s_decline_next_reauthorization = false;
			PlayerLoop.post(() => FacebookManager.reauthorization_failed(new P31Error("The user declined the permissions")));
			return;
		}
		foreach (string permission in permissions)
		{
			if (!s_permissions.Contains(permission))
			{
				s_permissions.Add(permission);
			}
		}
		PlayerLoop.post(FacebookManager.reauthorization_succeeded);
	}

	/// <summary>
	/// Signed in: the dialog is recorded and logged, and completes with a success URL. Otherwise it fails.
	/// </summary>
	public static void showDialog(string dialog, Dictionary<string, string> parameters)
	{
		if (!s_session_valid)
		{
			PlayerLoop.post(() => FacebookManager.dialog_failed(new P31Error("Nobody signed in to Facebook")));
			return;
		}
		s_dialogs.Add((dialog, new Dictionary<string, string>(parameters)));
		List<string> fields = new List<string>();
		foreach (KeyValuePair<string, string> parameter in parameters)
		{
			fields.Add(parameter.Key + "=" + parameter.Value);
		}
		Debug.Log("Facebook stand-in: " + s_user_id + " " + dialog + ": " + string.Join(", ", fields));
		string url = "fbconnect://success?" + (dialog == "feed" ? "post_id=" + s_user_id + "_" : "request=") + s_dialogs.Count;
		PlayerLoop.post(() => FacebookManager.dialog_completed_with_url(url));
	}

	/// <summary>
	/// A request with no answer (the game deletes app requests this way); it is only logged.
	/// </summary>
	public static void graphRequest(string graph_path, string http_method, Dictionary<string, string> parameters)
	{
		Debug.Log("Facebook stand-in: " + http_method + " " + graph_path);
	}
}

public class Facebook
{
	private static Facebook s_instance = new Facebook();

	public static Facebook instance { get { return s_instance; } }

	public void graphRequest(string path, HTTPVerb http_method, Action<string, object> completion_handler)
	{
		graphRequest(path, http_method, new Dictionary<string, object>(), completion_handler);
	}

	/// <summary>
	/// Answers next frame with (error, result): without a session an error; "/me" the signed-in user's
	/// id and name; any other path (friends, app requests) an empty "data" list.
	/// </summary>
	public void graphRequest(string path, HTTPVerb http_method, Dictionary<string, object> parameters, Action<string, object> completion_handler)
	{
		string user_id;
		string user_name;
		if (!FacebookAndroid.is_signed_in(out user_id, out user_name))
		{
			PlayerLoop.post(() => completion_handler("Nobody signed in to Facebook", null));
			return;
		}
		Hashtable result = new Hashtable();
		if (path == "/me")
		{
			result["id"] = user_id;
			result["name"] = user_name;
		}
		else
		{
			result["data"] = new ArrayList();
		}
		PlayerLoop.post(() => completion_handler(null, result));
	}
}

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<P31Error> loginFailedEvent;
	public static event Action reauthorizationSucceededEvent;
	public static event Action<P31Error> reauthorizationFailedEvent;
	public static event Action<string> dialogCompletedWithUrlEvent;
	public static event Action<P31Error> dialogFailedEvent;

	internal static void session_opened()
	{
		if (sessionOpenedEvent != null)
		{
			sessionOpenedEvent();
		}
	}

	internal static void login_failed(P31Error error)
	{
		if (loginFailedEvent != null)
		{
			loginFailedEvent(error);
		}
	}

	internal static void reauthorization_succeeded()
	{
		if (reauthorizationSucceededEvent != null)
		{
			reauthorizationSucceededEvent();
		}
	}

	internal static void reauthorization_failed(P31Error error)
	{
		if (reauthorizationFailedEvent != null)
		{
			reauthorizationFailedEvent(error);
		}
	}

	internal static void dialog_completed_with_url(string url)
	{
		if (dialogCompletedWithUrlEvent != null)
		{
			dialogCompletedWithUrlEvent(url);
		}
	}

	internal static void dialog_failed(P31Error error)
	{
		if (dialogFailedEvent != null)
		{
			dialogFailedEvent(error);
		}
	}
}
