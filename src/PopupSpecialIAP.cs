using UnityEngine;
using System;
using System.Collections.Generic;

public class PopupSpecialIAP : PopupBase {
	public enum PopupPlacement {
		GameStart,
		PuzzleGroupComplete
	}
	
	private const string TIMES_AD_POPUP_SHOWN = "SpecialIAP::TimesPopupShown";
	private const string TIMES_WAIT_POPUP_SHOWN = "SpecialIAP::TimesPopupShownWait";
	private const string TIMES_BUY_THEMES_SHOWN = "SpecialIAP::TimesBuyThemesWait";
	private const string TIMES_NEW_BUYER_SHOWN = "SpecialIAP::TimesNewBuyerWait";
	private const string TIMES_UNLOCK_SETLISTS_SHOWN = "SpecialIAP::TimesUnlockSetlists";
	private const string LAST_TIME_POPUP_SHOWN = "SpecialIAP::LastTimePopupShown";
	/// <summary>
	/// Upper limit on how many times each offer may be shown; each offer has its own counter.
	/// </summary>
	private const int MAX_TIME_TO_SHOW_POPUP = 3;
	
	/// <summary>
	/// The parent gameobject used to display information about Ad Remover.
	/// </summary>
	[SerializeField]
	private GameObject m_ad_remover_display = null;
	/// <summary>
	/// The parent gameobject used to display information about the Wait Remover.
	/// </summary>
	[SerializeField]
	private GameObject m_wait_remover_display = null;
	/// <summary>
	/// The parent go used to display information about the themes package.
	/// </summary>
	[SerializeField]
	private GameObject m_purchase_themes_display = null;
	
	/// <summary>
	/// The parent go used to display information about the new buyer package.
	/// </summary>
	[SerializeField]
	private GameObject m_new_buyer_display = null;
	
	/// <summary>
	/// The parent go used to display information about unlocking all setlists.
	/// </summary>
	[SerializeField]
	private GameObject m_unlock_all_setlists_display = null;
	
	/// <summary>
	/// Reference to the purchase ux object on the popup.
	/// </summary>
	[SerializeField]
	private PurchaseUX m_purchase_ux = null;
	
	/// <summary>
	/// The price labels used to display the IAP prices.
	/// </summary>
	[SerializeField]
	private UILabel[] m_price_labels = null;
	
	private static IAPOffer s_iap_offer = null;
	
	/// <summary>
	/// For analytics. This event gets fired when the popup displays with 
	/// where it was shown.
	/// </summary>
	public static System.Action<string> s_popup_shown_event = null;
	
	/// <summary>
	/// Dictionary to use to map the name of the IAP offer to the price field.
	/// </summary>
	private static readonly Dictionary<string, int> IAP_TO_PRICE_LABEL_MAPPINGS = 
		new Dictionary<string, int>() {
			{ "Ad Disabler", 0 },
			{ "Wait Disabler", 1 }, 
			{ "Wait Disabler2", 1 }, 
			{ "Wait Disabler3", 1 }, 
			{ "Wait Disabler4", 1 }, 
			{ "Buy Themes", 2 }, 
			{ "New Buyer", 3 },
			{ "Unlock Premium Setlists a", 4 },
			{ "Unlock Premium Setlists b", 4 },
			{ "Unlock Premium Setlists c", 4 }
		};
	
	/// <param name="offer"></param>
	public static void set_debug_iap_offer(IAPOffer offer) {
		// Has no effect outside debug builds.
		if (UnityEngine.Debug.isDebugBuild) {
			s_iap_offer = offer;
		}
	}
		
