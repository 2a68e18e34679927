using System.Collections.Generic;

/// <summary>
/// The mediation half of AdSystemCore. A profile names the networks it uses; init_profile
/// initializes those, and only those are asked for ads. A banner or interstitial request for a
/// placement alias goes to the providers of the alias's mediation in order: a banner to the first
/// whose enable succeeds, an interstitial to the first whose network exists, and after a failure
/// callback to the next one. When all have been tried, the request is over until it is made again
/// (for the banner also by a change of connectivity, see reset_banner_priority_cycle).
/// </summary>
public partial class AdSystemCore
{
	/// <summary>
	/// The networks of the current profile that init_profile initialized, in AdSystemConfig's order.
	/// </summary>
	private List<AdWrapperBase> m_profile_sdks = new List<AdWrapperBase>();

	/// <summary>
	/// Whether the interstitial being mediated is to be shown or only cached; after a failure the
	/// next provider is asked the same way.
	/// </summary>
	private bool m_interstitial_show_requested = false;

	private void init_profile()
	{
		foreach (AdWrapperBase sdk in m_list_sdks)
		{
			Dictionary<string, string> id_dictionary = m_curr_profile.get_id_dictionary(sdk.get_identity());
			if (id_dictionary == null || !sdk.is_available())
			{
				continue;
			}

			sdk.initialize(id_dictionary, gameObject.name);
			if (m_test_mode)
			{
				sdk.enable_test_mode();
			}
			m_profile_sdks.Add(sdk);
		}
	}

	/// <summary>
	/// Takes the banner down and shuts down the profile's networks; pending interstitial requests are
	/// forgotten.
	/// </summary>
	private void uninit_profile()
	{
		disable_banner();

		foreach (AdWrapperBase sdk in m_profile_sdks)
		{
			sdk.shutdown();
		}
		m_profile_sdks.Clear();

		s_interstitial_mediation = null;
		m_interstitial_provider = null;
	}

	private AdWrapperBase find_sdk(string identity)
	{
		return m_profile_sdks.Find(sdk => sdk.get_identity() == identity);
	}

#region banner mediation

	/// <summary>
	/// Replaces the current banner with the first provider of the alias's banner mediation that can
	/// put one up. False when the profile has no such mediation or no provider could; the mediation
	/// is kept in that case, so a change of connectivity tries it again.
	/// </summary>
	public bool enable_banner(string placement_alias, AdSystemBannerPosition position)
	{
		disable_banner();

		m_curr_position = position;
		m_banner_mediation = m_curr_profile == null ? null : m_curr_profile.get_banner_mediation(placement_alias);
		if (m_banner_mediation == null)
		{
			return false;
		}

		return enable_banner_from(m_banner_mediation.first_provider());
	}

	/// <summary>
	/// Called after the current banner failed to load and was disabled.
	/// </summary>
	private void try_next_banner()
	{
		m_banner_provider = null;
		m_banner_interface = null;

		if (m_banner_mediation != null)
		{
			enable_banner_from(m_banner_mediation.next_provider());
		}
	}

	/// <summary>
	/// Enables this provider's banner or, when it cannot, the next providers' in turn.
	/// </summary>
	private bool enable_banner_from(AdProvider provider)
	{
		for (; provider != null; provider = m_banner_mediation.next_provider())
		{
			IBanner banner = find_sdk(provider.m_provider) as IBanner;
			if (banner != null && banner.enable(provider.m_refresh_seconds, convert_position(m_curr_position), provider.m_params))
			{
				m_banner_provider = provider;
				m_banner_interface = banner;
				resolve_banner_visibility();
				return true;
			}
		}
		return false;
	}

	private static GCPluginUtilities.BANNER_POSITION convert_position(AdSystemBannerPosition position)
	{
		return position == AdSystemBannerPosition.Top ? GCPluginUtilities.BANNER_POSITION.TOP : GCPluginUtilities.BANNER_POSITION.BOTTOM;
	}

#endregion

#region interstitial mediation

	/// <summary>
	/// Asks the first provider of the alias's interstitial mediation to show its ad, and hides the
	/// banner while the interstitial is up. False when the profile has no such mediation or none of
	/// its networks is in the profile.
	/// </summary>
	public bool show_interstitial(string placement_alias)
	{
		if (!request_interstitial(placement_alias, true))
		{
			return false;
		}

		m_interstitial_is_active = true;
		hide_banner_internal();
		return true;
	}

	/// <summary>
	/// Asks the first provider of the alias's interstitial mediation to load its ad without showing it.
	/// </summary>
	public void cache_interstitial(string placement_alias)
	{
		request_interstitial(placement_alias, false);
	}

	private bool request_interstitial(string placement_alias, bool show)
	{
		AdMediation mediation = m_curr_profile == null ? null : m_curr_profile.get_interstitial_mediation(placement_alias);
		if (mediation == null)
		{
			return false;
		}

		s_interstitial_mediation = mediation;
		m_interstitial_show_requested = show;
		return request_interstitial_from(mediation.first_provider());
	}

	/// <summary>
	/// Called after the current provider's interstitial failed to load. False when no provider is left.
	/// </summary>
	private bool try_next_interstitial()
	{
		if (s_interstitial_mediation == null)
		{
			return false;
		}

		return request_interstitial_from(s_interstitial_mediation.next_provider());
	}

	/// <summary>
	/// Asks this provider or, when its network is not in the profile, the next one. The placement id
	/// goes to the network, which names it in its callbacks.
	/// </summary>
	private bool request_interstitial_from(AdProvider provider)
	{
		for (; provider != null; provider = s_interstitial_mediation.next_provider())
		{
			IInterstitial interstitial = find_sdk(provider.m_provider) as IInterstitial;
			if (interstitial == null)
			{
				continue;
			}

			m_interstitial_provider = provider;
			if (m_interstitial_show_requested)
			{
				interstitial.show(provider.m_placement_id);
			}
			else
			{
				interstitial.cache(provider.m_placement_id);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Tells every interstitial network of the profile that the game is running again.
	/// </summary>
	private void call_interstitial_unpaused()
	{
		foreach (AdWrapperBase sdk in m_profile_sdks)
		{
			IInterstitial interstitial = sdk as IInterstitial;
			if (interstitial != null)
			{
				interstitial.unpaused();
			}
		}
	}

#endregion
}
