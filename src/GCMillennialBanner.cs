using System.Collections;

/// Follow the following instructions to setup the Millennial Media banner plugin on Android.
///
/// 1) Add the Millennial plugin to your plugins folder
/// 2) Add a gameobject somewhere in the hierarchy with the GCMillennialManager component, make sure to follow the prompts on the component for further plugin setup.
///
/// All callbacks are sent to a game object with the name given by set_callback_handler
/// Platform specific functionality (such as create_platform_banner) is made available via the value table passed in,
/// the adaptable parameters for those methods are found in GCMillennialManaer
public class GCMillennialBanner
{
	/// <summary>
	/// Each method forwards unchanged to GCMillennialBannerAndroid. Nothing here checks that init
	/// ran or that a banner exists before show, hide or refresh.
	/// </summary>
	public static void set_callback_handler(string target)
	{
		GCMillennialBannerAndroid.set_callback_handler(target);
	}

	public static void enable_sdk_logging()
	{
		GCMillennialBannerAndroid.enable_sdk_logging();
	}

	/// <summary>
	/// Unlike the InMobi wrapper, no test-mode call is exposed here.
	/// </summary>
	public static void init(string appId)
	{
		GCMillennialBannerAndroid.init(appId);
	}

	/// <summary>
	/// refresh_frequency and position are passed on without any range check.
	/// </summary>
	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		GCMillennialBannerAndroid.create_banner(refresh_frequency, position);
	}

	public static void show_banner()
	{
		GCMillennialBannerAndroid.show_banner();
	}

	public static void hide_banner()
	{
		GCMillennialBannerAndroid.hide_banner();
	}

	public static void refresh_banner()
	{
		GCMillennialBannerAndroid.refresh_banner();
	}

	public static void destroy_banner()
	{
		GCMillennialBannerAndroid.destroy_banner();
	}

	// should only be called after init, otherwise will have no effect
	public static void create_platform_banner(Hashtable value_table)
	{
		GCMillennialBannerAndroid.create_platform_banner(value_table);
	}
}
