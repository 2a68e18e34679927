// Stand-in for the maker's Java Millennial Media bridge com.dalratec.GCMillennialAndroid (not the
// plugin, not Millennial Media): banner and interstitial calls are recorded and logged; no ad is
// filled unless a test gave a fill (AdNetworkStandIn).
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCMillennialAndroid")]
	internal class GCMillennialAndroid : BannerAndInterstitialNetwork
	{
		private static GCMillennialAndroid s_instance;

		private GCMillennialAndroid() : base("com.dalratec.GCMillennialAndroid", "Millennial") { }

		internal static GCMillennialAndroid instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCMillennialAndroid();
			}
			return s_instance;
		}

		internal void enable_sdk_logging() { record("enable_sdk_logging"); }

		internal void create_platform_banner(string json) { record("create_platform_banner", json); }

		internal void create_platform_interstitial(string json) { record("create_platform_interstitial", json); }
	}
}
