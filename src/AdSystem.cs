using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static front end for ads. All calls go to one AdSystem on a GameObject named "AdSystem" that
/// survives scene loads, and they forward to its AdSystemCore.
/// </summary>
public class AdSystem : MonoBehaviour
{
	// Private constants
	private const string AD_SYSTEM_MANAGER_NAME =	"AdSystem";

	// Private static references
	private static AdSystem s_instance =			null;

	// Private data references
	private AdSystemCore m_core;

	// Banner
	private AdSystemBannerPosition m_banner_position;

	// Private variables
	private bool m_ad_system_busy =					false;
	/// <summary>
	/// Seconds the busy flag stays set after a call to ad_system_is_busy that finds it clear.
	/// Within that window show_interstitial requests are dropped.
	/// </summary>
	private float m_ad_system_busy_timeout =		4f; // Seconds

	/// <summary>
	/// Interstitials are suppressed while this is above zero. Each disable_interstitials call needs
	/// a matching enable_interstitials call.
	/// </summary>
	private int m_interstitials_disabled_ref =		0;

#region public static events

	/// <summary>
	/// Occurs when One of the Interstitial SDKs called back Failed.
	/// </summary>
	public static event Action OnInterstitialFailedEvent
	{
		// Reading Instance here creates the manager object if it does not exist yet.
		add { Instance.m_core.OnInterstitialFailedEvent += value; }
		remove { Instance.m_core.OnInterstitialFailedEvent -= value; }
	}

	/// <summary>
	/// Occurs when One of the Interstitial SDKs called back Shown.
	/// </summary>
	public static event Action OnInterstitialDisplayedEvent
	{
		add { Instance.m_core.OnInterstitialDisplayedEvent += value; }
		remove { Instance.m_core.OnInterstitialDisplayedEvent -= value; }
	}

	/// <summary>
	/// Occurs when One of the Interstitial SDKs called back Dismissed.
	/// </summary>
	public static event Action OnInterstitialDismissedEvent
	{
		add { Instance.m_core.OnInterstitialDismissedEvent += value; }
		remove { Instance.m_core.OnInterstitialDismissedEvent -= value; }
	}

	/// <summary>
	/// Occurs when the user stays in the game after the quit interstitial.
	/// </summary>
	public static event Action OnInterstitialQuitCancelledEvent
	{
		add { Instance.m_core.OnInterstitialQuitCancelledEvent += value; }
		remove { Instance.m_core.OnInterstitialQuitCancelledEvent -= value; }
	}

#endregion

#region private static properties

	private static AdSystem Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject game_object = GameObject.Find(AD_SYSTEM_MANAGER_NAME);
				if (game_object == null)
				{
					game_object = new GameObject(AD_SYSTEM_MANAGER_NAME);
				}

				// When Instance creates the component, its Awake runs inside AddComponent before
				// s_instance is assigned. The nested Instance call in Awake then finds this same
				// object by name and gets this component.
				s_instance = game_object.GetComponent<AdSystem>();
				if (s_instance == null)
				{
					s_instance = game_object.AddComponent<AdSystem>();
				}

				DontDestroyOnLoad(game_object);
			}

			return s_instance;
		}
	}

#endregion

#region private methods

	void Awake()
	{
		// The null check below keeps a repeated Awake from adding a second AdSystemCore.
		GCPluginUtilities.set_default_event_target(Instance.gameObject.name);
		// init if it is not initiated yet.
		if (Instance.m_core == null)
		{
			Instance.m_core = gameObject.AddComponent<AdSystemCore>();
		}
	}
#endregion

#region public static methods
		
	// Caches the interstitial to the specified placement alias.
	public static void cache_interstitial(string placement_alias)
	{
		Instance.m_core.cache_interstitial(placement_alias);
	}

	// Displays the interstitial to the specified placement alias.
	public static void show_interstitial(string placement_alias)
	{
		// This check has a side effect: a call that finds the system not busy starts the busy
		// window. That happens even if the request is then dropped because interstitials are
		// disabled.
		if (ad_system_is_busy())
		{
			return;
		}

		if (Instance.m_interstitials_disabled_ref > 0)
		{
			return;
		}

		Instance.m_core.show_interstitial(placement_alias);
	}

	
	public static void quit_game()
	{
		Instance.m_core.quit_game();
	}


	// Sets up a banner for the specified placement alias.
	public static bool enable_banner(string placement_alias)
	{
		// Uses the last value passed to set_banner_position, or the enum default if it was never
		// set.
		return Instance.m_core.enable_banner(placement_alias, Instance.m_banner_position);
	}

	// Disables the current banner.
	public static void disable_banner()
	{
		Instance.m_core.disable_banner();
	}

	// Displays the current banner.
	public static void show_banner()
	{
		Instance.m_core.show_banner();
	}

	// Hides the current banner.
	public static void hide_banner()
	{
		Instance.m_core.hide_banner();
	}
	
	// Shows the next banner in case mediation is enabled.
	public static void next_banner()
	{
		Instance.m_core.next_banner();
	}

	// Sets the banner position.
	public static void set_banner_position(AdSystemBannerPosition position)
	{
		Instance.m_banner_position = position;
	}


	public static bool request_profile(string profile_name)
	{
		return Instance.m_core.request_profile(profile_name);
	}

	/// <summary>
	/// Determines whether this instance is busy.
	/// </summary>
	/// <returns>If true, the system is busy</returns>
	public static bool ad_system_is_busy()
	{
		// Check and set in one step. The first caller gets false and starts the timeout. Later
		// callers get true until the coroutine clears the flag.
		bool is_busy = Instance.m_ad_system_busy;
		if (!is_busy)
		{
			Instance.m_ad_system_busy = true;
			Instance.StartCoroutine(Instance.ad_system_busy_waiter());
		}
		return is_busy;
	}

	/// <summary>
	/// Enables the interstitials system.
	/// Decrements the reference count by 1, but just to 0 as minimum.
	/// If the count is zero, interstitials are enabled.
	/// If the count increments, it is above zero, and interstitial requests are suppressed.
	/// </summary>
	public static void enable_interstitials()
	{
		// Stops at zero, so extra enable calls are ignored and do not build up credit.
		if (Instance.m_interstitials_disabled_ref > 0)
		{
			Instance.m_interstitials_disabled_ref--;
		}
	}

	/// <summary>
	/// Disables the interstitials system.
	/// Increments the reference count by 1.
	/// If the count is zero, interstitials are enabled.
	/// If the count increments, it is above zero, and interstitial requests are suppressed.
	/// </summary>
	public static void disable_interstitials()
	{
		Instance.m_interstitials_disabled_ref++;
	}
	
	/// <summary>
	/// Determines whether an interstitial ad is currently active.
	/// The return is NOT related to if the ad has been prepared/downloaded.
	/// This function only checks if the ad has been *shown* to the user on screen.
	/// An active interstitial is shown and NOT dismissed.
	/// </summary>
	/// <returns>If true there is an interstitial ad active on screen</returns>
	public static bool is_interstitial_active()
	{
		return Instance.m_core.is_interstitial_active();
	}

#endregion

#region private static coroutines
	
	private IEnumerator ad_system_busy_waiter()
	{
		// WaitForSeconds uses scaled time, so while Time.timeScale is 0 the flag stays set.
		yield return new WaitForSeconds(Instance.m_ad_system_busy_timeout);
		Instance.m_ad_system_busy = false;
	}


#endregion
}
