/*
 * Wraps a Twitter plugin: Start restores the saved user name from PlayerPrefs, initialises the
 * plugin with the app keys and hooks its login and request-failure callbacks, which store the name
 * and raise static events. Static methods forward login, logout and status posts to the plugin,
 * replacing "<user>" in messages with the stored name.
 */
using UnityEngine;

public class GCTwitter : MonoBehaviour
{
	#region events
	public static event System.Action s_twitter_login_successful = null;
	public static event System.Action<string> s_twitter_login_failed = null;
	#endregion

	/// <summary>
	/// PlayerPrefs key under which the user name from the last successful login is kept.
	/// </summary>
	const string TWITTER_NAME_STRING = "Twit::login";

	private static string s_twitter_user_id = string.Empty;

	public void Start()
	{
		s_twitter_user_id = PlayerPrefs.GetString(TWITTER_NAME_STRING, string.Empty);

		TwitterAndroid.init(AppIDs.TwitterConsumerKey, AppIDs.TwitterConsumerSecret);
		TwitterManager.loginSucceededEvent += login_successful;
		TwitterManager.loginFailedEvent += login_failed;
		TwitterManager.requestDidFailEvent += post_failed;
	}

	/// <summary>
	/// The id is stored whether or not someone is subscribed to the success event. The plugin's
	/// message prefix is removed to leave the user name.
	/// </summary>
	void login_successful(string msg = null)
	{
		s_twitter_user_id = msg.Replace("login successful: ", string.Empty);
		PlayerPrefs.SetString(TWITTER_NAME_STRING, s_twitter_user_id);
		if (s_twitter_login_successful != null)
		{
			s_twitter_login_successful();
		}
		return;
	}

	void login_failed(string msg)
	{
		Debug.Log("Login failed with error: " + msg);
		if (s_twitter_login_failed != null)
		{
			s_twitter_login_failed(msg);
		}
		return;
	}

	void post_failed(string msg)
	{
		Debug.Log("Post failed with error: " + msg);
		return;
	}

	public static bool is_logged_in()
	{
		return TwitterAndroid.isLoggedIn();
	}
	
	public static void login()
	{
		TwitterAndroid.showLoginDialog();
	}		
	
	/// <summary>
	/// Calls the plugin logout only when it reports a logged-in user; the stored name is kept.
	/// </summary>
	public static void logout()
	{
		if (is_logged_in())
		{
			TwitterAndroid.logout();
		}
	}		
	
	/// <summary>
	/// Replaces every "&lt;user&gt;"; before any login the stored name is empty, so the placeholder
	/// is simply removed.
	/// </summary>
	public static void post_to_twitter(string message)
	{
		message = message.Replace("<user>", s_twitter_user_id);
		TwitterAndroid.postStatusUpdate(message);
		return;
	}

	public static void post_to_twitter_with_image(string message, byte[] image)
	{
		message = message.Replace("<user>", s_twitter_user_id);
		TwitterAndroid.postStatusUpdate(message, image);
		return;
	}
}