	/// <param name="placement"></param>
	public static bool can_show_popup(PopupPlacement placement) {	
		// Only show popup after having the player play for a day.
		if (PuzzleMain.TimeSinceFirstLaunch.TotalDays < 1) {
			return false;
		}
		
		// Offers appear only once the PuzzlesAndClues tutorial no longer needs showing.
		if (TutorialManager.need_to_show_tutorial(TutorialManager.TutorialTipCategories.PuzzlesAndClues) == false) {
			int times_ad_shown = PlayerPrefs.GetInt(TIMES_AD_POPUP_SHOWN, 0);;

			// New buyer is only available at game start so we need to prioritize it.
			if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz && 
				(PlayerPrefs.GetInt(TIMES_NEW_BUYER_SHOWN, 0) < MAX_TIME_TO_SHOW_POPUP) &&
				PuzzleMain.NewBuyerIAPAvailable) {
				// While the new-buyer offer is still eligible, no other offer is checked; at any
				// other placement the method returns false.
				if (PuzzleMain.NewBuyerIAPPopupPlacement == placement) {
					s_iap_offer = IAPIDs.IAPNewBuyerIAP;
					return is_time_to_show();
				}
			} else {
				// Ad Disabler pops up at both game start and when the user completes all puzzle in a group.
				if (times_ad_shown < MAX_TIME_TO_SHOW_POPUP &&
				!(AdSystem4Pics.is_ad_disabler_purchased()) &&
				placement == PopupPlacement.GameStart) {
					s_iap_offer = IAPIDs.IAPAdDisabler;
					return is_time_to_show();
				} else if (PlayerPrefs.GetInt(TIMES_WAIT_POPUP_SHOWN, 0) < MAX_TIME_TO_SHOW_POPUP && 
					!(PuzzleMain.is_wait_disabler_purchased()) && 
					PuzzleGroupManager.PuzzleGroupsCompleted > 0 &&
					placement == PopupPlacement.GameStart) {
					// The branches are checked in priority order: ad remover, wait remover (only
					// after at least one completed group), themes, then setlists.
					s_iap_offer = PurchaseUX.retrieve_correct_case_wait_iap();
					
					return is_time_to_show();
				} else if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz && 
					(PlayerPrefs.GetInt(TIMES_BUY_THEMES_SHOWN, 0) < MAX_TIME_TO_SHOW_POPUP) && 
					!ThemeManager.are_all_themes_purchased() &&
					placement == PopupPlacement.GameStart) {		
					s_iap_offer = IAPIDs.IAPBuyAllThemes;
					return is_time_to_show();
				} else if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz && 
					(PlayerPrefs.GetInt(TIMES_UNLOCK_SETLISTS_SHOWN, 0) < MAX_TIME_TO_SHOW_POPUP) && 
					!IAPOfferUnlockPremiumSetlists.HasPurchased &&
					placement == PopupPlacement.GameStart) {
					s_iap_offer = PurchaseUX.retrieve_correct_case_unlock_all_setlists_iap();
					
					return is_time_to_show();
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Retrieves how many times the popup for a given offer 
	/// has been shown for analytics purposes.
	/// </summary>
	public static int get_times_popup_shown(IAPOffer iap_offer) {
		string pref_key = string.Empty;
		
		if (iap_offer == IAPIDs.IAPAdDisabler) {
			pref_key = TIMES_AD_POPUP_SHOWN;
		} else if (iap_offer == PurchaseUX.retrieve_correct_case_wait_iap()) {
			pref_key = TIMES_WAIT_POPUP_SHOWN;
		} else if (iap_offer == IAPIDs.IAPNewBuyerIAP) {
			pref_key = TIMES_NEW_BUYER_SHOWN;
		} else if (iap_offer != null && iap_offer == PurchaseUX.retrieve_correct_case_unlock_all_setlists_iap()) {
			pref_key = TIMES_UNLOCK_SETLISTS_SHOWN;
		} else {
			pref_key = TIMES_BUY_THEMES_SHOWN;
		}
		
		return PlayerPrefs.GetInt(pref_key, 0);
	}
	
	private static bool is_time_to_show() {		
		// A popup of any kind is shown at most once a day. If no date has been saved,
		// DateTime.MinValue counts as long ago.
		return (TimeUtility.get_date_from_key(LAST_TIME_POPUP_SHOWN, DateTime.MinValue).AddDays(1) < DateTime.Now &&
			s_iap_offer != null);
	}
	
	/// <param name="offer"></param>
	private void purchase_successful(IAPOffer offer) {	
		dismiss();
	}
	
	private void fill_in_price_information() {		
		// Fill in price from IAP information
		string price_string = s_iap_offer.Price;
		// Throws if the offer name is not in the mapping.
		m_price_labels[IAP_TO_PRICE_LABEL_MAPPINGS[s_iap_offer.Name]].text = price_string + "!";
	}
	
	protected override void on_show_start() {			
		m_purchase_ux.init(s_iap_offer);
		
		fill_in_price_information();
		
		// Setup events
		IAPManager.Instance.on_purchase_successful_event += purchase_successful;
		
		// pause the platinum timer
		if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode) {
			PuzzleGroupManager.Instance.stop_platinum_timer();
		}
		
		// Hide ads
		if (!(AdSystem4Pics.is_ad_disabler_purchased())) {
			AdSystem.hide_banner();
		}
	}
	
