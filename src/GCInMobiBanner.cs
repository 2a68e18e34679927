using System.Collections;

/// See the associated java file for instructions on how to set up the plugin.
/// All callbacks are sent to a game object with the name given by set_callback_handler
/// Platform specific functionality (such as create_platform_banner) is made available via the value table passed in,
/// the adaptable parameters for those methods are found in the accompanying java file
public class GCInMobiBanner
{
	/// <summary>
	/// Each method forwards its arguments unchanged to GCInMobiBannerAndroid. This class adds no
	/// checks, defaults or platform switch.
	/// </summary>
	public static void set_callback_handler(string target)
	{
		GCInMobiBannerAndroid.set_callback_handler(target);
	}

	public static void enable_sdk_logging()
	{
		GCInMobiBannerAndroid.enable_sdk_logging();
	}

	/// <summary>
	/// Test mode is a separate call from init, and nothing here enforces which runs first.
	/// </summary>
	public static void enable_test_mode()
	{
		GCInMobiBannerAndroid.enable_test_mode();
	}

	public static void init(string appId)
	{
		GCInMobiBannerAndroid.init(appId);
	}

	/// <summary>
	/// refresh_frequency and position pass straight through without validation.
	/// </summary>
	public static void create_banner(int refresh_frequency, GCPluginUtilities.BANNER_POSITION position)
	{
		GCInMobiBannerAndroid.create_banner(refresh_frequency, position);
	}

	public static void show_banner()
	{
		GCInMobiBannerAndroid.show_banner();
	}

	public static void hide_banner()
	{
		GCInMobiBannerAndroid.hide_banner();
	}

	public static void refresh_banner()
	{
		GCInMobiBannerAndroid.refresh_banner();
	}

	public static void destroy_banner()
	{
		GCInMobiBannerAndroid.destroy_banner();
	}

	//should only be called after init, otherwise will have no effect
	public static void create_platform_banner(Hashtable value_table)
	{
		GCInMobiBannerAndroid.create_platform_banner(value_table);
	}
}
