using System.Collections;
using UnityEngine;

/// <summary>
/// The iAd banner surface that GCiAdBanner calls. There is no iAd on Android, so no banner is ever
/// made: every call does nothing, and create_banner logs that. No callback is ever sent, so a profile
/// for Android lists no "iAd" banner provider.
/// </summary>
public class DefaultBannerWrapper
{
	public static void set_callback_handler(string target)
	{
	}

	public static void init()
	{
	}

	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		Debug.Log("DefaultBannerWrapper: no iAd banner on this platform");
	}

	public static void show_banner()
	{
	}

	public static void hide_banner()
	{
	}

	public static void refresh_banner()
	{
	}

	public static void destroy_banner()
	{
	}

	public static void create_platform_banner(Hashtable value_table)
	{
	}
}
