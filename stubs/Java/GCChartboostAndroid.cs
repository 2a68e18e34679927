// Stand-in for the maker's Java Chartboost interstitial bridge com.dalratec.GCChartboostAndroid (not
// the plugin, not Chartboost): calls are recorded and logged; an interstitial is never filled unless a
// test gave a fill (AdNetworkStandIn).
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCChartboostAndroid")]
	internal class GCChartboostAndroid : AdNetwork
	{
		private static GCChartboostAndroid s_instance;

		private GCChartboostAndroid() : base("com.dalratec.GCChartboostAndroid", "Chartboost") { }

		internal static GCChartboostAndroid instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCChartboostAndroid();
			}
			return s_instance;
		}

		internal void init(string app_id, string app_signature)
		{
			record("init", app_id, app_signature);
			m_interstitial_id = app_id;
		}

		internal void request_interstitial(bool cache)
		{
			record("request_interstitial", cache);
			answer_interstitial_request(m_interstitial_id, cache);
		}

		internal bool has_cached_interstitial()
		{
			record("has_cached_interstitial");
			return is_cached(m_interstitial_id);
		}

		internal void back_button_pressed() { record("back_button_pressed"); }

		internal void stop() { record("stop"); }

		internal void destroy() { record("destroy"); }

		internal void unpaused_interstitial() { record("unpaused_interstitial"); }

		internal void create_platform_interstitial(string json) { record("create_platform_interstitial", json); }
	}
}
