// Stand-in for the maker's Java plugin com.dalratec.GCMarketUtilities (not the plugin, not the app
// market): no other application is installed unless a test marked it; launching an application and
// opening the market are recorded (JavaCalls) and logged.
using System.Collections.Generic;
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCMarketUtilities")]
	public static class GCMarketUtilities
	{
		private const string JAVA_CLASS = "com.dalratec.GCMarketUtilities";

		private static readonly HashSet<string> s_installed = new HashSet<string>();

		/// <summary>
		/// Stand-in only: the application with this package name counts as installed on the device.
		/// </summary>
		public static void mark_installed(string package)
		{
			s_installed.Add(package);
		}

		internal static bool is_application_installed(string package)
		{
			return s_installed.Contains(package);
		}

		internal static void launch_application(string package, string url)
		{
			JavaCalls.record(JAVA_CLASS, "launch_application", package, url);
		}

		internal static void open_market(string url, bool amazon)
		{
			JavaCalls.record(JAVA_CLASS, "open_market", url, amazon);
		}
	}
}
