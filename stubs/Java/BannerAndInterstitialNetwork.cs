// Stand-in only (not a Java class): the calls that the maker's Java bridges for networks with both a
// banner and an interstitial (MoPub, InMobi, Millennial) share: the banner ones as the AdMob bridge
// names them, the interstitial ones as the Chartboost bridge names them (init takes the one id).
namespace com.dalratec
{
	internal abstract class BannerAndInterstitialNetwork : AdNetwork
	{
		protected BannerAndInterstitialNetwork(string java_class, string provider) : base(java_class, provider) { }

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

		internal void init(string app_id)
		{
			record("init", app_id);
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

		internal void unpaused_interstitial() { record("unpaused_interstitial"); }

		internal void stop() { record("stop"); }

		internal void destroy() { record("destroy"); }
	}
}
