/*
 * Controls banner and interstitial ads for the game. Start, outside the editor only, requests the
 * ad profile and enables the default banner. It wires screen-change and offerwall events that show
 * or hide the banner. It then builds a per-placement alias table from case studies and, unless an
 * ad disabler was bought, decides once whether interstitials may appear. That decision needs more
 * than a day since first launch and no recorded IAP; passing it caches the regular interstitials
 * and subscribes the game-start and group-completion triggers. Displayed interstitials update a
 * shared timestamp that enforces a two-minute gap, and purchase_ad_disabler tears banners and
 * triggers down through the static instance.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Text;

public class AdSystem4Pics : MonoBehaviour 
{
	/// <summary>
	/// Banner name passed to AdSystem.enable_banner when banners are set up.
	/// </summary>
	private const string DEFAULT_BANNER = "default";

	/// <summary>
	/// Each member's numeric value is used as an index into s_interstitial_placement_info, and its
	/// name builds both the placement alias and the case study name. Renaming or reordering members
	/// therefore changes the strings sent to AdSystem and CaseStudyManager.
	/// </summary>
	public enum InterstitialPlacement
    {
		GameStart,
		GameExit,
		PuzzleCompletion,
        GroupCompletion,
        MoreGamesSettingsScreen,
        MoreGamesExitScreen,
		MoreGamesMainHUD,
        CrossPromo,
    }

    /// <summary>
    /// One row per placement: placement_alias is the name given to AdSystem cache and show calls,
    /// and case_study_name is the key looked up in CaseStudyManager.
    /// </summary>
    private class InterstitialPlacementInfo
    {
        public string placement_alias;
        public string case_study_name;
    }

    /// <summary>
    /// Sized from the enum's member count (eight) and indexed by (int)placement, which relies on
    /// the members keeping their default values 0 to 7. Slots stay null until setup_interstitials
    /// fills them, so get_placement_alias must not run before that.
    /// </summary>
    private static InterstitialPlacementInfo[] s_interstitial_placement_info = new InterstitialPlacementInfo[System.Enum.GetNames(typeof(InterstitialPlacement)).Length];

    /// <summary>
    /// 120 seconds: show_interstitial proceeds only when more than two minutes have passed since
    /// the last displayed interstitial.
    /// </summary>
    private readonly TimeSpan TIME_BEFORE_WE_CAN_SHOW_INTERSTITIALS_AGAIN = new TimeSpan(0, 0, 120);
    /// <summary>
    /// Starts at DateTime.MinValue, so the first comparison yields a span far above two minutes and
    /// the first interstitial is not held back; interstitial_shown_listener updates it afterwards.
    /// </summary>
    private DateTime m_time_of_last_interstitial = DateTime.MinValue;

    private const int NUM_PUZZLES_BETWEEN_INTERSTITIALS = 5;
    private int m_num_puzzles_solved_since_last_interstitial;

    // Our save key for storing this in our save

    private TimeSpan TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS = new TimeSpan(1, 0, 0, 0); //1 day
    /// <summary>
    /// Loaded in determine_if_we_should_show_interstitials; the saved value is written only when
    /// the key is absent, so it keeps the first launch date across sessions.
    /// </summary>
    private DateTime m_first_start_date;
    private const string FIRST_START_DATE_SAVE_KEY = "ASS::m_first_start_date";

    private enum UserMonetizationType
    {
        MadeIAP,
        CompletedTapjoy,
        ViewedFlurryVideo
    }

    /// <summary>
    /// Persisted under EVER_MADE_AN_IAP_SAVE_KEY; this is the only flag
    /// has_user_ever_initiated_monetization_event reads.
    /// </summary>
    private bool m_ever_made_an_iap;

    /// <summary>
    /// This flag and the next are loaded and saved like the IAP flag, but neither affects whether
    /// interstitials are shown.
    /// </summary>
    private bool m_ever_completed_tapjoy_offer;

    private bool m_ever_viewed_flurry_video_ad;


    private const string EVER_MADE_AN_IAP_SAVE_KEY = "ASS::m_ever_made_an_iap";

    private const string EVER_COMPLETED_TAPJOY_OFFER_SAVE_KEY = "ASS::m_ever_completed_tapjoy_offer";

    private const string EVER_VIEWED_FLURRY_VIDEO_AD_SAVE_KEY = "ASS::m_ever_viewed_flurry_video_ad";

    private const string INTERSTITIAL_CASE_STUDY_PREFIX = "WaitTimeDay";

    private static AdSystem4Pics s_instance = null;

    /// <summary>
    /// Setup runs only on devices; in the editor s_instance stays null, so purchase_ad_disabler
    /// does nothing. The profile is requested before banners and interstitials are configured.
    /// </summary>
    void Start()
    {
        if (!Application.isEditor)
        {
            refresh_ad_profile();
            setup_banner_ads();
            setup_interstitials();

            s_instance = this;
        }
    }

	/// <summary>
	/// True if either the remove-ads offer or the new-buyer offer was bought; the setup paths and
	/// offerwall_closed check it before enabling or showing ads.
	/// </summary>
	public static bool is_ad_disabler_purchased()
	{
		return IAPOfferRemoveAds.HasPurchased || IAPOfferNewBuyer.HasPurchased;
	}

    /// <summary>
    /// Hides and disables the banner and removes the game-start and group-completion interstitial
    /// triggers. It does nothing if Start never ran on a device.
    /// </summary>
    public static void purchase_ad_disabler()
    {
		if (s_instance != null)
		{
            s_instance.disable_banner_ads();
            s_instance.disable_interstitials();
		}
    }

	private string strip_comment_lines_from_string(string input_string)
	{
	    StringBuilder sb = new StringBuilder();
	    string line;
	    using(StringReader sr = new StringReader(input_string))
	    {
	        while( (line = sr.ReadLine() ) != null )
			{
				bool is_comment_line = false;
				if (line.Length >= "//".Length)
				{
					line = line.TrimStart();
					if (line.IndexOf( "//" ) == 0)
					{
						is_comment_line = true;
					}
				}
			    if (!is_comment_line)
				{
					sb.Append(line);
				}
			}
	    }
	    return sb.ToString();
	}

	/// <summary>
	/// Empty hook called first in Start; subclasses override it to request their ad profile.
	/// </summary>
	protected virtual void refresh_ad_profile()
	{
	}
	
	private void setup_banner_ads()
	{
		// With ads removed, nothing is enabled and no screen or offerwall handlers are attached.
		if (is_ad_disabler_purchased())
		{
			return;
		}
		
		AdSystem.enable_banner(DEFAULT_BANNER);
		
		// Shows the banner right away only when the main screen is up and no Sale or SpecialIAP
		// popup covers it; otherwise the handlers below show it on later screen changes.
		if (GameUIManager.MainScreen != null && GameUIManager.MainScreen.gameObject.activeSelf)
		{
			if (!PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.Sale) 
				&& !PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.SpecialIAP))
			{
                AdSystem.show_banner();
			}
		}
		
		// Screen events decide when the banner appears or hides, and the offerwall hides it while
		// open and restores it on close or failure. disable_banner_ads removes exactly this set.
		GameUIPanel.s_first_update_after_on_enable_event += 							main_menu_banner_delayed_show;
		GameUIManager.s_switch_main_panels_event += 									puzzle_screen_banner_hide;
		GameUIPanel.s_first_update_after_on_enable_event += 							shop_screen_banner_delayed_show;
		GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event += 	sub_screen_dismissal_banner_hide;
		TapjoyManager.s_offerwall_shown_event += 										AdSystem.hide_banner;
		TapjoyManager.s_offerwall_closed_event +=										offerwall_closed;
		TapjoyManager.s_offerwall_failed_to_show_event += 								offerwall_closed;
	}
	
	/// <summary>
	/// Rechecks the disabler, then restores the banner only if the main screen is active; on other
	/// screens it stays hidden until a screen handler shows it.
	/// </summary>
	private void offerwall_closed()
	{
		if (is_ad_disabler_purchased())
		{
			return;
		}
		
		if (GameUIManager.MainScreen != null && GameUIManager.MainScreen.gameObject.activeSelf)
		{
            AdSystem.show_banner();
		}
	}
	
	/// <summary>
	/// If setup_banner_ads returned early, these removals leave the events unchanged, since
	/// removing a delegate that was never added does nothing.
	/// </summary>
	private void disable_banner_ads()
    {
        AdSystem.hide_banner();
        AdSystem.disable_banner();

		GameUIPanel.s_first_update_after_on_enable_event -= 						main_menu_banner_delayed_show;
		GameUIManager.s_switch_main_panels_event -= 								puzzle_screen_banner_hide;
		GameUIPanel.s_first_update_after_on_enable_event -= 						shop_screen_banner_delayed_show;
		GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event -= sub_screen_dismissal_banner_hide;
		TapjoyManager.s_offerwall_shown_event -= 									AdSystem.hide_banner;
		TapjoyManager.s_offerwall_closed_event -= 									offerwall_closed;
		TapjoyManager.s_offerwall_failed_to_show_event -= 							offerwall_closed;
    }
	
	private void setup_interstitials()
	{
		// First pass gives every slot its defaults; for example, GroupCompletion gets case study
		// "InterstitialGroupCompletion" and alias "GroupCompletion".
		foreach (object value in System.Enum.GetValues(typeof(InterstitialPlacement)))
        {
            s_interstitial_placement_info[(int)value] = new InterstitialPlacementInfo();
            s_interstitial_placement_info[(int)value].case_study_name = "Interstitial" + value.ToString();
            s_interstitial_placement_info[(int)value].placement_alias = value.ToString();
        }

        // update placement alias per case studies
        for (int i = 0; i < s_interstitial_placement_info.Length; ++i)
        {
            // Second pass suffixes the alias with the assigned variant: a case matching "VersionA"
            // turns "GroupCompletion" into "GroupCompletion_A". No case, or a different parameter,
            // leaves the alias unchanged.
            Case current_case = CaseStudyManager.get_current_case_study_case(s_interstitial_placement_info[i].case_study_name);
            if (current_case != null)
            {
                if (current_case.matches_parameter_name("VersionA"))
                {
                    s_interstitial_placement_info[i].placement_alias += "_A";
                }
                else if (current_case.matches_parameter_name("VersionB"))
                {
                    s_interstitial_placement_info[i].placement_alias += "_B";
                }
            }
        }
		
        // The displayed listener and the eligibility check run only without a disabler, but the
        // More Games interstitials are cached either way.
        if (!is_ad_disabler_purchased())
        {
            AdSystem.OnInterstitialDisplayedEvent += interstitial_shown_listener;
            determine_if_we_should_show_interstitials();
        }
        
		cache_more_games_interstitials();
	}
	
	/// <summary>
	/// Saves the first launch date once, loads the three monetization flags, then subscribes
	/// interstitial triggers only if the user qualifies. The check runs once per Start; afterwards
	/// only on_user_monetization can remove the triggers.
	/// </summary>
	private void determine_if_we_should_show_interstitials()
	{
		if (!TimeUtility.has_key(FIRST_START_DATE_SAVE_KEY))
        {
            TimeUtility.save_date_with_key(FIRST_START_DATE_SAVE_KEY, System.DateTime.Now);
        }
        
		// Now is used only as the fallback when no stored date can be read.
		m_first_start_date = TimeUtility.get_date_from_key(FIRST_START_DATE_SAVE_KEY, System.DateTime.Now);
		
		UnityHelper.debug_output_function_info_only_debug("m_first_start_date: " + m_first_start_date);
		
		m_ever_made_an_iap = SaveSystem.get_bool(EVER_MADE_AN_IAP_SAVE_KEY, false);
        m_ever_completed_tapjoy_offer = SaveSystem.get_bool(EVER_COMPLETED_TAPJOY_OFFER_SAVE_KEY, false);
        m_ever_viewed_flurry_video_ad = SaveSystem.get_bool(EVER_VIEWED_FLURRY_VIDEO_AD_SAVE_KEY, false);
        
        // Sets the waiting period to one day just before the eligibility test uses it.
        TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS = new TimeSpan(1, 0, 0, 0);
        Debug.Log("set time to: " + TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS);

        // must have NOT made an IAP and it's been at least TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS
        // timespan since the first time we played
        if (!has_user_ever_initiated_monetization_event() && System.DateTime.Now > (m_first_start_date + TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS))
        {
			// Example: a first launch at 10:00 on day one makes the user eligible only after 10:00
			// on day two, since the comparison is strictly greater.
			cache_regular_game_interstitials();
		
            PuzzleMain.s_game_has_finished_initializing_event += show_game_start_interstitial;

            PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += show_group_completion_interstitial;

            // Purchases, Tapjoy coins and video-ad coins all report to on_user_monetization; these
            // subscriptions exist only when the user qualified above.
            IAPManager.Instance.on_purchase_successful_event += (x) => on_user_monetization(UserMonetizationType.MadeIAP);
            TapjoyManager.s_coins_received_event += (x) => on_user_monetization(UserMonetizationType.CompletedTapjoy);
            SongAdLogic.s_on_coins_earned_event += (x) => on_user_monetization(UserMonetizationType.ViewedFlurryVideo);
        }
        else
        {
			UnityHelper.debug_output_function_info_only_debug("DID NOT meet conditions for showing interstitials", 
															   "target date to start showing: " + (m_first_start_date + TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS),
															   "m_ever_made_an_iap: " + m_ever_made_an_iap);
        }
	}

    /// <summary>
    /// Only the IAP flag counts, so Tapjoy offers and video ads never stop interstitials.
    /// </summary>
    private bool has_user_ever_initiated_monetization_event()
    {
        return m_ever_made_an_iap;
    }

    /// <summary>
    /// Records and saves the flag for the given type, then removes the interstitial triggers if the
    /// gate now reports monetization; with the current gate only MadeIAP does that.
    /// </summary>
    private void on_user_monetization(UserMonetizationType monetization_type)
    {
        switch (monetization_type)
        {
            default:
                Debug.LogWarning("unknown UserMonetizationType: " + monetization_type);
                break;
            case UserMonetizationType.MadeIAP:
                m_ever_made_an_iap = true;
                SaveSystem.set_bool(EVER_MADE_AN_IAP_SAVE_KEY, m_ever_made_an_iap);
                break;

            case UserMonetizationType.CompletedTapjoy:
                m_ever_completed_tapjoy_offer = true;
                SaveSystem.set_bool(EVER_COMPLETED_TAPJOY_OFFER_SAVE_KEY, m_ever_completed_tapjoy_offer);
                break;

            case UserMonetizationType.ViewedFlurryVideo:
                m_ever_viewed_flurry_video_ad = true;
                SaveSystem.set_bool(EVER_VIEWED_FLURRY_VIDEO_AD_SAVE_KEY, m_ever_viewed_flurry_video_ad);
                break;
        }

        if (has_user_ever_initiated_monetization_event())
        {
            disable_interstitials();
        }
    }

    /// <summary>
    /// Removes only the two event-driven triggers; cached ads and the displayed listener stay in
    /// place.
    /// </summary>
    private void disable_interstitials()
    {
        PuzzleMain.s_game_has_finished_initializing_event -= show_game_start_interstitial;
        
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= show_group_completion_interstitial;
    }

	/// <summary>
	/// Virtual so subclasses can change which placements are preloaded; the base caches GameStart,
	/// GameExit and GroupCompletion.
	/// </summary>
	protected virtual void cache_regular_game_interstitials()
	{
		AdSystem.cache_interstitial(get_placement_alias(InterstitialPlacement.GameStart));
        AdSystem.cache_interstitial(get_placement_alias(InterstitialPlacement.GameExit));
        AdSystem.cache_interstitial(get_placement_alias(InterstitialPlacement.GroupCompletion));
	}
	
    private void cache_more_games_interstitials()
    {
        AdSystem.cache_interstitial(get_placement_alias(InterstitialPlacement.MoreGamesSettingsScreen));
        AdSystem.cache_interstitial(get_placement_alias(InterstitialPlacement.MoreGamesExitScreen));
    }

    /// <summary>
    /// Returns the alias including any _A or _B suffix from the case study.
    /// </summary>
    protected static string get_placement_alias(InterstitialPlacement placement)
    {
        return s_interstitial_placement_info[(int)placement].placement_alias;
    }

    protected void show_interstitial(InterstitialPlacement placement)
    {

        // Example: a last display 90 seconds ago gives 90 < 120, so the request is skipped with a
        // debug log. Exactly 120 seconds also fails. The timestamp moves only when AdSystem
        // reports a display, so a request that never displays does not restart the wait.
        if (DateTime.Now - m_time_of_last_interstitial > TIME_BEFORE_WE_CAN_SHOW_INTERSTITIALS_AGAIN)
        {
            AdSystem.show_interstitial(get_placement_alias(placement));
        }
        else
        {
            UnityHelper.debug_output_function_info_only_debug(placement, ((DateTime.Now - m_time_of_last_interstitial) + " is < " + TIME_BEFORE_WE_CAN_SHOW_INTERSTITIALS_AGAIN));
        }

    }
    
    private void interstitial_shown_listener()
    {
        m_time_of_last_interstitial = System.DateTime.Now;
    }

    /// <summary>
    /// Virtual so subclasses can change the game-start rule; the base skips the ad whenever
    /// IAPSaleGeneric reports the sale popup as shown.
    /// </summary>
    protected virtual void show_game_start_interstitial()
    {
        // need to check the Sale Popup in this class as this class manages the Game Start interstitial
        if (!IAPSaleGeneric.SalePopupShown)
        {
            show_interstitial(InterstitialPlacement.GameStart);
        }
    }

    private void show_group_completion_interstitial()
    {
        // Group completion ads are skipped while a tutorial is on screen.
        if (!TutorialManager.Instance.is_tutorial_showing())
        {
            show_interstitial(InterstitialPlacement.GroupCompletion);
        }
        else
        {
            Debug.Log("NOT SHOWING AD DUE TO TUTORIAL!");
        }
    }

    /// <summary>
    /// Coroutine for More Games buttons: when offline it shows the no-internet dialog and stops,
    /// otherwise it waits one fixed update and shows. It calls AdSystem directly, so neither the
    /// two-minute gap nor the disabler check applies.
    /// </summary>
    public static System.Collections.IEnumerator show_more_games_interstitial(InterstitialPlacement placement)
    {
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            yield break;
        }
        
        yield return new WaitForFixedUpdate();
        
        AdSystem.show_interstitial(get_placement_alias(placement));
    }
    
	/// <summary>
	/// Shows the banner when the main screen is reached.
	/// </summary>
	private void main_menu_banner_delayed_show(GameUIManager.PanelScreenTypes screen_we_switched_to)
	{
		if (screen_we_switched_to == GameUIManager.PanelScreenTypes.MainScreen)
		{
			AdSystem.show_banner();
		}
	}
	
	/// <summary>
	/// Shows the banner on the shop and theme sub screens.
	/// </summary>
	private void shop_screen_banner_delayed_show(GameUIManager.PanelScreenTypes screen_we_switched_to)
	{
		if (screen_we_switched_to == GameUIManager.PanelScreenTypes.ShopSubScreen || screen_we_switched_to == GameUIManager.PanelScreenTypes.ThemeSubScreen)
		{
			AdSystem.show_banner();
		}
	}
	
	/// <summary>
	/// Hides the banner on entering the puzzle screen.
	/// </summary>
	private void puzzle_screen_banner_hide(GameUIManager.PanelScreenTypes screen_we_switched_to)
	{
		if (screen_we_switched_to == GameUIManager.PanelScreenTypes.PuzzleScreen)
		{
			AdSystem.hide_banner();
		}
	}
	
	/// <summary>
	/// Hides the banner again when a sub screen over the puzzle screen closes (sub screen None), so
	/// returning to a puzzle leaves no banner.
	/// </summary>
	private void sub_screen_dismissal_banner_hide(GameUIManager.PanelScreenTypes main_screen_type, GameUIManager.PanelScreenTypes sub_screen_type)
	{
		if (main_screen_type == GameUIManager.PanelScreenTypes.PuzzleScreen && sub_screen_type == GameUIManager.PanelScreenTypes.None)
		{
			AdSystem.hide_banner();
		}
	}
}
