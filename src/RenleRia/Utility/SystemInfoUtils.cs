/*
 * Static accessors for device identifiers and an asynchronous network speed test, all reached
 * through the Java plugin class from RenleRiaBindings. When there is no plugin, the identifier
 * getters return empty strings. The speed test reports through an observer on the done message,
 * not through a return value.
 */
using System;
using UnityEngine;

namespace RenleRia.Utility
{
	public class SystemInfoUtils
	{
		public const string SPEED_TEST_DONE	= "speedTestDone";

		protected static string s_version = "0000";

		public static string GameVersion {
			get {return s_version;}
		}

		public static string OSVersion {
			get {return String.Empty;}
		}

		private const string JAVA_FUNC_GET_VENDOR_ID = "renleria_get_vendor_id";
		private const string JAVA_FUNC_GET_ADVERTISER_ID = "renleria_get_advertiser_id";
		private const string JAVA_FUNC_GET_NETWORK_SPEED = "renleria_check_network_speed";

		public static String get_vendor_id() {
			AndroidJavaClass plugin = RenleRiaBindings.JavaObject;
			if(plugin == null)
			{
				return String.Empty;
			}
			return plugin.CallStatic<String>(JAVA_FUNC_GET_VENDOR_ID);
		}

		public static String get_advertiser_id() {
			AndroidJavaClass plugin = RenleRiaBindings.JavaObject;
			if(plugin == null)
			{
				return String.Empty;
			}
			return plugin.CallStatic<String>(JAVA_FUNC_GET_ADVERTISER_ID);
		}

		/// <summary>
		/// Returns the advertiser id, so it also returns an empty string when the plugin is
		/// missing.
		/// </summary>
		public static string get_kontagent_id() {
			return get_advertiser_id();
		}

		// This is used only for IOS
		public static string get_ios_device_id() {
			return String.Empty;
		}

		/// <summary>
		/// Gets the network speed.
		/// </summary>
		public static void get_network_speed(String speed_file, int max_time, Action<double> notifier) {

			//Subscribe to callback
			Action<string, object> finish_speed_test = null;
			// The lambda is assigned to finish_speed_test inside the call so that it can remove
			// itself. It unsubscribes on every notification before it checks the message and the
			// payload type, so a payload that is not a double ends the subscription without
			// calling notifier.
			KVOCentral.add_observer(Manager.Instance.AttachedGameObject, 
			                           SPEED_TEST_DONE, 
			                           KVOCentral.NotificationTypes.MessageBroadcast, 
			                           finish_speed_test = (message, data)=> {

				KVOCentral.remove_observer(Manager.Instance.AttachedGameObject, SPEED_TEST_DONE, finish_speed_test);
				if(message != SPEED_TEST_DONE) {
					return;
				}
				if(data.GetType() != typeof(Double)) {
					return;
				}
				notifier((Double) data);
			});
			AndroidJavaClass plugin = RenleRiaBindings.JavaObject;
			// With no plugin the observer is removed again and the notifier is never called.
			if(plugin == null)
			{
				KVOCentral.remove_observer(Manager.Instance.AttachedGameObject, SPEED_TEST_DONE, finish_speed_test);
				return;
			}
			// speed_file and max_time pass through unchanged, and the result arrives later through
			// the observer.
			plugin.CallStatic(JAVA_FUNC_GET_NETWORK_SPEED, new object[] {speed_file, max_time});
		}
	}

}
