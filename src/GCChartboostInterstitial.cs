/*
 * Gives game code one static interstitial API but keeps no state and adds no checks. Every
 * argument, including the Hashtable for create_platform_interstitial, reaches the Android class
 * unchanged, so any call order that is required is set by that class.
 */
using System.Collections;

/// <summary>
/// Each call forwards to GCChartboostInterstitialAndroid.
/// </summary>
public class GCChartboostInterstitial
{
	public static void set_callback_handler(string target)
	{
		GCChartboostInterstitialAndroid.set_callback_handler(target);
	}

	public static void init(string appId, string appSignature)
	{
		GCChartboostInterstitialAndroid.init(appId, appSignature);
	}

	public static void request_interstitial(bool cache)
	{
		GCChartboostInterstitialAndroid.request_interstitial(cache);
	}

	public static void unpaused()
	{
		GCChartboostInterstitialAndroid.unpaused();
	}

	public static void stop()
	{
		GCChartboostInterstitialAndroid.stop();
	}

	public static void destroy()
	{
		GCChartboostInterstitialAndroid.destroy();
	}

	public static void create_platform_interstitial(Hashtable value_table)
	{
		GCChartboostInterstitialAndroid.create_platform_interstitial(value_table);
	}
}
