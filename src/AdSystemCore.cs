	/*
	 * Holds the ad state behind a game-facing wrapper. On Awake it loads every TextAsset under
	 * Resources/AdProfiles into a name-to-JSON map, takes the SDK list from AdSystemConfig, and
	 * subscribes to network and session events. request_profile picks a stored JSON by name, and
	 * load_profile tears down the active profile before parsing and starting the new one. The
	 * camelCase methods take SDK callbacks carrying a provider-and-placement string, update banner
	 * and interstitial state, record metrics and raise the static events. quit_game plays an exit
	 * interstitial and quits when it is dismissed or after a timeout.
	 */
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.ObjectModel;
	using System.Collections.Generic;

public partial class AdSystemCore : MonoBehaviour
{
// Public delegate
	public static event Action interstitial_failed_event;
	public static event Action interstitial_displayed_event;
	public static event Action interstitial_dismissed_event;
	public static event Action interstitial_quit_cancelled_event;

// Private variables
	private string m_curr_profile_json = string.Empty;

// Profile
	private Dictionary<string, string> m_profiles = new Dictionary<string, string>();

	/// <summary>
	/// Set in init_sdks; request_banner and request_interstitial loop over it, so it stays null
	/// until Awake has run.
	/// </summary>
	private ReadOnlyCollection<AdWrapperBase> m_list_sdks;
	AdSystemProfile m_curr_profile;

	//Test mode for all Ad SDKs.
	private bool	m_test_mode = false;

//Constants for quit confirmation
	private const float MIN_TIME_SPAN_IN_SECONDS_TO_CANCEL_QUIT = 60f;
	/// <summary>
	/// Counted in whole seconds by quitting_timeout_coroutine, one WaitForSeconds(1) per step.
	/// </summary>
	private const int SECONDS_TO_WAIT_FOR_QUIT_INTERSTITIAL = 5;
	
// Banner
	private AdProvider m_banner_provider;
	private AdMediation m_banner_mediation;
	private IBanner m_banner_interface;
	private AdSystemBannerPosition m_curr_position;
	
	/// <summary>
	/// The game's wish for the banner, starting false.
	/// </summary>
	private bool m_banner_shown = false;
	/// <summary>
	/// The internal flag starts true, so only m_banner_shown decides visibility until
	/// hide_banner_internal is called.
	/// </summary>
	private bool m_banner_shown_internal = true;

// Interstitial
	private AdProvider m_interstitial_provider;
	/// <summary>
	/// Static, so every AdSystemCore instance shares it; failedToLoadInterstitial ignores callbacks
	/// while it is null.
	/// </summary>
	private static AdMediation s_interstitial_mediation = null;
	private bool m_interstitial_is_active = false;
	
	/// <summary>
	/// Set by quit_game and cleared by on_user_avoided_quit_interstitial; dismissedInterstitial and
	/// the timeout coroutine quit the app while it is true.
	/// </summary>
	private static bool QuitOnInterstitial { get;  set; }
	private static DateTime QuitTime { get; set; }
	private bool m_quitting_timer_running = false;
	
	private const string QUIT_GAME_INTERSTITIAL_PLACEMENT = "games_exit";

// public events interface.
	public event Action OnInterstitialFailedEvent
	{
		// These accessors write to the static events, so handlers are held by the class and shared
		// by every instance.
		add
		{
			interstitial_failed_event += value;
		}

		remove
		{
			interstitial_failed_event -= value;
		}
	}

	public event Action OnInterstitialDisplayedEvent
	{
		add
		{
			interstitial_displayed_event += value;
		}

		remove
		{
			interstitial_displayed_event -= value;
		}
	}

	public event Action OnInterstitialDismissedEvent
	{
		add
		{
			interstitial_dismissed_event += value;
		}

		remove
		{
			interstitial_dismissed_event -= value;
		}
	}

