// Stand-in for the maker's Java MoPub bridge com.dalratec.GCMoPubAndroid (not the plugin, not MoPub):
// banner and interstitial calls are recorded and logged; no ad is filled unless a test gave a fill
// (AdNetworkStandIn).
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCMoPubAndroid")]
	internal class GCMoPubAndroid : BannerAndInterstitialNetwork
	{
		private static GCMoPubAndroid s_instance;

		private GCMoPubAndroid() : base("com.dalratec.GCMoPubAndroid", "MoPub") { }

		internal static GCMoPubAndroid instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCMoPubAndroid();
			}
			return s_instance;
		}
	}
}
