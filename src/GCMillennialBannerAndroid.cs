/*
 * Has the same shape as the InMobi banner wrapper but is bound to a different Java class and has
 * no test-mode call. A singleton fetched lazily from instance() serves every method, and each
 * method invokes a Java method by name with its arguments passed through.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Banner calls to the Java bridge com.dalratec.GCMillennialAndroid. Its answers (loadedBanner, failedToLoadBanner, ...) go
/// to the callback object by UnitySendMessage.
/// </summary>
public class GCMillennialBannerAndroid
{
	/// <summary>
	/// Fetched once by plugin_instance and then held for the rest of the process; it is never
	/// disposed.
	/// </summary>
	private static AndroidJavaObject s_plugin;

	private static AndroidJavaObject plugin_instance()
	{
		if(s_plugin == null)
		{
			using(AndroidJavaClass pluginClass = new AndroidJavaClass("com.dalratec.GCMillennialAndroid"))
			{
				s_plugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}
		}

		return s_plugin;
	}

	public static void set_callback_handler(string target)
	{
		plugin_instance().Call("set_callback_object", target);
	}

	public static void enable_sdk_logging()
	{
		plugin_instance().Call("enable_sdk_logging");
	}

	public static void init(string appId)
	{
		plugin_instance().Call("init_banner", appId);
	}

	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		plugin_instance().Call("banner_enable", refresh_frequency, (int)position);
	}

	public static void show_banner()
	{
		plugin_instance().Call("banner_show");
	}

	public static void hide_banner()
	{
		plugin_instance().Call("banner_hide");
	}

	public static void refresh_banner()
	{
		// Refresh maps to the Java method banner_next and destroy maps to banner_disable, so the
		// Java names differ from these C# names.
		plugin_instance().Call("banner_next");
	}

	public static void destroy_banner()
	{
		plugin_instance().Call("banner_disable");
	}

	public static void create_platform_banner(Hashtable value_table)
	{
		plugin_instance().Call("create_platform_banner", value_table.to_json());
	}
}