	public event Action OnInterstitialQuitCancelledEvent
	{
		add
		{
			interstitial_quit_cancelled_event += value;
		}

		remove
		{
			interstitial_quit_cancelled_event -= value;
		}
	}

//***** core *****
	public void Awake()
	{
		// Profiles are loaded here, so request_profile can find them once Awake has finished.
		add_profiles();
		init_sdks();
		init_banners();
		init_interstitials();
		
		// On application quit the active profile is torn down.
		SessionManager.OnApplicationQuitEvent += on_application_quit_event_listener;
	}

	public void load_profile(string json_profile_in)
	{
		// Passing the same JSON again skips the teardown and reparse, and because the field starts
		// empty, an empty input also returns here.
		if (json_profile_in == m_curr_profile_json)
		{
			return;
		}

		// The old profile is released before the new JSON is parsed, so the two are never
		// initialised at the same time.
		uninit_profile();
		m_curr_profile_json = json_profile_in;
		m_curr_profile = AdSystemProfileParserJSON.parse(json_profile_in);
		init_profile();
	}
	
	private void init_sdks()
	{	
		m_list_sdks = AdSystemConfig.AdSDKs;
	}


	private void add_profiles()
	{
		UnityEngine.Object[] profiles_objects = Resources.LoadAll("AdProfiles", typeof(TextAsset));
		foreach (TextAsset profile_asset in profiles_objects)
		{
			if (profile_asset == null)
			{
				continue;
			}

			// Removing first lets a later asset with the same name replace the earlier text
			// instead of making Add throw.
			remove_profile(profile_asset.name);
			m_profiles.Add(profile_asset.name, profile_asset.text);
		}
	}

	private void remove_profile(string profile_name)
	{
		if (m_profiles.ContainsKey(profile_name))
		{	
			m_profiles.Remove(profile_name);
		}
	}

	public bool request_profile(string profile_name)
	{
		// An unknown name changes nothing and reports false.
		if (!m_profiles.ContainsKey(profile_name))
		{	
			return false;
		}
		
		load_profile(m_profiles[profile_name]);
		return true;
	}


	public void enable_test_mode(bool status)
	{
		m_test_mode = status;
	}


	private void on_application_quit_event_listener()
	{
		uninit_profile();
	}


	public void request_banner(string json)
	{
		// The JSON must decode to a Hashtable with a GC_PLATFORM_NAME entry; every SDK whose
		// identity equals that name creates a banner, so several matches each create one.
		Hashtable value_table = JSONUtility.decode_json(json) as Hashtable;
		string platform_name = value_table["GC_PLATFORM_NAME"] as string;
		foreach (AdWrapperBase item in m_list_sdks)
		{
			if (item.get_identity().Equals(platform_name))
			{
				item.create_platform_banner(value_table);
			}
		}
	}


	public void request_interstitial(string json)
	{
		Hashtable value_table = JSONUtility.decode_json(json) as Hashtable;
		string platform_name = value_table["GC_PLATFORM_NAME"] as string;
		foreach (AdWrapperBase item in m_list_sdks)
		{
			if (item.get_identity().Equals(platform_name))
			{
				item.create_platform_interstitial(value_table);
			}
		}
	}

#region banners



	public void init_banners()
	{
		NetworkStateManager.OnConnectedEvent += on_connected_event_listener;
	}

	/// <summary>
	/// Runs on every connectivity change, whether connected is true or false.
	/// </summary>
	private void on_connected_event_listener(bool connected)
	{
		reset_banner_priority_cycle();
	}

	private void reset_banner_priority_cycle()
	{
		// With no mediation, no banner has been enabled and there is nothing to restart.
		if (m_banner_mediation == null)
		{
			return;
		}

		// Placement, position and visibility are captured first because disable_banner clears the
		// mediation field.
		string placement_alias = m_banner_mediation.get_placement_alias();
		AdSystemBannerPosition position = m_curr_position;
		bool show_banner = m_banner_shown;

		disable_banner();
		enable_banner(placement_alias, position);

		if (show_banner)
		{
			this.show_banner();
		}
		else
		{
			hide_banner();
		}
	}


	public void disable_banner()
	{
		// Only a fully set-up banner is disabled; otherwise the fields are left unchanged.
		if (m_banner_provider != null && m_banner_interface != null)
		{
			m_banner_interface.disable();
			m_banner_provider = null;
			m_banner_mediation = null;
			m_banner_interface = null;
		}
	}


