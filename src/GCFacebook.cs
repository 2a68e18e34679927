/*
 * Wraps a Facebook plugin for a Unity scene: logs in and out, keeps the current user and a
 * name-sorted friend list in static fields, shows feed and app-request dialogs and queues
 * profile-picture downloads. One scene instance registers in Awake and hooks plugin events in
 * Start. A successful login raises s_login_succeeded_event, whose reload_user_and_friends handler
 * resets the user and friends and, when friend processing is enabled, polls /me until an id
 * arrives before fetching requests, friends and installed flags. Graph results are parsed from
 * nested Hashtable and ArrayList values into FacebookFriend objects, and listeners are told
 * through static Action delegates. Coroutines and the serialized post and invite templates need
 * s_instance, so without it those steps are skipped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GCFacebook : MonoBehaviour
{
	/// <summary>
	/// One person's data. The same type holds the current user, so picture and score lookups treat
	/// the user and friends alike.
	/// </summary>
	public class FacebookFriend
	{
		public string id;
		public string name;
		public Texture2D picture;
		public string score;
		public bool installed;

		/// <summary>
		/// Called by reload_user_and_friends so the current user's id is empty until /me answers
		/// again, which is the condition the reload coroutine polls for.
		/// </summary>
		public void Reset()
		{
			installed = false;
			score = null;
			picture = null;
			id = null;
			name = null;
		}
	}

	[System.Serializable]
	public class FacebookFeedPost
	{
		public string link = string.Empty;
		public string picture = string.Empty;
		public string name = string.Empty;
		public string caption = string.Empty;
		public string description = string.Empty;
	}

	[System.Serializable]
	public class FacebookRequest
	{
		public string title = string.Empty;
		public string message = string.Empty;
		public string to = string.Empty;
		public string data = string.Empty;
	}

	/// <summary>
	/// A queued profile-picture download. www stays null until the picture coroutine starts it, and
	/// attempts_remaining counts down on failed or unfinished checks.
	/// </summary>
	private class PictureLoadRequest
	{
		public string id;
		public WWW www;
		public int attempts_remaining;
	}

	#region constants
	public const string REQUEST_TYPE_INVITE = "INVITE";
	/// <summary>
	/// Recipients per app-request dialog; send_request splits longer recipient lists into batches
	/// of this size.
	/// </summary>
	const int MAX_USERS_PER_REQUEST = 50;
	/// <summary>
	/// Slots per pass of the picture coroutine, shared by downloads still running and downloads
	/// newly started.
	/// </summary>
	const int MAX_ACTIVE_FACEBOOK_REQUESTS = 10;
	/// <summary>
	/// A queued picture is dropped once it has used up this many failed or unfinished checks.
	/// </summary>
	const int NUM_PICTURE_RELOAD_ATTEMPTS = 5;
	/// <summary>
	/// Dialog result treated as a cancel on iOS and iPad by is_dialog_response_equal_to_cancel_url.
	/// </summary>
	const string IOS_CANCEL_DIALOG_RESPONSE = "fbconnect://success";
	/// <summary>
	/// Seconds waited before each /me request in the reload loop.
	/// </summary>
	const float LOAD_USER_AND_FRIENDS_WAIT_TIME = 2.0f;
	/// <summary>
	/// PlayerPrefs key set to 1 by login and 0 by logout, read back in init into
	/// s_attempted_logged_in.
	/// </summary>
	const string LOGGED_IN_SAVE_STRING = "GCFace::logged_in";
	#endregion
	#region events
	/// <summary>
	/// Raised by call_login_succeeded_events on session open, on resume with a valid session, and
	/// from init when the plugin already has a valid session.
	/// </summary>
	public static event System.Action s_login_succeeded_event;
	/// <summary>
	/// Raised by logout only on Android, iOS and iPad; init subscribes clear_friends to it.
	/// </summary>
	static System.Action s_logged_out_event;
	#endregion
	#region serialized properties
	/// <summary>
	/// Inspector-set templates, read through s_instance by post_share, send_invite_to_users and
	/// post_leaderboard_brag.
	/// </summary>
	[SerializeField]
	private FacebookFeedPost m_share_post;
	[SerializeField]
	private FacebookRequest m_invite_request;
	[SerializeField]
	private FacebookFeedPost m_leaderboard_brag_post;
	#endregion
	#region private static properties
	/// <summary>
	/// Never reassigned here; its fields are reset and refilled, so a reference returned by
	/// get_current_user_facebook_friend_object keeps seeing updates.
	/// </summary>
	static FacebookFriend s_current_user = new FacebookFriend();
	/// <summary>
	/// Returned directly by get_friend_list, so callers hold the live list and see later additions,
	/// clears and re-sorts.
	/// </summary>
	static List<FacebookFriend> s_friends = new List<FacebookFriend>();
	static readonly object s_friends_lock = new object();

	static System.Action s_friends_updated;
	static System.Action s_current_user_updated;

	/// <summary>
	/// Guards s_pictures_to_load in load_user_picture and in the picture coroutine.
	/// </summary>
	static readonly object s_picture_lock = new object();
	static System.Action<string> s_picture_loaded_events;
	static List<PictureLoadRequest> s_pictures_to_load = new List<PictureLoadRequest>();
	/// <summary>
	/// Set while the picture coroutine runs, so load_user_picture starts a new one only when none
	/// is running.
	/// </summary>
	static bool s_picture_load_coroutine_running = false;

	/// <summary>
	/// Permissions requested together by reauthorize_with_publish_permissions as soon as any one of
	/// them is missing.
	/// </summary>
	static string[] s_publish_permissions = { "publish_actions" };
	/// <summary>
	/// Later batches of an over-long app request, each sent after the previous dialog completes
	/// without a cancel.
	/// </summary>
	static Queue<FacebookRequest> s_pending_requests = new Queue<FacebookRequest>();
	#endregion


	#region private static methods

	/// <summary>
	/// Set by the first Awake; later instances only log an error and never become s_instance.
	/// </summary>
	static GCFacebook s_instance = null;
	/// <summary>
	/// Set when a reauthorization starts and cleared by either reauthorization event, so repeated
	/// calls do not open a second one.
	/// </summary>
	static bool s_reauthorization_pending = false;
	/// <summary>
	/// Off by default; reload_user_and_friends loads nothing until a caller passes true to
	/// set_process_friends.
	/// </summary>
	static bool s_process_friends = false;
	/// <summary>
	/// is_session_valid needs this as well as a valid plugin session, so after logout the session
	/// counts as invalid.
	/// </summary>
	static bool s_attempted_logged_in = false;

	void Awake()
	{
		// Only the first instance subscribes to resume events, so on_application_resume runs once
		// per resume.
		if (s_instance == null)
		{
			s_instance = this;
			SessionManager.OnApplicationResumeEvent += on_application_resume;
		}
		else
		{
			Debug.LogError("more than one GCFacebook in scene", this);
		}	
	}

	void Start()
	{
		init();
	}

	public static FacebookFriend get_current_user_facebook_friend_object()
	{
		return s_current_user;
	}
	#endregion


	#region public static methods

	/// <summary>
	/// Called from Start. Handlers are added with +=, so each further call attaches them again. The
	/// login-succeeded handlers are attached before the plugin is initialised and checked, so an
	/// already-valid session triggers the reload at once.
	/// </summary>
	public static void init()
	{
		s_request_received_event += process_invite_request;
		FacebookManager.sessionOpenedEvent += call_login_succeeded_events;
		FacebookManager.loginFailedEvent += login_failed_event;	
		FacebookManager.reauthorizationSucceededEvent += reauthorization_succeeded_event;
		FacebookManager.reauthorizationFailedEvent += reauthorization_failed_event;
		s_login_succeeded_event += reload_user_and_friends;
		s_logged_out_event += clear_friends;
		FacebookAndroid.init(false);
		if(FacebookAndroid.isSessionValid())
		{
			call_login_succeeded_events();
		}
		s_attempted_logged_in = (PlayerPrefs.GetInt(LOGGED_IN_SAVE_STRING) != 0);
	}

	/// <summary>
	/// Records the attempt persistently before showing the plugin login; success returns through
	/// sessionOpenedEvent.
	/// </summary>
	public static void login()
	{
		s_attempted_logged_in = true;
		PlayerPrefs.SetInt(LOGGED_IN_SAVE_STRING, 1);
		FacebookAndroid.login();
	}

	public static void logout()
	{
		s_attempted_logged_in = false;
		PlayerPrefs.SetInt(LOGGED_IN_SAVE_STRING, 0);
		FacebookAndroid.logout();
		if( (Platforms.platform == Platform.android) ||  (Platforms.platform == Platform.ios) || (Platforms.platform == Platform.ipad) )
		{
			if(s_logged_out_event != null)
			{
				s_logged_out_event();
			}
		}
	}

	public static bool is_session_valid()
	{
		return (s_attempted_logged_in && FacebookAndroid.isSessionValid());
	}

	/// <summary>
	/// Returns true when a reauthorization is pending or has just been started, false when every
	/// publish permission is already granted. The loop stops at the first missing permission and
	/// requests the whole set.
	/// </summary>
	public static bool reauthorize_with_publish_permissions()
	{
		if (s_reauthorization_pending)
			return true;

		List<object> permissions = new List<object>();
		permissions = FacebookAndroid.getSessionPermissions();

		for (int i = 0; i < s_publish_permissions.Length; ++i)
		{
			if (!permissions.Contains(s_publish_permissions[i]))
			{
				s_reauthorization_pending = true;
				FacebookAndroid.reauthorizeWithPublishPermissions(s_publish_permissions, FacebookSessionDefaultAudience.Friends);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// With a valid session, raises the login handlers, which include reload_user_and_friends from
	/// init, and then reloads user and friends directly.
	/// </summary>
	public void on_application_resume(bool new_session)
	{
		if (FacebookAndroid.isSessionValid())
		{
			call_login_succeeded_events();
			reload_user_and_friends();
		}
	}

	/// <summary>
	/// Checks the current user first, so the user's own id yields s_current_user even when a friend
	/// entry has the same id. Returns null for null, empty or unknown ids; the search is linear.
	/// </summary>
	public static FacebookFriend get_friend_from_list(string user_id)
	{
		if (string.IsNullOrEmpty(user_id))
			return null;

		if (user_id == s_current_user.id)
		{
			return s_current_user;
		}

		for (int n = 0; n < s_friends.Count; ++n)
		{
			if (s_friends[n].id == user_id)
			{
				return s_friends[n];
			}
		}

		return null;
	}

	public static List<FacebookFriend> get_friend_list()
	{
		return s_friends;
	}

	static void clear_friends()
	{
		lock (s_friends_lock)
		{
			s_friends.Clear();
		}
	}

	public static string get_current_user_id()
	{
		if (s_current_user != null)
			return s_current_user.id;
		
		return string.Empty;
	}


	/// <summary>
	/// Does nothing without a valid session. The two listeners serve one dialog and are detached by
	/// whichever of completion or failure fires first.
	/// </summary>
	public static void post_to_feed(FacebookFeedPost feed_post)
	{
		if (feed_post == null)
		{
			if (Debug.isDebugBuild)
				Debug.Log("feed_post is null");
			return;
		}

		if (!FacebookAndroid.isSessionValid())
			return;

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("link", feed_post.link);
		parameters.Add("picture", feed_post.picture);
		parameters.Add("name", feed_post.name);
		parameters.Add("caption", feed_post.caption);
		parameters.Add("description", feed_post.description);
		FacebookManager.dialogFailedEvent += post_to_feed_failed;
		FacebookManager.dialogCompletedWithUrlEvent += post_to_feed_remove_listeners;
		FacebookAndroid.showDialog("feed", parameters);
	}

	/// <summary>
	/// The optional parameter lets this serve as the completion handler and also be called with no
	/// argument from post_to_feed_failed.
	/// </summary>
	static void post_to_feed_remove_listeners(string str = null)
	{
		FacebookManager.dialogFailedEvent -= post_to_feed_failed;
		FacebookManager.dialogCompletedWithUrlEvent -= post_to_feed_remove_listeners;
	}

	static void post_to_feed_failed(Prime31.P31Error error)
	{
		Debug.Log("GCFacebook::post_to_feed_failed - " + error.message);
		post_to_feed_remove_listeners();
	}

	public static void post_leaderboard_brag()
	{
		if (s_instance != null)
			post_to_feed(s_instance.m_leaderboard_brag_post);
	}

	public static void post_share()
	{
		if (s_instance != null)
			post_to_feed(s_instance.m_share_post);
	}


	/// <summary>
	/// Checks run in order and the first failure logs and returns without showing a dialog.
	/// Recipient lists above MAX_USERS_PER_REQUEST are split, and the caller's request object has
	/// its to field overwritten with the first batch.
	/// </summary>
	public static void send_request(FacebookRequest request)
	{
		if (request == null)
		{
			if (Debug.isDebugBuild)
				Debug.Log("request is null");
			return;
		}
		
		if (!FacebookAndroid.isSessionValid())
			return;

		if (request.title.Length > MAX_USERS_PER_REQUEST)
		{
			Debug.LogWarning("request title is longer than max of 50 characters");
			return;
		}

		if (request.message.Length > 60)
		{
			Debug.LogWarning("request messsage is longer than max of 60 characters");
			return;
		}

		if (request.data.Length > 255)
		{
			Debug.LogWarning("request data is longer than max of 255 characters");
			return;
		}

		// An empty to string splits into one empty entry, so it is shown as a single dialog.
		string[] users_to_invite = request.to.Split(',');
		if (users_to_invite.Length > MAX_USERS_PER_REQUEST)
		{
			// For 120 ids: CeilToInt(120 / 50) = 3 batches of 50, 50 and 20.
			int num_times_to_send_request = Mathf.CeilToInt((float)users_to_invite.Length / MAX_USERS_PER_REQUEST);
			for (int n = 0; n < num_times_to_send_request; ++n)
			{
                var queuedRequest = new FacebookRequest();
                queuedRequest.title = request.title;
                queuedRequest.message = request.message;
                // Batch n starts at 50 × n; for n = 2 of 120 ids it starts at 100 and takes
                // Min(120 − 100, 50) = 20 ids.
                queuedRequest.to = string.Join(",", users_to_invite, (MAX_USERS_PER_REQUEST * n), Mathf.Min(users_to_invite.Length - (MAX_USERS_PER_REQUEST * n), MAX_USERS_PER_REQUEST));
                queuedRequest.data = request.data;
                s_pending_requests.Enqueue(queuedRequest);
			}
            // These listeners stay attached across all batches and are removed when the queue
            // empties, a dialog is cancelled or a dialog fails.
            FacebookManager.dialogFailedEvent += clear_pending_requests;
            FacebookManager.dialogCompletedWithUrlEvent += check_pending_requests;
            request.to = s_pending_requests.Dequeue().to;
		}

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("title", request.title);
		parameters.Add("message", request.message);
		parameters.Add("to", request.to);
		parameters.Add("data", request.data);
		FacebookAndroid.showDialog("apprequests", parameters);
	}

    /// <summary>
    /// Each dequeued batch has at most MAX_USERS_PER_REQUEST recipients, so send_request shows it
    /// without re-splitting.
    /// </summary>
    static void send_pending_requests()
	{
		if (s_pending_requests.Count > 0 && s_pending_requests.Peek() != null)
		{
            send_request(s_pending_requests.Dequeue());
		}
		else
		{
            FacebookManager.dialogFailedEvent -= clear_pending_requests;
            FacebookManager.dialogCompletedWithUrlEvent -= check_pending_requests;
		}
	}

    /// <summary>
    /// Called with the result URL of each completed dialog; a cancel drops all remaining batches.
    /// </summary>
    static void check_pending_requests(string result)
	{
		UnityHelper.debug_output_function_info_only_debug(result);
		if (is_dialog_response_equal_to_cancel_url(result))
		{
            clear_pending_requests();
		}
		else
		{
            send_pending_requests();
		}
	}

	static void clear_pending_requests(Prime31.P31Error error)
	{
		UnityHelper.debug_output_function_info_only_debug(error.message);
        clear_pending_requests();
	}

	/// <summary>
	/// Used for both cancel and failure, so no further batch is sent after either.
	/// </summary>
	static void clear_pending_requests()
	{
        s_pending_requests.Clear();
        FacebookManager.dialogFailedEvent -= clear_pending_requests;
        FacebookManager.dialogCompletedWithUrlEvent -= check_pending_requests;
	}


	/// <summary>
	/// Builds the invite from the inspector template with recipients joined by commas; an empty
	/// list gives an empty to field. Longer lists are batched by send_request.
	/// </summary>
	public static void send_invite_to_users(List<string> users)
	{
		if (users == null)
		{
			if (Debug.isDebugBuild)
				Debug.Log("users is null");
			return;
		}

		if (s_instance != null)
		{
			var invite = new FacebookRequest();
			invite.title = s_instance.m_invite_request.title;
			invite.message = s_instance.m_invite_request.message;
			invite.to = string.Join(",", users.ToArray());

			//Send data as { "rt": "INVITE" } to let the recipient know this was an invite.
			var data = new Hashtable();
			data["rt"] = REQUEST_TYPE_INVITE;
			invite.data = MiniJsonExtensions.to_json(data);
			send_request(invite);
		}
	}

	/// <summary>
	/// Asks for publish permissions without waiting for the answer, then starts the post.
	/// </summary>
	public static void post_achievement(string url)
	{
		if (!FacebookAndroid.isSessionValid())
			return;
		
		reauthorize_with_publish_permissions();

		if (s_instance != null)
			s_instance.StartCoroutine(post_achievement_coroutine(url));
	}

	/// <summary>
	/// Sends the app id, user id, url and a key computed by RenleRia.Crypto.gc_hash_crypt from
	/// them, polling once per frame until the request finishes; an error is only logged.
	/// </summary>
	static IEnumerator post_achievement_coroutine(string url)
	{
		var achievement_form = new WWWForm();
		achievement_form.AddField("key", RenleRia.Crypto.gc_hash_crypt("F1", AppIDs.FacebookID, s_current_user.id, url));
		achievement_form.AddField("app", AppIDs.FacebookID);
		achievement_form.AddField("user", s_current_user.id);
		achievement_form.AddField("url", url);
		var www_score = new WWW("http://social.example/achievements", achievement_form);
		while (!www_score.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		if (!string.IsNullOrEmpty(www_score.error))
			Debug.Log(www_score.error);
	}

	/// <summary>
	/// The result arrives asynchronously in process_user, which fills s_current_user.
	/// </summary>
	static void load_current_user()
	{
		Facebook.instance.graphRequest("/me", Prime31.HTTPVerb.GET, process_user);
	}

	static void load_requests()
	{
		Facebook.instance.graphRequest("/me/apprequests", Prime31.HTTPVerb.GET, process_requests);
	}

	/// <summary>
	/// Sends a DELETE graph request with no parameters and no callback; process_requests calls it
	/// after listeners have seen the request.
	/// </summary>
	static void delete_request(string request_id)
	{
		var parameters = new Dictionary<string, string>();
		FacebookAndroid.graphRequest(request_id, "DELETE", parameters);
	}

	static void load_friends()
	{
		Facebook.instance.graphRequest("/me/friends", Prime31.HTTPVerb.GET, process_friends);
	}

	/// <summary>
	/// fields=installed makes each entry carry an installed flag beside its id for
	/// process_installed_friends.
	/// </summary>
	static void load_installed_friends()
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("fields", "installed");
		Facebook.instance.graphRequest("/me/friends", Prime31.HTTPVerb.GET, parameters, process_installed_friends);
	}

	/// <summary>
	/// Queues only friends with no picture yet.
	/// </summary>
	public static void load_user_pictures()
	{
		for (int n = 0; n < s_friends.Count; ++n)
		{
			if (s_friends[n].picture == null)
				load_user_picture(s_friends[n].id);
		}
	}

	/// <summary>
	/// Ids unknown to get_friend_from_list are ignored. A friend who already has a picture gets the
	/// loaded event at once, while the current user is always queued again. An id already in the
	/// queue is not added twice.
	/// </summary>
	public static void load_user_picture(string user_id)
	{
		if (string.IsNullOrEmpty(user_id))
			return;

		var user = get_friend_from_list(user_id);
		if (user == null)
			return;

		if ((user_id != get_current_user_id()) && (user.picture != null))
		{
			if (s_picture_loaded_events != null)
				s_picture_loaded_events(user_id);
            return;
        }

		lock(s_picture_lock)
		{
			foreach (var p in s_pictures_to_load)
			{
				if (p.id == user_id)
					return;
			}

			var request = new PictureLoadRequest();
			request.id = user_id;
			request.attempts_remaining = NUM_PICTURE_RELOAD_ATTEMPTS;
			s_pictures_to_load.Add(request);
		}

		if (!s_picture_load_coroutine_running && s_instance != null)
			s_instance.StartCoroutine(load_queued_picture_coroutine());
	}

	/// <summary>
	/// Each pass first checks every queued entry, one per frame: a finished download becomes the
	/// friend's texture and raises the loaded event; an error texture ends its attempts; a network
	/// error or unfinished download costs an attempt. A second loop then starts downloads for
	/// entries without one until the slots run out, and the pass repeats after 0.1 s until the
	/// queue is empty.
	/// </summary>
	static IEnumerator load_queued_picture_coroutine()
	{
		s_picture_load_coroutine_running = true;
		lock (s_picture_lock)
		{
			while (s_pictures_to_load.Count > 0)
			{
				int remaining_requests = MAX_ACTIVE_FACEBOOK_REQUESTS;
				int num_pictures = s_pictures_to_load.Count;

				int n = 0;
				while (n < num_pictures)
				{
					yield return new WaitForEndOfFrame();

					if (s_pictures_to_load[n].www != null)
					{
						if (s_pictures_to_load[n].www.isDone)
						{
							if (string.IsNullOrEmpty(s_pictures_to_load[n].www.error))
							{
								var picture = new Texture2D(MAX_USERS_PER_REQUEST, MAX_USERS_PER_REQUEST, TextureFormat.RGB24, false);
								if (picture != null)
								{
									s_pictures_to_load[n].www.LoadImageIntoTexture(picture);
									// An image that decodes to the error texture is discarded and
									// its attempts set to zero, so it is removed just below.
									if (UnityHelper.is_error_texture(picture))
									{
										Destroy(picture);
										s_pictures_to_load[n].attempts_remaining = 0;
									}
									else
									{
										var friend = get_friend_from_list(s_pictures_to_load[n].id);
										if (friend != null)
										{
											friend.picture = picture;
											if (s_picture_loaded_events != null)
												s_picture_loaded_events(s_pictures_to_load[n].id);
										}

										s_pictures_to_load.RemoveAt(n);
										--num_pictures;
										// RemoveAt shifts the next entry into index n, so n is not
										// advanced.
										continue;
									}
								}
								else
								{
									s_pictures_to_load[n].attempts_remaining--;
								}
							}
							else
							{
								s_pictures_to_load[n].attempts_remaining--;
							}
						}
						else
						{
							// A running download takes a slot and an attempt; for example, with 3
							// of 10 downloads still running, 7 slots remain for new ones.
							--remaining_requests;
							s_pictures_to_load[n].attempts_remaining--;
						}

						if (s_pictures_to_load[n].attempts_remaining <= 0)
						{
							s_pictures_to_load.RemoveAt(n);
							--num_pictures;
							continue;
						}
					}
					++n;
				}
				n = 0;
				while (n < num_pictures)
				{
					if (remaining_requests <= 0)
					{
						break;
					}

					if (s_pictures_to_load[n].www == null)
					{
						// Requests the square profile picture for the entry's id.
						s_pictures_to_load[n].www = new WWW("http://graph.facebook.com/" + s_pictures_to_load[n].id + "/picture?type=square");
						--remaining_requests;
					}
					++n;
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
		s_picture_load_coroutine_running = false;
	}

	#endregion


	#region event helper methods

	/// <summary>
	/// Logs the error, then ends the plugin session.
	/// </summary>
	static void login_failed_event(Prime31.P31Error error)
	{
		UnityHelper.debug_output_function_info_only_debug(error.message);
		FacebookAndroid.logout();
	}

	static void call_login_succeeded_events()
	{
		if (s_login_succeeded_event != null)
			s_login_succeeded_event();
	}
	#endregion

	#region loading
	public static void set_process_friends(bool process_friends)
	{
		s_process_friends = process_friends;
	}

	/// <summary>
	/// Clears synchronously even when no load is started, so without set_process_friends(true) the
	/// user and friends stay empty after login.
	/// </summary>
	public static void reload_user_and_friends()
	{
		s_current_user.Reset();
		s_friends.Clear();
		if (s_instance != null && s_process_friends)
			s_instance.StartCoroutine(s_instance.reload_user_and_friends_coroutine());
	}

	/// <summary>
	/// Each pass waits 2 s, requests /me and then checks the id; because process_user fills it
	/// asynchronously, a reply ends the loop only at a later check, and every pass sends a new /me.
	/// The three final requests are independent and may complete in any order, so each process_*
	/// method creates friends it does not find.
	/// </summary>
	public IEnumerator reload_user_and_friends_coroutine()
	{
		do
		{
			yield return new WaitForSeconds(LOAD_USER_AND_FRIENDS_WAIT_TIME);
			load_current_user();
		}
		while (string.IsNullOrEmpty(get_current_user_id()));

		load_requests();
		load_friends();
		load_installed_friends();
	}

	static void reauthorization_succeeded_event()
	{
		s_reauthorization_pending = false;
	}

	static void reauthorization_failed_event(Prime31.P31Error error)
	{
		s_reauthorization_pending = false;
	}
	#endregion

	#region add/remove events

	public static void add_login_succeeded_event(System.Action login_event)
	{
		s_login_succeeded_event += login_event;
	}

	public static void remove_login_succeeded_event(System.Action login_event)
	{
		s_login_succeeded_event -= login_event;
	}

	/// <summary>
	/// Attaches straight to the plugin's event, so the handler receives the plugin's error object.
	/// </summary>
	public static void add_login_failed_event(System.Action<Prime31.P31Error> login_event)
	{
		FacebookManager.loginFailedEvent += login_event;
	}

	public static void add_logout_event(System.Action logout_event)
	{
		s_logged_out_event += logout_event;
	}

	public static void remove_logout_event(System.Action logout_event)
	{
		s_logged_out_event -= logout_event;
	}

	public static void add_current_user_updated_event(System.Action updated_event)
	{
		s_current_user_updated += updated_event;
	}

	public static void remove_current_user_updated_event(System.Action updated_event)
	{
		s_current_user_updated -= updated_event;
	}

	public static void add_friends_updated_event(System.Action updated_event)
	{
		s_friends_updated += updated_event;
	}

	public static void remove_friends_updated_event(System.Action updated_event)
	{
		s_friends_updated -= updated_event;
	}
	
	public static void add_picture_loaded_event(System.Action<string> loaded_event)
	{
		s_picture_loaded_events += loaded_event;
	}

	public static void remove_picture_loaded_event(System.Action<string> loaded_event)
	{
		s_picture_loaded_events -= loaded_event;
	}
	#endregion


	#region process result methods
	/// <summary>
	/// string.Compare puts a null name before any string, so friends added by
	/// process_installed_friends without a name sort first.
	/// </summary>
	static void sort_friends_by_name()
	{
		lock (s_friends_lock)
		{
			s_friends.Sort((FacebookFriend x, FacebookFriend y) => string.Compare(x.name, y.name));
		}
	}

	/// <summary>
	/// Missing fields become empty strings through get_value_from_hashtable, so a reply without an
	/// id keeps the reload loop polling.
	/// </summary>
	static void process_user(string error, object result)
	{
		if (!string.IsNullOrEmpty(error))
		{
			Debug.LogError(error);
		}
		else
		{
			string user_id = get_value_from_hashtable("id", (Hashtable)result);
			string user_name = get_value_from_hashtable("name", (Hashtable)result);

			s_current_user.id = user_id;
			s_current_user.name = user_name;
			s_current_user.installed = true;
			s_current_user.picture = null;

			FacebookFriend current_user_facebook_friend = get_friend_from_list(s_current_user.id);
			if (current_user_facebook_friend != null)
			{
				s_current_user.score = current_user_facebook_friend.score;
				s_friends.Remove(current_user_facebook_friend);
			}
		
			if (s_current_user_updated != null)
				s_current_user_updated();
		}
	}

	/// <summary>
	/// Merges by id, so a friend created by process_installed_friends keeps its installed flag and
	/// gains a name. Since get_friend_from_list returns s_current_user for its own id, an entry
	/// with that id updates the user's name instead of adding a friend.
	/// </summary>
	static void process_friends(string error, object result)
	{
		if (!string.IsNullOrEmpty(error))
		{
			Debug.LogError(error);
		}
		else
		{
			List<ArrayList> data = get_array_lists_from_hashtable("data", (Hashtable)result);
			for (int n = 0; n < data.Count; ++n)
			{
				for (int m = 0; m < data[n].Count; ++m)
				{
					string id = get_value_from_hashtable("id", (Hashtable)data[n][m]);
					string name = get_value_from_hashtable("name", (Hashtable)data[n][m]);

					lock(s_friends_lock)
					{
						var friend = get_friend_from_list(id);
						if (friend == null)
						{
							friend = new FacebookFriend();
							friend.id = id;
							s_friends.Add(friend);
						}
						friend.name = name;
					}
				}
			}
			sort_friends_by_name();
			if (s_friends_updated != null)
				s_friends_updated();
		}
	}

	/// <summary>
	/// bool.TryParse accepts true or false in any letter case; an entry whose value does not parse,
	/// including a missing field, is skipped. The list is not re-sorted here.
	/// </summary>
	static void process_installed_friends(string error, object result)
	{
		if (!string.IsNullOrEmpty(error))
		{
			Debug.LogError(error);
		}
		else
		{
			List<ArrayList> data = get_array_lists_from_hashtable("data", (Hashtable)result);
			for (int n = 0; n < data.Count; ++n)
			{
				for (int m = 0; m < data[n].Count; ++m)
				{
					string id = get_value_from_hashtable("id", (Hashtable)data[n][m]);
					string value = get_value_from_hashtable("installed", (Hashtable)data[n][m]);

					bool installed;
					if (bool.TryParse(value, out installed))
					{
						lock(s_friends_lock)
						{
							var friend = get_friend_from_list(id);
							if (friend == null)
							{
								friend = new FacebookFriend();
								friend.id = id;
								s_friends.Add(friend);
							}
							friend.installed = installed;
						}
					}
				}
			}
			if (s_friends_updated != null)
				s_friends_updated();
		}
	}

	/// <summary>
	/// Each received request goes to s_request_received_event and is then deleted if it has an id;
	/// the finished event is raised afterwards, even after an error.
	/// </summary>
	static void process_requests(string error, object result)
	{
		if (!string.IsNullOrEmpty(error))
		{
			Debug.LogError(error);
		}
		else
		{
			List<ArrayList> data = get_array_lists_from_hashtable("data", (Hashtable)result);
			for (int n = 0; n < data.Count; ++n)
			{
				for (int m = 0; m < data[n].Count; ++m)
				{
					var request = new FacebookReceivedRequest((Hashtable)data[n][m]);
					s_request_received_event(request);

					if (!string.IsNullOrEmpty(request.request_id))
						delete_request(request.request_id);
				}
			}
		}
		s_finished_processing_requests_event();
	}

	/// <summary>
	/// Public delegate fields rather than events, so outside code may assign or invoke them; init
	/// adds process_invite_request.
	/// </summary>
	public static System.Action<FacebookReceivedRequest> s_request_received_event;
	public static System.Action s_finished_processing_requests_event;

	static void process_invite_request(FacebookReceivedRequest request)
	{
	}

	static void process_scores(string error, object result)
	{
		if (!string.IsNullOrEmpty(error))
		{
			Debug.LogError(error);
		}
		else
		{
			List<ArrayList> data = get_array_lists_from_hashtable("data", (Hashtable)result);
			for (int n = 0; n < data.Count; ++n)
			{
				for (int m = 0; m < data[n].Count; ++m)
				{
					string score = get_value_from_hashtable("score", (Hashtable)data[n][m]);

					List<Hashtable> user = get_hashtables_from_hashtable("user", (Hashtable)data[n][m]);
					for (int k = 0; k < user.Count; ++k)
					{
						string id = get_value_from_hashtable("id", user[k]);
						string name = get_value_from_hashtable("name", user[k]);

						if (id == s_current_user.id)
						{
							s_current_user.score = score;
						}
						else
						{
							lock(s_friends_lock)
							{
								var friend = get_friend_from_list(id);
								if (friend == null)
								{
									friend = new FacebookFriend();
									friend.id = id;
									s_friends.Add(friend);
								}
								friend.name = name;
								friend.score = score;
							}
						}
					}
				}
			}

			if (s_friends_updated != null)
				s_friends_updated();
		}
	}


	/// <summary>
	/// Returns the ToString of the first non-nested value under key, or empty when the key is
	/// absent or holds a Hashtable or ArrayList; for {"data": [...]}, key "data" gives empty.
	/// </summary>
	static string get_value_from_hashtable(string key, Hashtable item)
	{
		foreach (DictionaryEntry entry in item)
		{
			if ((!(entry.Value is Hashtable)) && (!(entry.Value is ArrayList)))
			{
				if (entry.Key.ToString().Equals(key))
				{
					return entry.Value.ToString();
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Collects values under key only when they are Hashtables; an absent key or another type gives
	/// an empty list, so callers' loops do nothing.
	/// </summary>
	static List<Hashtable> get_hashtables_from_hashtable(string key, Hashtable item)
	{
		List<Hashtable> hashtables = new List<Hashtable>();

		foreach (DictionaryEntry entry in item)
		{
			if (entry.Value is Hashtable)
			{
				if (entry.Key.ToString().Equals(key))
					hashtables.Add((Hashtable)entry.Value);
			}
		}
		return hashtables;
	}


	/// <summary>
	/// Same as get_hashtables_from_hashtable but for ArrayList values, as used for the graph "data"
	/// arrays.
	/// </summary>
	static List<ArrayList> get_array_lists_from_hashtable(string key, Hashtable item)
	{
		List<ArrayList> arrayLists = new List<ArrayList>();
		
		foreach (DictionaryEntry entry in item)
		{
			if (entry.Value is ArrayList)
			{
				if (entry.Key.ToString().Equals(key))
					arrayLists.Add((ArrayList)entry.Value);
			}
		}
		return arrayLists;
	}

	/// <summary>
	/// On Android a null or empty result counts as a cancel; on iOS and iPad only an exact match
	/// with IOS_CANCEL_DIALOG_RESPONSE does. Every other case returns false.
	/// </summary>
	public static bool is_dialog_response_equal_to_cancel_url(string url)
	{
		if ((Platforms.platform == Platform.android) && string.IsNullOrEmpty(url))
			return true;

		if ((Platforms.platform == Platform.ios) || (Platforms.platform == Platform.ipad))
		{
			if (url.Equals(IOS_CANCEL_DIALOG_RESPONSE))
				return true;
		}

		return false;
	}

	#endregion
}
