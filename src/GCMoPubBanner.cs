/*
 * Static facade that forwards each banner call, with its arguments unchanged, to
 * GCMoPubBannerAndroid. It keeps no state of its own, so all behaviour and call-order rules come
 * from that class.
 */
using UnityEngine;

public class GCMoPubBanner
{
	public static void set_callback_handler(string target)
	{
		GCMoPubBannerAndroid.set_callback_handler(target);
	}

	public static void init(string appId)
	{
		GCMoPubBannerAndroid.init(appId);
	}

	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		GCMoPubBannerAndroid.create_banner(refresh_frequency, position);
	}

	public static void show_banner()
	{
		GCMoPubBannerAndroid.show_banner();
	}

	public static void hide_banner()
	{
		GCMoPubBannerAndroid.hide_banner();
	}

	public static void refresh_banner()
	{
		GCMoPubBannerAndroid.refresh_banner();
	}

	public static void destroy_banner()
	{
		GCMoPubBannerAndroid.destroy_banner();
	}
}