	public void show_banner()
	{
		m_banner_shown = true;
		resolve_banner_visibility();
	}


	public void hide_banner()
	{
		m_banner_shown = false;
		resolve_banner_visibility();
	}
	
	public void show_banner_internal()
	{
		m_banner_shown_internal = true;
		resolve_banner_visibility();
	}
	
	public void hide_banner_internal()
	{
		m_banner_shown_internal = false;
		resolve_banner_visibility();
	}
	
	public void resolve_banner_visibility()
	{
		if (m_banner_interface == null)
		{
			return;
		}
	
		// Both flags must be true; for example, after show_banner but hide_banner_internal, the
		// banner is hidden.
		if (m_banner_shown && m_banner_shown_internal)
		{
			m_banner_interface.show();
		}
		else
		{
			m_banner_interface.hide();
		}
	}


	public void next_banner()
	{
		if (m_banner_interface != null)
		{
			m_banner_interface.next();
		}
	}
	
#endregion

#region banners code


	/// <summary>
	/// The failing banner is disabled before try_next_banner moves on; the argument is not read.
	/// </summary>
	public void failedToLoadBanner(string provider_and_placement)
	{
		if (m_banner_interface != null)
		{
			m_banner_interface.disable();
		}
		
		try_next_banner();
	}


	public void closedBanner(string provider_and_placement)
	{
	}


	public void displayedBanner(string provider_and_placement)
	{
	}


	public void clickedBanner(string provider_and_placement)
	{
	}


	public void loadedBanner(string provider_and_placement)
	{
		// A freshly loaded banner takes its visibility from the current flags.
		resolve_banner_visibility();
	}


	public void bannerLeavingApplication(string provider_and_placement)
	{
	}


#endregion

#region interstitials

	public void init_interstitials()
	{
		SessionManager.OnApplicationResumeEvent += on_application_resume_interstitials;
	}
	
	public void on_application_resume_interstitials(bool should_start_new_session) 
	{
		call_interstitial_unpaused();
		
		// On Android, returning to the app more than 60 seconds after quit_game counts as staying:
		// quit at 12:00:00 and resume at 12:01:05 clears the flag, but resume at 12:00:30 keeps
		// it.
		if(Platforms.platform == Platform.Android && QuitOnInterstitial)
		{
			//on cancel event listner
			if(DateTime.Now > QuitTime.AddSeconds(MIN_TIME_SPAN_IN_SECONDS_TO_CANCEL_QUIT))
			{
				on_user_avoided_quit_interstitial();
			}
		}
	}

	private void track_interstitial_metrics(string provider_and_placement, string action_type)
	{
		if (provider_and_placement == string.Empty || action_type == string.Empty)
		{	
			return;
		}
			
		// Ex.: "AdMob_<PLACEMENT_ID>"
		// Ex.: "AdMob"
		string[] cached_ad_info = provider_and_placement.Split('_');
		// The provider is the text before the first underscore: "AdMob_123" gives "AdMob", and a
		// string with no underscore is used whole.
		string provider_id = cached_ad_info.Length > 0 ? cached_ad_info[0] : string.Empty;
			
		Metrics.track_event(new MetricEventData(provider_id, "Ads", action_type));
	}


	public void failedToLoadInterstitial(string provider_and_placement)
	{
		track_interstitial_metrics(provider_and_placement, "InterstitialFailedToLoad");
		
		// Until both exist, a failure is only tracked, and interstitial_failed_event is not
		// raised.
		if (s_interstitial_mediation == null || m_interstitial_provider == null)
		{
			return;
		}

		// We got a callback for the currently cached ad
		string curr_provider_and_placement = m_interstitial_provider.m_provider + ": " + m_interstitial_provider.m_placement_id;
		// Matches either the exact "provider: placement" form or any string that starts with the
		// provider name, for example "AdMob_123" for provider "AdMob".
		if (curr_provider_and_placement == provider_and_placement ||
			provider_and_placement.StartsWith(m_interstitial_provider.m_provider))
		{
			// Let's see if there is another ad available in the mediation cycle
			if (!try_next_interstitial())
			{
				// We tried all providers and none is available
				m_interstitial_is_active = false;
				// Once mediation runs out, the interstitial counts as inactive and the internal
				// banner flag is restored.
				show_banner_internal();
			}
		}

		if (interstitial_failed_event != null)
		{
			interstitial_failed_event();
		}
	}


