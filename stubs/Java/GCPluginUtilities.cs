// Stand-in for the maker's Java plugin com.dalratec.GCPluginUtilities (not the plugin): it keeps the
// default object that the Java plugins' UnitySendMessage answers go to.
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCPluginUtilities")]
	internal class GCPluginUtilities
	{
		private const string JAVA_CLASS = "com.dalratec.GCPluginUtilities";

		private static GCPluginUtilities s_instance;
		private static string s_default_target;

		internal static GCPluginUtilities instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCPluginUtilities();
			}
			return s_instance;
		}

		internal void set_default_message_target(string target)
		{
			JavaCalls.record(JAVA_CLASS, "set_default_message_target", target);
			s_default_target = target;
		}

		/// <summary>
		/// Stand-in only: a Java plugin's UnitySendMessage, to its own callback object or else to the
		/// default message target; logged.
		/// </summary>
		internal static void send_message(string callback_object, string method, string message)
		{
			string target = string.IsNullOrEmpty(callback_object) ? s_default_target : callback_object;
			if (string.IsNullOrEmpty(target))
			{
				Debug.LogWarning("Java plugin message " + method + "(" + message + ") has no target object");
				return;
			}
			Debug.Log("Java plugin message to " + target + ": " + method + "(" + message + ")");
			AndroidJavaObject.UnitySendMessage(target, method, message);
		}
	}
}
