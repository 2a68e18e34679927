using System;
using System.Collections.Generic;
using System.IO;
using RenleRia.ApiActions.Internal;
using RenleRia.Net;
using UnityEngine;

namespace RenleRia
{
	/// <summary>
	/// The library's runtime. RenleRiaManagerComponent attaches it to a game object and runs it every
	/// frame: callbacks queued by the actions run on the main thread, finished native HTTP calls are
	/// completed, waiting actions are retried, and the leaderboards are updated and saved.
	/// </summary>
	public class Manager
	{
		/// <summary>
		/// The API server. Its ".example" host is served by this machine's server stand-in.
		/// </summary>
		private const string SERVER_BASE_URL = "http://api.example";

		/// <summary>
		/// The key of the library's encrypted files and of the receipt check code.
		/// </summary>
		private const string ENCRYPTION_KEY = "YOUR_RENLERIA_ENCRYPTION_KEY";

		private static Manager s_instance;
		private static int s_app_id;

		private readonly ServerSettings m_server_settings = new ServerSettings();
		private readonly List<Action> m_callbacks = new List<Action>();
		private readonly Dictionary<int, GCHttpCall> m_http_calls = new Dictionary<int, GCHttpCall>();
		private readonly List<GCBaseAction> m_running_requests = new List<GCBaseAction>();
		private readonly List<GCBaseAction> m_waiting_requests = new List<GCBaseAction>();
		private int m_next_call_id = 1;
		private GameObject m_attached_game_object;

		public static Manager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new Manager();
				}
				return s_instance;
			}
		}

		public static int AppId
		{
			get { return s_app_id; }
			set { s_app_id = value; }
		}

		public static string ServerBaseUrl
		{
			get { return SERVER_BASE_URL; }
		}

		public static string system_dir_seperator()
		{
			return Path.DirectorySeparatorChar.ToString();
		}

		public string DeviceId
		{
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public string EKey
		{
			get { return ENCRYPTION_KEY; }
		}

		/// <summary>
		/// The object the native plugin sends its messages to; also the KVO key of the speed test.
		/// </summary>
		public GameObject AttachedGameObject
		{
			get { return m_attached_game_object; }
		}

		public ServerSettings ServerSettings
		{
			get { return m_server_settings; }
		}

		/// <summary>
		/// Starts the runtime on this object: the plugin is told where to send its messages, the saved
		/// leaderboards are loaded and the server settings are fetched.
		/// </summary>
		internal void attach(GameObject game_object)
		{
			m_attached_game_object = game_object;
			AndroidJavaClass plugin = RenleRiaBindings.JavaObject;
			if (plugin != null)
			{
				plugin.CallStatic("renleria_init", game_object.name);
			}
			Leaderboards.Leaderboards.Instance.load_leaderboards();
			Leaderboards.Leaderboards.Instance.load_server_settings();
			m_server_settings.fetch();
		}

		/// <summary>
		/// Runs the callback on the main thread in the next update; any thread may add one.
		/// </summary>
		public void add_callback(Action callback)
		{
			lock (m_callbacks)
			{
				m_callbacks.Add(callback);
			}
		}

		/// <summary>
		/// Gives the call its id, by which the plugin reports it finished.
		/// </summary>
		public void enqueue_http_call(GCHttpCall call)
		{
			lock (m_http_calls)
			{
				call.CallId = m_next_call_id++;
				m_http_calls[call.CallId] = call;
			}
		}

		/// <summary>
		/// The plugin finished call call_id: with an answer, or with an error.
		/// </summary>
		internal void http_call_finished(int call_id, bool answered)
		{
			GCHttpCall call;
			lock (m_http_calls)
			{
				if (!m_http_calls.TryGetValue(call_id, out call))
				{
					return;
				}
				m_http_calls.Remove(call_id);
			}
			if (answered)
			{
				call.complete();
			}
			else
			{
				call.complete_with_error();
			}
		}

		/// <summary>
		/// The action waits to be run again (the server did not respond).
		/// </summary>
		public void add_request_to_waiting(GCBaseAction action)
		{
			m_waiting_requests.Add(action);
		}

		public void remove_request_from_running(GCBaseAction action)
		{
			m_running_requests.Remove(action);
		}

		internal void update()
		{
			Action[] callbacks;
			lock (m_callbacks)
			{
				callbacks = m_callbacks.ToArray();
				m_callbacks.Clear();
			}
			foreach (Action callback in callbacks)
			{
				callback();
			}

			foreach (GCBaseAction action in m_waiting_requests.ToArray())
			{
				short result = action.rerun_action();
				if (result != GCBaseAction.NO_ACTION)
				{
					m_waiting_requests.Remove(action);
				}
				if (result == GCBaseAction.RUN_ACTION)
				{
					m_running_requests.Add(action);
				}
			}

			Leaderboards.Leaderboards.Instance.run_update();
			Leaderboards.Leaderboards.Instance.save_leaderboards();
		}
	}
}
