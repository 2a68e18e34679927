// Stand-in only (not a Java class): what the stand-ins of the maker's Java ad bridges share, and the
// hooks a test uses to give them a fill. No ad is ever filled on its own: a banner enable or refresh
// answers failedToLoadBanner and an interstitial request failedToLoadInterstitial, each with
// "<Provider>: <placement>" (the placement is the id given to init, or PlayHaven's location), sent by
// UnitySendMessage to the bridge's callback object.
using System.Collections.Generic;
using UnityEngine;

public static class AdNetworkStandIn
{
	private static readonly Dictionary<string, int> s_fills = new Dictionary<string, int>();
	internal static readonly Dictionary<string, com.dalratec.AdNetwork> s_networks = new Dictionary<string, com.dalratec.AdNetwork>();

	/// <summary>
	/// Stand-in only: the next banner enable or refresh, or interstitial request, of this provider
	/// ("AdMob", "Chartboost", "PlayHaven", "MoPub", "InMobi", "Millennial") is filled: loadedBanner,
	/// or loadedInterstitial and, when it is to be shown, displayedInterstitial. Calls add up.
	/// </summary>
	public static void fill_next_request(string provider)
	{
		int fills;
		s_fills.TryGetValue(provider, out fills);
		s_fills[provider] = fills + 1;
		Debug.Log("AdNetworkStandIn: the next " + provider + " request is filled");
	}

	/// <summary>
	/// Stand-in only: the user closes this provider's interstitial on screen: dismissedInterstitial.
	/// </summary>
	public static void dismiss_interstitial(string provider)
	{
		com.dalratec.AdNetwork network;
		if (!s_networks.TryGetValue(provider, out network))
		{
			Debug.LogWarning("AdNetworkStandIn: " + provider + " was never used; nothing to dismiss");
			return;
		}
		network.dismiss();
	}

	internal static bool take_fill(string provider)
	{
		int fills;
		if (!s_fills.TryGetValue(provider, out fills) || fills == 0)
		{
			return false;
		}
		s_fills[provider] = fills - 1;
		return true;
	}
}

namespace com.dalratec
{
	/// <summary>
	/// The state of one ad network's Java bridge: callback object, banner, cached and shown
	/// interstitials.
	/// </summary>
	internal abstract class AdNetwork
	{
		private readonly string m_java_class;
		private readonly string m_provider;
		private string m_callback_object;
		private bool m_banner_enabled;
		private readonly HashSet<string> m_cached = new HashSet<string>();
		private string m_shown;
		protected string m_banner_id = string.Empty;
		protected string m_interstitial_id = string.Empty;

		protected AdNetwork(string java_class, string provider)
		{
			m_java_class = java_class;
			m_provider = provider;
			AdNetworkStandIn.s_networks[provider] = this;
		}

		protected void record(string method, params object[] args)
		{
			JavaCalls.record(m_java_class, method, args);
		}

		internal void set_callback_object(string target)
		{
			record("set_callback_object", target);
			m_callback_object = target;
		}

		protected void answer_banner_enable()
		{
			m_banner_enabled = true;
			answer_banner_request();
		}

		protected void answer_banner_next()
		{
			if (m_banner_enabled)
			{
				answer_banner_request();
			}
		}

		protected void answer_banner_disable()
		{
			m_banner_enabled = false;
		}

		private void answer_banner_request()
		{
			send(AdNetworkStandIn.take_fill(m_provider) ? "loadedBanner" : "failedToLoadBanner", m_banner_id);
		}

		/// <summary>
		/// A cache request keeps a filled ad; a show request shows the cached ad or a new fill.
		/// </summary>
		protected void answer_interstitial_request(string placement, bool cache)
		{
			if (!m_cached.Contains(placement))
			{
				if (!AdNetworkStandIn.take_fill(m_provider))
				{
					send("failedToLoadInterstitial", placement);
					return;
				}
				m_cached.Add(placement);
				send("loadedInterstitial", placement);
			}
			if (!cache)
			{
				m_cached.Remove(placement);
				m_shown = placement;
				send("displayedInterstitial", placement);
			}
		}

		protected bool is_cached(string placement)
		{
			return m_cached.Contains(placement);
		}

		internal void dismiss()
		{
			if (m_shown == null)
			{
				Debug.LogWarning("AdNetworkStandIn: no " + m_provider + " interstitial is on screen");
				return;
			}
			string placement = m_shown;
			m_shown = null;
			send("dismissedInterstitial", placement);
		}

		private void send(string method, string placement)
		{
			GCPluginUtilities.send_message(m_callback_object, method, m_provider + ": " + placement);
		}
	}
}
