// Stand-in for the maker's Java plugin com.dalratec.renleria.RenleRia (not the plugin): device ids
// and the network speed test. The ids are made up once per data folder and kept in VendorId.txt and
// AdvertiserId.txt in persistentDataPath. The speed test downloads the URL (a ".example" host goes to
// the server stand-in) and answers speed_test_done with kbit/s, or "-1" on failure, to the object
// named in renleria_init.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace com.dalratec.renleria
{
	[JavaClass("com.dalratec.renleria.RenleRia")]
	internal static class RenleRia
	{
		private const string JAVA_CLASS = "com.dalratec.renleria.RenleRia";

		private static string s_callback_object;

		/// <summary>
		/// The object that gets the http and speed test answers.
		/// </summary>
		internal static string CallbackObject { get { return s_callback_object; } }

		internal static void renleria_init(string callback_object)
		{
			JavaCalls.record(JAVA_CLASS, "renleria_init", callback_object);
			s_callback_object = callback_object;
		}

		internal static string renleria_get_vendor_id()
		{
			return SystemInfo.stored_id("VendorId.txt", Guid.NewGuid().ToString("N").Substring(0, 16));
		}

		internal static string renleria_get_advertiser_id()
		{
			return SystemInfo.stored_id("AdvertiserId.txt", Guid.NewGuid().ToString());
		}

		internal static void renleria_check_network_speed(string url, int max_time)
		{
			JavaCalls.record(JAVA_CLASS, "renleria_check_network_speed", url, max_time);
			string callback_object = s_callback_object;
			PlayerLoop.track(Task.Run(async () =>
			{
				string speed = "-1";
				try
				{
					using (CancellationTokenSource cancel = max_time > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(max_time)) : new CancellationTokenSource())
					{
						Stopwatch timer = Stopwatch.StartNew();
						using (HttpResponseMessage response = await GameServer.s_client.GetAsync(GameServer.route(url), cancel.Token))
						{
							byte[] bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
							double seconds = Math.Max(timer.Elapsed.TotalSeconds, 0.001);
							if (response.IsSuccessStatusCode)
							{
								speed = (bytes.Length * 8.0 / 1024.0 / seconds).ToString(CultureInfo.InvariantCulture);
							}
						}
					}
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.Log("Java " + JAVA_CLASS + " speed test of " + url + " failed: " + exception.Message);
				}
				GCPluginUtilities.send_message(callback_object, "speed_test_done", speed);
			}));
		}
	}
}
