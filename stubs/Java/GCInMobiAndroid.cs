// Stand-in for the maker's Java InMobi bridge com.dalratec.GCInMobiAndroid (not the plugin, not
// InMobi): banner and interstitial calls are recorded and logged; no ad is filled unless a test gave a
// fill (AdNetworkStandIn).
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCInMobiAndroid")]
	internal class GCInMobiAndroid : BannerAndInterstitialNetwork
	{
		private static GCInMobiAndroid s_instance;

		private GCInMobiAndroid() : base("com.dalratec.GCInMobiAndroid", "InMobi") { }

		internal static GCInMobiAndroid instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCInMobiAndroid();
			}
			return s_instance;
		}

		internal void enable_sdk_logging() { record("enable_sdk_logging"); }

		internal void enable_test_mode() { record("enable_test_mode"); }

		internal void create_platform_banner(string json) { record("create_platform_banner", json); }

		internal void create_platform_interstitial(string json) { record("create_platform_interstitial", json); }
	}
}
