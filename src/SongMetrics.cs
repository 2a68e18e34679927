/*
 * Sends gameplay and monetization analytics. In non-debug builds Start subscribes listeners to
 * power, puzzle, purchase, ad, offerwall, hint, theme, reward and promotion events. Each listener
 * packs its event into a MetricEventData (event name and category, plus optionally action, label,
 * integer value and a string dictionary) and passes it to Metrics.track_event. Purchase prices go
 * out as RevenueEventData. Many listeners attach the current puzzle solution under a key chosen by
 * which game is running.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SongMetrics : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
		// Debug builds skip every subscription, so they send no metrics at all.
		if (Debug.isDebugBuild)
		{
			return;
		}
		
		// power events
		PowerBase.s_power_used += power_used_listener;
		
		// puzzle events
		PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_listener;
		PuzzleGroupManager.s_puzzle_incorrect_event	+= puzzle_incorrect_listener;
		PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed_listener;
		PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked_listener;
		PuzzleGroup.s_puzzle_group_made_platinum += puzzle_group_made_platinum_listener;
		
		// monetization events
		IAPManager.Instance.on_purchase_initiated_event 	+= purchase_initiated_listener;
		IAPManager.Instance.on_purchase_successful_event  	+= purchase_successful_listener;
		IAPManager.Instance.on_purchase_failed_event		+= purchase_failed_listener;
		SongAdLogic.s_on_ad_opened_event 					+= flurry_on_ad_opened_listener;
		SongAdLogic.s_on_coins_earned_event 				+= flurry_coins_earned_listener;
		// Prices arrive here as floats and are reported separately as revenue in
		// monetization_event_listener.
		PurchaseUX.s_purchase_complete_with_price			+= monetization_event_listener;
		PopupPlatinumComplete.s_platinum_retry_event		+= platinum_retry_listener;
		InternalCrossPromoPopUp.s_internal_cross_promo_action	+= internal_cross_promo_action_listener;
		PopupSpecialIAP.s_popup_shown_event					+= new_buyer_iap_popup_shown;
		UISpecialPuzzleGroupSelectButton.s_button_pressed_event	+= setlist_button_clicked_listener;
		
		// offerwall
		TapjoyManager.s_offerwall_shown_event				+= offerwall_button_pressed_listener;
		TapjoyManager.s_coins_received_event 				+= offer_completed_listener;
		
		// hint events
		PopupHint.s_hint_shown_event						+= hint_displayed_listener;
		PopupHint.s_hint_performed_desired_action_event		+= hint_performed_desired_actions_listener;
		
		// theme events
		ThemeManager.s_theme_purchased_event				+= theme_purchased_listener;

        // reward notification
        RewardNotification.s_reward_notification_awarded += reward_notification_awarded_listener;
		
		PopupTheme.s_popup_theme_iap_clicked_event += single_theme_iap_purchase_button_clicked_listener;
    }
	
	/// <summary>
	/// Dictionary key for the current solution: "SongName" when the running game is SONG,
	/// "MovieName" otherwise, so one set of listeners serves both games.
	/// </summary>
	string PuzzleSolutionType
	{
		get
		{
			if (PuzzleMain.CurrentGame == GameId.SONG)
			{
				return "SongName";
			}
			
			return "MovieName";
		}
	}

    // ###########################################################
    // Metric Action Handlers
    void power_used_listener(PowerBase power)
    {
        

        // A power type named P costing 30 coins produces event "P_Used", action "P" and value 30.
        string event_name = power.power_type.ToString() + "_Used";
        string category = "Powers";
        string action = power.power_type.ToString();
        int event_value = power.currency_cost;

		
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // Each listener builds a fresh dictionary with a single entry, so Add never meets a
        // duplicate key.
        dict.Add(PuzzleSolutionType, PuzzleGroupManager.Instance.CurrentPuzzleSolution);
        MetricEventData data = new MetricEventData(event_name, category, action, event_value, dict);
        Metrics.track_event(data);
    }
    void puzzle_completed_listener(PuzzleGroup puzzle_group)
    {
        // Returns without sending when the group or its current puzzle is missing, since the
        // names, solution and time all come from them.
        if (puzzle_group == null || puzzle_group.CurrentPuzzle == null)
		{
			return;
		}
		
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add(PuzzleSolutionType, puzzle_group.CurrentPuzzle.PuzzleSolution);
		dict.Add("isPlatinum", puzzle_group.IsPlatinumMode.ToString());

        // Label prefix: "Premium" for special packs, "Group" otherwise.
        string group_typename = puzzle_group.IsSpecialPack ? "Premium" : "Group";

        // Example: special pack 7, puzzle index 3 gives event "Puzzle03_Guessed" with label
        // "Premium07" and value 1. "00" pads to two digits, so 12 stays "12".
        MetricEventData guessed_data = new MetricEventData("Puzzle" + puzzle_group.CurrentPuzzleIndex.ToString("00") + "_" + "Guessed", "Puzzles", "SuccessRate", group_typename + "" + puzzle_group.PuzzleGroupIdentifier.ToString("00"), 1, dict);
        
        Metrics.track_event(guessed_data);

		
        // Solve time rounded to the nearest whole number, for example 12.6 to 13; this uses the
        // same event prefix and label as the guess event.
        MetricEventData solved_data = new MetricEventData("Puzzle" + puzzle_group.CurrentPuzzleIndex.ToString("00") + "_" + "Solved", "Puzzles", "ElapsedTime", group_typename + "" + puzzle_group.PuzzleGroupIdentifier.ToString("00"), Mathf.RoundToInt(puzzle_group.CurrentPuzzle.PuzzleTime), dict);


        Metrics.track_event(solved_data);
    }
    void puzzle_incorrect_listener(PuzzleGroup puzzle_group)
    {
        if (puzzle_group == null || puzzle_group.CurrentPuzzle == null)
		{
			return;
		}
		
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add(PuzzleSolutionType, puzzle_group.CurrentPuzzle.PuzzleSolution);

        // Same event name and label as a correct guess, but value 0, so SuccessRate receives 1 for
        // right and 0 for wrong.
        MetricEventData guessed_data = new MetricEventData(
			"Puzzle" + puzzle_group.CurrentPuzzleIndex.ToString("00") + "_Guessed", 
			"Puzzles", 
			"SuccessRate", 
			(puzzle_group.IsSpecialPack ? "Premium" : "Group") + puzzle_group.PuzzleGroupIdentifier.ToString("00"), 
			0, 
			dict);

        Metrics.track_event(guessed_data);
    }
    void puzzle_group_completed_listener(PuzzleGroup puzzle_group)
    {
        if (puzzle_group == null)
		{
			return;
		}

        // No padding here: special pack 7 gives "Premium7_Completed" and normal group 7 gives
        // "7_Completed".
        MetricEventData event_data = new MetricEventData(
            (puzzle_group.IsSpecialPack ? "Premium" : String.Empty) + puzzle_group.PuzzleGroupIdentifier.ToString() + "_Completed",
            "PuzzleGroups",
            "GroupCompleted",
            puzzle_group.IsPlatinumMode ? Mathf.RoundToInt(puzzle_group.CurrentPlatinumTime) : 0,
			new Dictionary<string, string>() { { "isPlatinum", puzzle_group.IsPlatinumMode.ToString() } }); // value is the platinum time for "platinum" mode. 0 for normal mode.
        
        Metrics.track_event(event_data);
    }
    void puzzle_group_unlocked_listener(PuzzleGroup puzzle_group)
    {
        if (puzzle_group == null)
		{
			return;
		}

        // Same naming as completion, e.g. "Premium7_Unlocked".
        MetricEventData event_data = new MetricEventData((puzzle_group.IsSpecialPack ? "Premium" : String.Empty) + puzzle_group.PuzzleGroupIdentifier + "_Unlocked", "PuzzleGroups", "GroupUnlocked", puzzle_group.PuzzleGroupUnlockCost); // value is the cost
        Metrics.track_event(event_data);
    }
    void puzzle_group_made_platinum_listener(PuzzleGroup puzzle_group)
    {
        if (puzzle_group == null)
		{
			return;
		}

        // Sent without a value or dictionary.
        MetricEventData event_data = new MetricEventData((puzzle_group.IsSpecialPack ? "Premium" : String.Empty) + puzzle_group.PuzzleGroupIdentifier + "_Platinum", "PuzzleGroups", "PlatinumStarted");
        Metrics.track_event(event_data);
    }
    void purchase_initiated_listener(string product_id)
    {
        // The product id becomes the event name, e.g. id X yields "X_Initiated".
        string event_name = product_id + "_Initiated";
        string category = "Monetization";

        Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add(PuzzleSolutionType, PuzzleGroupManager.Instance.CurrentPuzzleSolution);

        MetricEventData data = new MetricEventData(event_name, category, dict);
        Metrics.track_event(data);
    }
    void purchase_successful_listener(IAPOffer offer)
    {
        // Uses the offer's OfferID, e.g. "X_PurchaseSuccessful".
        string event_name = offer.OfferID + "_PurchaseSuccessful";
        string category = "Monetization";

        Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add(PuzzleSolutionType, PuzzleGroupManager.Instance.CurrentPuzzleSolution);

        MetricEventData data = new MetricEventData(event_name, category, dict);
        Metrics.track_event(data);
    }
    void purchase_failed_listener(string error)
    {
        // Fixed event name regardless of the error text received.
        string event_name = "PurchaseFailed";
        string category = "Monetization";

        Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add(PuzzleSolutionType, PuzzleGroupManager.Instance.CurrentPuzzleSolution);

        MetricEventData data = new MetricEventData(event_name, category, dict);
        Metrics.track_event(data);
    }
    void flurry_on_ad_opened_listener()
    {

        // Counts presses only; no value is attached.
        MetricEventData data = new MetricEventData("VideoAdButton_Pressed", "Monetization", "VideoAd");
        Metrics.track_event(data);
    }
    void flurry_coins_earned_listener(int coins_earned)
    {

        // The coins awarded for the completed video become the event value.
        MetricEventData data = new MetricEventData("VideoAd_Completed", "Monetization", "VideoAd", coins_earned);
        Metrics.track_event(data);
    }
    void monetization_event_listener(float price)
    {

        // Converts to whole cents by flooring: 1.50 gives 150, and 2.345 gives 234.
        RevenueEventData data = new RevenueEventData(Mathf.FloorToInt(price * 100));
        Metrics.track_event(data);
    }
    void offerwall_button_pressed_listener()
    {
        string event_name = "OfferWallButton_Pressed";
        string category = "Monetization";
        string action = "OfferWall";
        Dictionary<string, string> dict = new Dictionary<string, string>();
 
        // The provider is fixed to Tapjoy, matching the offerwall events subscribed in Start.
        dict.Add("OfferWallProvider", "Tapjoy");

        MetricEventData data = new MetricEventData(event_name, category, action, dict);
        Metrics.track_event(data);
    }
    void offer_completed_listener(int coins_received)
    {
        string event_name = "Offer_Completed";
        string category = "Monetization";
        string action = "OfferWall";
        // Coins received from the completed offer become the value.
        int event_value = coins_received;

    
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("OfferWallProvider", "Tapjoy");

        MetricEventData data = new MetricEventData(event_name, category, action, event_value, dict);
        Metrics.track_event(data);
    }
    void hint_displayed_listener(PopupHint.HintType hint_type)
    {
        // Event name built from the hint type, e.g. type H gives "H_Displayed".
        string event_name = hint_type.ToString() + "_Displayed";
        string category = "Hints";
        string action = "HintDisplayed";

        Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add(PuzzleSolutionType, PuzzleGroupManager.Instance.CurrentPuzzleSolution);

        MetricEventData data = new MetricEventData(event_name, category, action, dict);
        Metrics.track_event(data);
    }
    void hint_performed_desired_actions_listener(PopupHint.HintType hint_type, bool did_perform_desired_action)
    {
        string event_name = hint_type.ToString() + "_Action";
        string category = "Hints";
        string action = "HintActions";
		// The bool becomes 1 when the desired action was taken and 0 otherwise.
		int value = did_perform_desired_action ? 1 : 0;

        Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add(PuzzleSolutionType, PuzzleGroupManager.Instance.CurrentPuzzleSolution);

        MetricEventData data = new MetricEventData(event_name, category, action, value, dict);
        Metrics.track_event(data);
    }
    void theme_purchased_listener(Theme theme)
    {
        // A null theme sends nothing, since name and price come from it.
        if (theme == null)
		{
			return;
		}
		
        string event_name = "Theme_Purchased";
        string category = "Themes";
        // The theme's price is the event value, with its name in the dictionary.
        int value = theme.Price;

        Dictionary<string,string> dict = new Dictionary<string, string>();
        dict.Add("ThemeName", theme.Name);

        MetricEventData data = new MetricEventData(event_name, category, value, dict);
        Metrics.track_event(data);
    }
    void reward_notification_awarded_listener(int reward_amount)
    {
        // Sent as name, category and reward amount, with no action.
        MetricEventData data = new MetricEventData("NotificationRewardReceived", "Reward Notification", reward_amount);
        Metrics.track_event(data);
    }
    void platinum_retry_listener(PuzzleGroup puzzle_group, int coins_spent)
    {
        // Event name comes from the group's name property, not PuzzleGroupIdentifier as in the
        // other group events.
        string event_name = puzzle_group.name + "_Retried";

        MetricEventData data = new MetricEventData(event_name, "PuzzleGroups", "GroupRetried", coins_spent);
        Metrics.track_event(data);
    }
    void internal_cross_promo_action_listener(string event_name, string promoted_game_name)
    {
        // The caller supplies the event name; the promoted game goes in the dictionary.
        string category = "Monetization";
        string action = "CrossPromo";
        string promoted_game_key = "Promotional Game";

        Dictionary<string,string> dict = new Dictionary<string,string>();
        dict.Add(promoted_game_key, promoted_game_name);

        MetricEventData data = new MetricEventData(event_name, category, action, dict);
        Metrics.track_event(data);
    }
    void new_buyer_iap_popup_shown(string event_name)
    {
        // The event name comes from the popup, with "Special IAP" as the label.
        MetricEventData data = new MetricEventData(event_name, "Monetization", "Advertisement", "Special IAP");
        Metrics.track_event(data);
    }
    void setlist_button_clicked_listener()
    {
        // Counts presses of the premium content button; no value is attached.
        MetricEventData data = new MetricEventData("Setlist_Button_Pressed", "Monetization", "Premium Content Button");
        Metrics.track_event(data);
    }
	void single_theme_iap_purchase_button_clicked_listener(string popup_name, string theme_name)
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("ThemeName", theme_name);
		
		// The popup name is the label and the theme name goes in the dictionary.
		Metrics.track_event(new MetricEventData("ThemePurchaseButtonPressed", "Monetization", "PurchaseThemeButton", popup_name, data));
	}
}
