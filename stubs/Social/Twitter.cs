// Stand-in for the Prime31 Twitter plugin for Android (not the vendor's plugin): nobody is signed in,
// so the login dialog answers loginFailedEvent; only a test's sign_in_next_login() signs someone in at
// the next login. Status updates of a signed-in user are recorded and logged. Answers arrive next
// frame on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TwitterAndroid
{
	private static string s_next_user = null;
	private static string s_user = null;
	private static List<(string status, byte[] image)> s_posts = new List<(string status, byte[] image)>();

	/// <summary>
	/// Stand-in only: the next showLoginDialog() signs this user in (loginSucceededEvent).
	/// </summary>
	public static void sign_in_next_login(string user)
	{
		s_next_user = user;
	}

	/// <summary>
	/// Stand-in only: every status update posted while signed in, with its image (null when none).
	/// </summary>
	public static IReadOnlyList<(string status, byte[] image)> posts() { return s_posts; }

	public static void init(string consumer_key, string consumer_secret)
	{
	}

	public static bool isLoggedIn() { return s_user != null; }

	public static void showLoginDialog()
	{
		if (s_next_user == null)
		{
			PlayerLoop.post(() => TwitterManager.login_failed("Login failed: nobody signed in to Twitter"));
			return;
		}
		string user = s_next_user;
		s_next_user = null;
		PlayerLoop.post(() =>
		{
			s_user = user;
			TwitterManager.login_succeeded("login successful: " + user);
		});
	}

	public static void logout()
	{
		s_user = null;
	}

	public static void postStatusUpdate(string status)
	{
		postStatusUpdate(status, null);
	}

	/// <summary>
	/// Signed in: recorded and logged (the game listens for no success event). Otherwise requestDidFailEvent.
	/// </summary>
	public static void postStatusUpdate(string status, byte[] image)
	{
		if (s_user == null)
		{
			PlayerLoop.post(() => TwitterManager.request_did_fail("Not logged in to Twitter"));
			return;
		}
		s_posts.Add((status, image));
		Debug.Log("Twitter stand-in: " + s_user + " posted \"" + status + "\"" + (image != null ? " with an image of " + image.Length + " bytes" : ""));
	}
}

public static class TwitterManager
{
	public static event Action<string> loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<string> requestDidFailEvent;

	internal static void login_succeeded(string message)
	{
		if (loginSucceededEvent != null)
		{
			loginSucceededEvent(message);
		}
	}

	internal static void login_failed(string error)
	{
		if (loginFailedEvent != null)
		{
			loginFailedEvent(error);
		}
	}

	internal static void request_did_fail(string error)
	{
		if (requestDidFailEvent != null)
		{
			requestDidFailEvent(error);
		}
	}
}
