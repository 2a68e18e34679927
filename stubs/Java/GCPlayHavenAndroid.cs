// Stand-in for the maker's Java PlayHaven interstitial bridge com.dalratec.GCPlayHavenAndroid (not
// the plugin, not PlayHaven): calls are recorded and logged; an interstitial is never filled unless a
// test gave a fill (AdNetworkStandIn). The placement in the answers is the location.
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCPlayHavenAndroid")]
	internal class GCPlayHavenAndroid : AdNetwork
	{
		private static GCPlayHavenAndroid s_instance;

		private GCPlayHavenAndroid() : base("com.dalratec.GCPlayHavenAndroid", "PlayHaven") { }

		internal static GCPlayHavenAndroid instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCPlayHavenAndroid();
			}
			return s_instance;
		}

		internal void init(string secret, string token) { record("init", secret, token); }

		internal void add_auto_cache_placement(string placement) { record("add_auto_cache_placement", placement); }

		internal void request_interstitial(string location, bool cache)
		{
			record("request_interstitial", location, cache);
			answer_interstitial_request(location, cache);
		}

		internal bool has_cached_interstitial(string location)
		{
			record("has_cached_interstitial", location);
			return is_cached(location);
		}

		internal void unpaused_interstitial() { record("unpaused_interstitial"); }

		internal void stop() { record("stop"); }

		internal void destroy() { record("destroy"); }

		internal void create_platform_interstitial(string json) { record("create_platform_interstitial", json); }
	}
}
