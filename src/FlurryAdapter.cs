using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Flurry (Android only) Ad adapter.
///
/// PLACEMENT KEY (App Placement in config file) is actually the ad space key.
/// </summary>

#if GC_FLURRY

public class FlurryAdapter : AdWrapperBase, IBanner, IInterstitial
{
	private const string KEY_FLURRY = "AppID";
	private const string KEY_PLACEMENT = "AppPlacement";

	private const long TIMEOUT_MILLISECONDS = 10000;
	private const string AD_SYSTEM_MANAGER_NAME = "AdSystem";

	private bool 	m_banner_active = false;
	private bool 	m_caching_interstitial = false;

	private string m_banner_placement = string.Empty;
	private Dictionary<string, FlurryAdTypes> 	m_space_to_ad_type = new Dictionary<string, FlurryAdTypes>();

	private enum FlurryAdTypes { Banner, Interstitial };

	// ------------- EVENTS -------------

	public static event Action<string> OnVideoCompletedEvent
	{
		add { s_on_video_completed_event += value; }
		remove { s_on_video_completed_event -= value;}
	}
	private static Action<string> s_on_video_completed_event = null;

	public static event Action<string> OnVideoOrInterstitialFailedToLoadEvent
	{
		add { s_on_interstitial_or_video_failed_to_load_event += value; }
		remove { s_on_interstitial_or_video_failed_to_load_event -= value;}
	}
	private static Action<string> s_on_interstitial_or_video_failed_to_load_event = null;

	// ---------------------------

	private IInterstitial ThisInterstitial	{	get { return this; } 	}

	private IBanner ThisBanner	{	get { return this; } 	}

	private GameObject AdSystemGameObject { get { return GameObject.Find (AD_SYSTEM_MANAGER_NAME); } }

	void IInterstitial.show(string placement_alias)
	{
		add_space_mapping(placement_alias, FlurryAdTypes.Interstitial);
		load_ad_internal(placement_alias, FlurryAdTypes.Interstitial);
	}

	void IInterstitial.cache(string placement_alias)
	{
		m_caching_interstitial = true;
		add_space_mapping(placement_alias, FlurryAdTypes.Interstitial);
		load_ad_internal(placement_alias, FlurryAdTypes.Interstitial);
	}

	void IInterstitial.unpaused()
	{
	}

	bool IBanner.enable(int refresh_frequency_in_sec, GCPluginUtilities.BANNER_POSITION position, string params_in)
	{
		if (Application.isEditor)
		{
			return false;
		}
		if (!NetworkStateManager.isConnected)
		{
			return false;
		}
		m_banner_placement = params_in;
		add_space_mapping(m_banner_placement, FlurryAdTypes.Banner);
		load_ad_internal(m_banner_placement, FlurryAdTypes.Banner);

		return true;
	}

	void IBanner.disable()
	{
		ThisBanner.hide();
	}

	void IBanner.show()
	{
		display_ad_internal(m_banner_placement, FlurryAdTypes.Banner);
	}

	void IBanner.hide()
	{
		if (string.IsNullOrEmpty(m_banner_placement))
		{
			return;
		}
		FlurryAndroid.removeAd(m_banner_placement);
		m_banner_active = false;
	}

	void IBanner.next()
	{
		ThisBanner.show();
	}

// ----------------------------------------------------------- //

	public override bool is_available()
	{
		return true;
	}

	public override string get_identity()
	{
		return "Flurry";
	}

	public override void initialize(Dictionary<string, string> id_dictionary, string callback_handler)
	{
		string flurry_id = id_dictionary[ KEY_FLURRY ];

		// Register for broadcast events.
		FlurryAndroidManager.onAdClickedEvent += on_ad_clicked;
		FlurryAndroidManager.onAdClosedEvent += on_ad_closed;
		FlurryAndroidManager.onAdOpenedEvent += on_ad_opened;
		FlurryAndroidManager.onApplicationExitEvent += on_application_exit;
		FlurryAndroidManager.onRenderFailedEvent += on_render_failed;
		FlurryAndroidManager.onVideoCompletedEvent += on_video_completed;
		FlurryAndroidManager.spaceDidFailToReceiveAdEvent += on_space_failed_to_receive_ad;
		FlurryAndroidManager.spaceDidReceiveAdEvent += on_space_received_ad;

		FlurryAndroid.onStartSession (flurry_id, true, Debug.isDebugBuild);
		SessionManager.OnApplicationResumeEvent += on_application_resume;
	}

	public override void shutdown()
	{
		ThisBanner.disable();
		shutdown_flurry ();
	}

	public override void enable_test_mode()
	{
	}

	public override void create_platform_banner(Hashtable value_table)
	{
	}

	public override void create_platform_interstitial(Hashtable value_table)
	{
	}

// -------------------------------- //

