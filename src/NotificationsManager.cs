using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Schedules the game's local notifications through the Java plugin
/// com.dalratec.GCLocalNotifications. The Notification components are the children of this object,
/// which Instance makes from the view Resources/NotificationsManager.
/// At start, and whenever the game goes to the background or quits, all pending notifications are
/// cancelled and each Schedulable one is scheduled at its FireTime, so the pending set always
/// follows the game's latest state. While notifications are disabled none are scheduled.
/// At start the notification the game was started from, if any, is given its custom data through
/// process_notification. A scheduled notification carries the custom data JSON
/// {"name": Name, "custom_data": CustomData}.
/// </summary>
public class NotificationsManager : MonoBehaviour
{
	private const string JAVA_CLASS = "com.dalratec.GCLocalNotifications";
	private const string VIEW_NAME = "NotificationsManager";
	private const string NOTIFICATIONS_ENABLED_SAVE_KEY = "NotificationsManager::NotificationsEnabled";
	private const string NAME_KEY = "name";
	private const string CUSTOM_DATA_KEY = "custom_data";

	private static NotificationsManager s_instance = null;

	private Notification[] m_notifications;

	public static NotificationsManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = UnityHelper.instantiate_singleton<NotificationsManager>(Resources.Load(VIEW_NAME) as GameObject, VIEW_NAME);
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Kept in the save; enabled unless the player turned it off. Turning it off cancels every
	/// pending notification, turning it on schedules them again.
	/// </summary>
	public bool NotificationsEnabled
	{
		get { return SaveSystem.get_bool(NOTIFICATIONS_ENABLED_SAVE_KEY, true); }
		set
		{
			SaveSystem.set_bool(NOTIFICATIONS_ENABLED_SAVE_KEY, value);
			schedule_notifications();
		}
	}

	private void Awake()
	{
		s_instance = this;
		m_notifications = GetComponentsInChildren<Notification>(true);
	}

	private void Start()
	{
		process_launch_notification();
		schedule_notifications();

		SessionManager.OnApplicationPauseEvent += on_application_pause;
		SessionManager.OnApplicationQuitEvent += schedule_notifications;
	}

	private void OnDestroy()
	{
		SessionManager.OnApplicationPauseEvent -= on_application_pause;
		SessionManager.OnApplicationQuitEvent -= schedule_notifications;
	}

	private void on_application_pause(bool paused)
	{
		schedule_notifications();
	}

	private void schedule_notifications()
	{
		using (AndroidJavaClass plugin = new AndroidJavaClass(JAVA_CLASS))
		{
			plugin.CallStatic("cancel_all");
			if (!NotificationsEnabled)
			{
				return;
			}

			foreach (Notification notification in m_notifications)
			{
				if (notification.Schedulable)
				{
					Hashtable custom_data = new Hashtable();
					custom_data[NAME_KEY] = notification.Name;
					custom_data[CUSTOM_DATA_KEY] = notification.CustomData;

					long fire_time = new DateTimeOffset(notification.FireTime).ToUnixTimeSeconds();
					plugin.CallStatic("schedule", notification.Name, fire_time, notification.AlertTitleText,
						notification.AlertBodyText, notification.TickerText, custom_data.to_json());
				}
			}
		}
	}

	/// <summary>
	/// A launch from a notification whose name matches none of ours is ignored.
	/// </summary>
	private void process_launch_notification()
	{
		string launch_json;
		using (AndroidJavaClass plugin = new AndroidJavaClass(JAVA_CLASS))
		{
			launch_json = plugin.CallStatic<string>("get_launch_notification");
		}

		Hashtable launch_data = JSONParser.from_string(launch_json);
		if (launch_data == null)
		{
			return;
		}

		string name = launch_data[NAME_KEY] as string;
		foreach (Notification notification in m_notifications)
		{
			if (notification.Name == name)
			{
				notification.process_notification(launch_data[CUSTOM_DATA_KEY] as Hashtable);
			}
		}
	}
}
