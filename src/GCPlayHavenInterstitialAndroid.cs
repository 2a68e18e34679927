/*
 * Bridges PlayHaven interstitial calls from Unity to a Java plugin object via Unity's Android JNI
 * API. Every public method resolves the shared Java object through plugin_instance, which creates
 * it on first use. It then invokes the Java method of the matching name with the given arguments.
 */
using UnityEngine;
using System.Collections;

public class GCPlayHavenInterstitialAndroid
{
	/// <summary>
	/// Shared Java plugin object, fetched once and reused by every call.
	/// </summary>
	static AndroidJavaObject s_plugin = null;
	private static AndroidJavaObject plugin_instance()
	{
		if(s_plugin == null)
		{
			// Only the class handle is disposed here; the instance object is kept in s_plugin.
			using (AndroidJavaClass plugin_class = new AndroidJavaClass("com.dalratec.GCPlayHavenAndroid"))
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
	
	public static void init(string secret, string token)
	{
		plugin_instance().Call("init", secret, token);
	}
	
	public static void add_auto_cache_placement(string placement)
	{
		plugin_instance().Call("add_auto_cache_placement", placement);
	}
	
	public static void request_interstitial(string location, bool cache)
	{
		plugin_instance().Call("request_interstitial", location, cache);
	}
	
	public static bool has_cached_interstitial(string location)
	{
		return plugin_instance().Call<bool>("has_cached_interstitial", location);
	}
	
	public static void unpaused()
	{
		// Maps to the Java method unpaused_interstitial.
		plugin_instance().Call("unpaused_interstitial");
	}
	
	public static void stop()
	{
		plugin_instance().Call("stop");
	}
	
	public static void destroy()
	{
		plugin_instance().Call("destroy");
	}

	public static void create_platform_interstitial(Hashtable value_table)
	{
		// The table is converted with MiniJsonExtensions.to_json, so the Java side receives that
		// converted value rather than the Hashtable.
		plugin_instance().Call("create_platform_interstitial", MiniJsonExtensions.to_json(value_table));
	}
}
