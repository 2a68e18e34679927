using UnityEngine;
using System.Collections;

/// <summary>
/// Static facade that forwards every call unchanged to GCAdMobBannerAndroid.
/// </summary>
public class GCAdMobBanner
{
	public static void set_callback_handler(string target)
	{
		GCAdMobBannerAndroid.set_callback_handler(target);
	}

	public static void init(string appId)
	{
		GCAdMobBannerAndroid.init(appId);
	}

	/// <summary>
	/// The Android side sends position as its integer value, so reordering BANNER_POSITION changes
	/// what the plugin receives.
	/// </summary>
	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		GCAdMobBannerAndroid.create_banner (refresh_frequency, position);
	}

	public static void show_banner()
	{
		GCAdMobBannerAndroid.show_banner ();
	}

	public static void hide_banner()
	{
		GCAdMobBannerAndroid.hide_banner ();
	}

	public static void refresh_banner()
	{
		GCAdMobBannerAndroid.refresh_banner ();
	}

	public static void destroy_banner()
	{
		GCAdMobBannerAndroid.destroy_banner ();
	}

	public static void create_platform_banner(Hashtable value_table)
	{
		GCAdMobBannerAndroid.create_platform_banner(value_table);
	}
}
