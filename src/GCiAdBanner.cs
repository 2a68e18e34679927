/*
 * Static facade that forwards banner calls to DefaultBannerWrapper, passing arguments unchanged.
 * Unlike the other banner facades, its init takes no app identifier.
 */
using UnityEngine;
using System.Collections;

public class GCiAdBanner
{
	public static void set_callback_handler(string target)
	{
		DefaultBannerWrapper.set_callback_handler(target);
	}

	public static void init()
	{
		DefaultBannerWrapper.init();
	}

	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		DefaultBannerWrapper.create_banner(refresh_frequency, position);
	}

	public static void show_banner()
	{
		DefaultBannerWrapper.show_banner();
	}

	public static void hide_banner()
	{
		DefaultBannerWrapper.hide_banner();
	}

	public static void refresh_banner()
	{
		DefaultBannerWrapper.refresh_banner();
	}

	public static void destroy_banner()
	{
		DefaultBannerWrapper.destroy_banner();
	}

	//should only be called after init, otherwise will have no effect
	public static void create_platform_banner(Hashtable value_table)
	{
		// The table is handed over as is; any conversion of its entries happens inside
		// DefaultBannerWrapper.
		DefaultBannerWrapper.create_platform_banner(value_table);
	}
}