	public void loadedInterstitial(string provider_and_placement)
	{
	}


	public void displayedInterstitial(string provider_and_placement)
	{
		track_interstitial_metrics(provider_and_placement, "InterstitialDisplayed");

		if (interstitial_displayed_event != null)
		{
			interstitial_displayed_event();
		}
	}


	public void clickedInterstitial(string provider_and_placement)
	{
		track_interstitial_metrics(provider_and_placement, "InterstitialClicked");
	}


	public void dismissedInterstitial(string provider_and_placement)
	{
		track_interstitial_metrics(provider_and_placement, "InterstitialDismissed");

		if (QuitOnInterstitial)
		{
			// The rest of this method still runs after the quit request.
			Application.Quit ();
		}
		
		m_interstitial_is_active = false;
		// The internal banner flag is restored after any interstitial closes.
		show_banner_internal();
		
		if (interstitial_dismissed_event != null)
		{
			interstitial_dismissed_event();
		}
	}
	
	/// <summary>
	/// Determines whether an interstitial ad is currently active.
	/// The return is NOT related to if the ad has been prepared/downloaded.
	/// This function only checks if the ad has been *shown* to the user on screen.
	/// An active interstitial is shown and NOT dismissed.
	/// </summary>
	/// <returns>If true there is an interstitial ad active on screen</returns>
	public bool is_interstitial_active()
	{
		return m_interstitial_is_active;
	}
	
	private void on_user_avoided_quit_interstitial()
	{
		// Clearing the flag also ends the timeout coroutine at its next one-second check.
		QuitOnInterstitial = false;
		if (interstitial_quit_cancelled_event != null)
			interstitial_quit_cancelled_event();
	}
	
	/// <summary>
	/// Quit app after firing the Game Quit interstitial
	/// </summary>
	public void quit_game()
	{
		// The time is stamped before the duplicate check, so the 60-second window counts from the
		// latest press.
		QuitTime = DateTime.Now;
		
		//need to prevent duplicate clicks or will call the interstitial twice
		if(QuitOnInterstitial == true)
			return;
		//if no internet connection then just quit
		if(! NetworkStateManager.isConnected)
		{
			// Offline, the app quits at once and the quit flag is never set.
			Application.Quit ();
			return;
		}
		//user is quiting with the GameQuit interstitial
		QuitOnInterstitial = true;
		// If the exit placement cannot be shown, the app quits; otherwise the timeout below still
		// runs.
		if(!show_interstitial(QUIT_GAME_INTERSTITIAL_PLACEMENT))
		{
			//if the game-quit interstitial is not available then just quit
			Application.Quit();
		}
		StartCoroutine(quitting_timeout_coroutine());
	}
	
	private IEnumerator quitting_timeout_coroutine()
	{
		//in case user clicked quit and Iphone freezes, we forcibly quit after X seconds anyway.
		if(m_quitting_timer_running == false)
		{
			// The flag keeps only one timer alive; a second coroutine started while it runs ends
			// at once.
			m_quitting_timer_running = true;
			int quitting_popup_timer = 0;
			// The loop waits one second five times; if the quit flag is still set after about 5
			// seconds, the app is quit.
			while(quitting_popup_timer < SECONDS_TO_WAIT_FOR_QUIT_INTERSTITIAL)
			{
				yield return new WaitForSeconds(1);
				if(!QuitOnInterstitial)
				{	//exit the co-routine if the interstitial clicked close or if App quit before coroutine finished
					m_quitting_timer_running = false;
					yield break;
				}
				quitting_popup_timer++;
			}
			m_quitting_timer_running = false;
			Application.Quit ();
		}
	}
#endregion
}
