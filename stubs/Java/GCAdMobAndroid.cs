// Stand-in for the maker's Java AdMob banner bridge com.dalratec.GCAdMobAndroid (not the plugin, not
// AdMob): calls are recorded and logged; a banner is never filled unless a test gave a fill
// (AdNetworkStandIn).
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCAdMobAndroid")]
	internal class GCAdMobAndroid : AdNetwork
	{
		private static GCAdMobAndroid s_instance;

		private GCAdMobAndroid() : base("com.dalratec.GCAdMobAndroid", "AdMob") { }

		internal static GCAdMobAndroid instance()
		{
			if (s_instance == null)
			{
				s_instance = new GCAdMobAndroid();
			}
			return s_instance;
		}

		internal void init_banner(string app_id)
		{
			record("init_banner", app_id);
			m_banner_id = app_id;
		}

		internal void banner_enable(int refresh_frequency, int position)
		{
			record("banner_enable", refresh_frequency, position);
			answer_banner_enable();
		}

		internal void banner_show() { record("banner_show"); }

		internal void banner_hide() { record("banner_hide"); }

		internal void banner_next()
		{
			record("banner_next");
			answer_banner_next();
		}

		internal void banner_disable()
		{
			record("banner_disable");
			answer_banner_disable();
		}

		internal void create_platform_banner(string json) { record("create_platform_banner", json); }
	}
}