	protected override void on_show_end() {
		if (s_iap_offer != null) {
			// Turn on and off specific GO based on the value of the current iap popup
			NGUITools.SetActive(m_ad_remover_display, s_iap_offer == IAPIDs.IAPAdDisabler);
			NGUITools.SetActive(m_wait_remover_display, s_iap_offer == PurchaseUX.retrieve_correct_case_wait_iap());
			
			if (m_purchase_themes_display != null) {
				NGUITools.SetActive(m_purchase_themes_display, s_iap_offer == IAPIDs.IAPBuyAllThemes);
			}
			
			if (m_new_buyer_display != null) {
				NGUITools.SetActive(m_new_buyer_display, s_iap_offer == IAPIDs.IAPNewBuyerIAP);
			}

			IAPOffer unlock_all_setlist = PurchaseUX.retrieve_correct_case_unlock_all_setlists_iap();
			if (m_unlock_all_setlists_display != null) {
				NGUITools.SetActive(m_unlock_all_setlists_display, unlock_all_setlist != null && s_iap_offer == unlock_all_setlist);
			}

			// Keeps track of the last time this popup was shown.
			TimeUtility.save_date_with_key(LAST_TIME_POPUP_SHOWN, DateTime.Now);
			
			// Keeps track and save the number of times this popup has been shown.
			string pref_key = string.Empty;
			
			if (s_iap_offer == IAPIDs.IAPAdDisabler) {
				pref_key = TIMES_AD_POPUP_SHOWN;
			} else if (s_iap_offer == PurchaseUX.retrieve_correct_case_wait_iap()) {
				pref_key = TIMES_WAIT_POPUP_SHOWN;
			} else if (s_iap_offer == IAPIDs.IAPNewBuyerIAP) {
				pref_key = TIMES_NEW_BUYER_SHOWN;
			} else if (unlock_all_setlist != null && s_iap_offer == unlock_all_setlist) {
				pref_key = TIMES_UNLOCK_SETLISTS_SHOWN;
			} else {
				pref_key = TIMES_BUY_THEMES_SHOWN;
			}
			
			int amount = PlayerPrefs.GetInt(pref_key, 0);
			// The pre-increment stores count+1, for example 2 becomes 3, which reaches
			// MAX_TIME_TO_SHOW_POPUP and stops that offer.
			PlayerPrefs.SetInt(pref_key, ++amount);
			
			if (s_popup_shown_event != null) {
				s_popup_shown_event(s_iap_offer.Name + "_Displayed");
			}
		} else {
			// Without an offer the popup closes itself, but on_show_start has already used
			// s_iap_offer before this point.
			dismiss();
		}
	}
	
	protected override void on_dismiss_start() {
		IAPManager.Instance.on_purchase_successful_event -= purchase_successful;
	}
	
	protected override void on_dismiss_end() {
		// resume the platinum timer
		if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode) {
			PuzzleGroupManager.Instance.start_platinum_timer();
		}
		// Show ads
		if (!(AdSystem4Pics.is_ad_disabler_purchased()) && GameUIManager.MainScreen.gameObject.activeInHierarchy) {
			AdSystem.show_banner();
		}
	}
}
