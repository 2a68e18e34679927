/*
 * Forwards Chartboost interstitial calls from Unity to a Java plugin object through Unity's
 * Android JNI bridge. Each public method first resolves the shared Java object through
 * plugin_instance. It then calls the matching Java method with its arguments unchanged.
 */
using UnityEngine;
using System.Collections;

public class GCChartboostInterstitialAndroid
{
	/// <summary>
	/// Cached Java plugin object, null until the first call to any public method.
	/// </summary>
	static AndroidJavaObject s_plugin = null;
	private static AndroidJavaObject plugin_instance()
	{
		if(s_plugin == null)
		{
			// The class handle is disposed once this block ends, but the object returned by the
			// static instance method stays cached.
			using (AndroidJavaClass plugin_class = new AndroidJavaClass("com.dalratec.GCChartboostAndroid"))
			{
				s_plugin = plugin_class.CallStatic<AndroidJavaObject>("instance");
			}
		}
		return s_plugin;
	}
	
	public static void set_callback_handler(string target)
	{
		plugin_instance().Call("set_callback_object", target);
	}
	
	public static void init(string appId, string appSignature)
	{
		plugin_instance().Call("init", appId, appSignature);
	}
	
	public static void request_interstitial(bool cache)
	{
		plugin_instance().Call("request_interstitial", cache);
	}
	
	public static bool has_cached_interstitial()
	{
		return plugin_instance().Call<bool>("has_cached_interstitial");
	}
	
	public static void back_button_pressed()
	{
		plugin_instance().Call("back_button_pressed");
	}
	
	public static void stop()
	{
		plugin_instance().Call("stop");
	}

	public static void destroy()
	{
		plugin_instance().Call("destroy");
	}
	
	public static void unpaused()
	{
		// The Java method called here is unpaused_interstitial, not unpaused.
		plugin_instance().Call("unpaused_interstitial");
	}

	public static void create_platform_interstitial(Hashtable value_table)
	{
		plugin_instance().Call("create_platform_interstitial", MiniJsonExtensions.to_json(value_table));
	}
}
