/*
 * Static facade over GCPlayHavenInterstitialAndroid that passes each call's arguments straight
 * through and returns that class's result. It keeps no state here, and interstitials are addressed
 * by a placement or location string.
 */
using System.Collections;

public class GCPlayHavenInterstitial
{
	public static void set_callback_handler(string target)
	{
		GCPlayHavenInterstitialAndroid.set_callback_handler(target);
	}
	
	public static void init(string secret, string token)
	{
		GCPlayHavenInterstitialAndroid.init(secret, token);
	}
	
	public static void add_auto_cache_placement(string placement)
	{
		GCPlayHavenInterstitialAndroid.add_auto_cache_placement(placement);
	}
	
	public static void request_interstitial(string location, bool cache)
	{
		GCPlayHavenInterstitialAndroid.request_interstitial(location, cache);
	}
	
	/// <summary>
	/// The result comes directly from the Java plugin's has_cached_interstitial for the same
	/// location string.
	/// </summary>
	public static bool has_cached_interstitial(string location)
	{
		return GCPlayHavenInterstitialAndroid.has_cached_interstitial(location);
	}
	
	public static void unpaused()
	{
		GCPlayHavenInterstitialAndroid.unpaused();
	}
	
	public static void stop()
	{
		GCPlayHavenInterstitialAndroid.stop();
	}
	
	public static void destroy()
	{
		GCPlayHavenInterstitialAndroid.destroy();
	}

	public static void create_platform_interstitial(Hashtable value_table)
	{
		GCPlayHavenInterstitialAndroid.create_platform_interstitial(value_table);
	}
}