	private void shutdown_flurry()
	{
		SessionManager.OnApplicationResumeEvent -= on_application_resume;
		FlurryAndroidManager.onAdClickedEvent -= on_ad_clicked;
		FlurryAndroidManager.onAdClosedEvent -= on_ad_closed;
		FlurryAndroidManager.onAdOpenedEvent -= on_ad_opened;
		FlurryAndroidManager.onApplicationExitEvent -= on_application_exit;
		FlurryAndroidManager.onRenderFailedEvent -= on_render_failed;
		FlurryAndroidManager.onVideoCompletedEvent -= on_video_completed;
		FlurryAndroidManager.spaceDidFailToReceiveAdEvent -= on_space_failed_to_receive_ad;
		FlurryAndroidManager.spaceDidReceiveAdEvent -= on_space_received_ad;

		FlurryAndroid.onEndSession ();

		m_banner_placement = string.Empty;
		m_space_to_ad_type.Clear();
		m_banner_active = false;
	}

	private void on_application_resume(bool new_session)
	{
		if (m_banner_active)
		{
			m_banner_active = false;
			load_ad_internal(m_banner_placement, FlurryAdTypes.Banner);
		}
	}

	private void add_space_mapping(string placement, FlurryAdTypes ad_type)
	{
		FlurryAdTypes type;
		if (!m_space_to_ad_type.TryGetValue(placement, out type))
		{
			m_space_to_ad_type.Add(placement, ad_type);
		}
		else
		{
			if (ad_type != type) {}
			m_space_to_ad_type[placement] = ad_type;
		}
	}

	private string provider_and_placement (string space)
	{
		return "Flurry: " + space;
	}

//	----------------- SDK callbacks ------------------ //

	private void on_ad_closed(string space)
	{
		if (m_space_to_ad_type[space] == FlurryAdTypes.Banner)
        {
			AdSystemGameObject.SendMessage("closedBanner", provider_and_placement(space));
		}
		else
        {
			AdSystemGameObject.SendMessage("dismissedInterstitial", provider_and_placement(space));
		}
	}

	private void on_application_exit(string space)
	{
		if (m_space_to_ad_type[space] == FlurryAdTypes.Banner)
        {
			AdSystemGameObject.SendMessage("bannerLeavingApplication", provider_and_placement(space));
		}
	}

	private void on_render_failed(string space)
	{
	}
	
	private void on_space_failed_to_receive_ad (string space)
	{
		if (m_space_to_ad_type[space] == FlurryAdTypes.Banner)
		{
			AdSystemGameObject.SendMessage("failedToLoadBanner", provider_and_placement(space));
		}
		else
        {
			m_caching_interstitial = false;

			if (s_on_interstitial_or_video_failed_to_load_event != null) 
			{
				s_on_interstitial_or_video_failed_to_load_event(space);
			}
			
			AdSystemGameObject.SendMessage("failedToLoadInterstitial", provider_and_placement(space));
		}
	}

	private void on_space_received_ad (string space)
	{
		if (m_space_to_ad_type[space] == FlurryAdTypes.Banner)
		{
			if (!m_banner_active)
			{
				AdSystemGameObject.SendMessage("loadedBanner", provider_and_placement(space));

				// Adding this line because SDK 4.0 - on_space_received_ad (space) gets called twice
				// on every refresh, which causes the crazy ad turnover rate in the reports!
				m_banner_active = true;
			}
		}
		else
        {
			AdSystemGameObject.SendMessage("loadedInterstitial", provider_and_placement(space));

			if (m_caching_interstitial)
			{
				m_caching_interstitial = false;
			} 
			else
			{
				display_ad_internal(space, FlurryAdTypes.Interstitial);
				AdSystemGameObject.SendMessage("displayedInterstitial", provider_and_placement(space));
			}
		}
	}

	private void on_ad_clicked (string space)
	{
		if (m_space_to_ad_type[space] == FlurryAdTypes.Banner)
		{
			AdSystemGameObject.SendMessage("clickedBanner", provider_and_placement(space));
		}
		else
        {
			AdSystemGameObject.SendMessage("clickedInterstitial", provider_and_placement(space));
		}
	}

	private void on_ad_opened (string space)
	{
		AdSystemGameObject.SendMessage("displayedInterstitial", provider_and_placement(space));
	}

	private void on_video_completed(string space)
	{
		AdSystemGameObject.SendMessage("dismissedInterstitial", provider_and_placement(space));
		
		if (s_on_video_completed_event != null) 
		{
			s_on_video_completed_event (space);
		}
	}
	
// -------------- Private Helper Methods ------------- //

	private void load_ad_internal(string space, FlurryAdTypes ad_type)
	{
		FlurryAndroid.fetchAdsForSpace (space, convert_enum (ad_type));
	}

	private void display_ad_internal (string space, FlurryAdTypes ad_type)
	{
		FlurryAndroid.displayAd(space, convert_enum(ad_type), TIMEOUT_MILLISECONDS);
	}

	private FlurryAdPlacement convert_enum (FlurryAdTypes ad_type)
	{
		return ad_type == FlurryAdTypes.Banner ? FlurryAdPlacement.BannerTop : FlurryAdPlacement.FullScreen;
	}
}
#else
public class FlurryAdapter : AdWrapperBase
{
	public static event Action<string> OnVideoOrInterstitialFailedToLoadEvent
	{
		add { s_on_interstitial_or_video_failed_to_load_event -= value; s_on_interstitial_or_video_failed_to_load_event += value; }
		remove { s_on_interstitial_or_video_failed_to_load_event -= value;}
	}
	private static event Action<string> s_on_interstitial_or_video_failed_to_load_event = null;
}
#endif
