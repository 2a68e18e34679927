using UnityEngine;

/// <summary>
/// Interstitial calls to the Java bridge com.dalratec.GCMoPubAndroid. Its answers (loadedInterstitial,
/// failedToLoadInterstitial, ...) go to the callback object by UnitySendMessage.
/// </summary>
public class GCMoPubInterstitial
{
	private static AndroidJavaObject s_plugin;

	private static AndroidJavaObject plugin_instance()
	{
		if(s_plugin == null)
		{
			using(AndroidJavaClass pluginClass = new AndroidJavaClass("com.dalratec.GCMoPubAndroid"))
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

	public static void init(string appId)
	{
		plugin_instance().Call("init", appId);
	}

	/// <summary>
	/// cache true only loads the ad; false shows it, loading it first if needed.
	/// </summary>
	public static void request_interstitial(bool cache)
	{
		plugin_instance().Call("request_interstitial", cache);
	}

	public static void unpaused()
	{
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
}
