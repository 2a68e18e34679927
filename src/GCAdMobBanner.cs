using UnityEngine;
using System.Collections;

/// <summary>
/// Static facade that forwards every call unchanged to GCAdMobBannerAndroid; on other platforms
/// every call does nothing.
/// </summary>
public class GCAdMobBanner
{
	public static void set_callback_handler(string target)
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.set_callback_handler(target);
#endif
	}

	public static void init(string appId)
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.init(appId);
#endif
	}

	/// <summary>
	/// The Android side sends position as its integer value, so reordering BANNER_POSITION changes
	/// what the plugin receives.
	/// </summary>
	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.create_banner (refresh_frequency, position);
#endif
	}

	public static void show_banner()
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.show_banner ();
#endif
	}

	public static void hide_banner()
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.hide_banner ();
#endif
	}

	public static void refresh_banner()
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.refresh_banner ();
#endif
	}

	public static void destroy_banner()
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.destroy_banner ();
#endif
	}

	public static void create_platform_banner(Hashtable value_table)
	{
#if UNITY_ANDROID
		GCAdMobBannerAndroid.create_platform_banner(value_table);
#endif
	}
}
