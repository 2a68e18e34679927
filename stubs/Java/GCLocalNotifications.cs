// Stand-in for the maker's Java local-notification plugin com.dalratec.GCLocalNotifications (not the
// plugin, not the device's notifications): scheduled notifications are kept, so a run can list them,
// in Notifications.json in persistentDataPath, a JSON array of {"name", "fire_time" (Unix seconds),
// "title", "body", "ticker", "custom_data" (the custom data JSON as text)}; nothing is ever shown.
// The game is launched from a notification only by a test's launch_from or, for a child-process run,
// the setting GAME_LAUNCH_NOTIFICATION (custom data JSON), read at the first call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCLocalNotifications")]
	public static class GCLocalNotifications
	{
		private const string JAVA_CLASS = "com.dalratec.GCLocalNotifications";

		private class Scheduled
		{
			public string name { get; set; }
			public long fire_time { get; set; }
			public string title { get; set; }
			public string body { get; set; }
			public string ticker { get; set; }
			public string custom_data { get; set; }
		}

		private static bool s_environment_read;
		private static string s_launch_notification;

		/// <summary>
		/// Stand-in only: the next get_launch_notification answers this custom data JSON, as if the
		/// game had been started from that notification.
		/// </summary>
		public static void launch_from(string custom_data_json)
		{
			s_environment_read = true;
			s_launch_notification = custom_data_json;
		}

		internal static void schedule(string name, long fire_time_unix_seconds, string title, string body, string ticker, string custom_data_json)
		{
			JavaCalls.record(JAVA_CLASS, "schedule", name, fire_time_unix_seconds, title, body, ticker, custom_data_json);
			List<Scheduled> scheduled = load();
			scheduled.RemoveAll(notification => notification.name == name);
			scheduled.Add(new Scheduled { name = name, fire_time = fire_time_unix_seconds, title = title, body = body, ticker = ticker, custom_data = custom_data_json });
			save(scheduled);
		}

		internal static void cancel_all()
		{
			JavaCalls.record(JAVA_CLASS, "cancel_all");
			save(new List<Scheduled>());
		}

		internal static string get_launch_notification()
		{
			if (!s_environment_read)
			{
				s_environment_read = true;
				string launch = Environment.GetEnvironmentVariable("GAME_LAUNCH_NOTIFICATION");
				s_launch_notification = string.IsNullOrEmpty(launch) ? null : launch;
			}
			string custom_data = s_launch_notification;
			s_launch_notification = null;
			JavaCalls.record(JAVA_CLASS, "get_launch_notification");
			return custom_data;
		}

		private static string file_path()
		{
			return Path.Combine(Application.persistentDataPath, "Notifications.json");
		}

		private static List<Scheduled> load()
		{
			string path = file_path();
			return File.Exists(path) ? JsonSerializer.Deserialize<List<Scheduled>>(File.ReadAllText(path)) : new List<Scheduled>();
		}

		private static void save(List<Scheduled> scheduled)
		{
			File.WriteAllText(file_path(), JsonSerializer.Serialize(scheduled, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}
	}
}
