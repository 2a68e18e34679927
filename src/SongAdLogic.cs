using UnityEngine;
using System;


/// <summary>
/// Song ad logic.
/// </summary>
public class SongAdLogic
{
    public const int COINS_REWARDED_PER_VIDEO_AD = 10;

	public static event Action s_on_ad_opened_event;
	public static event Action<int> s_on_coins_earned_event;

	/// <summary>
    /// Initializes the event listeners in SongAdLogic.
    /// NOTE: WE NEED THIS BECAUSE IN THREADED CODE, THE QUESTION OF INITIALIZATION ORDER CAN BE AN ISSUE.
	/// </summary>
	public static void initialize()
	{
		// Called once after the ad system exists; calling it again would attach the handlers twice
		// and pay coins twice per video.
		FlurryAdapter.OnVideoCompletedEvent += on_video_completed;
		FlurryAdapter.OnVideoOrInterstitialFailedToLoadEvent += on_video_failed_to_load;
	}

    public static void on_free_coins_button_click()
    {
        UnityHelper.debug_output_function_info();
		if (!GameUIManager.Instance.is_internet_available())
		{
			GameUIManager.Instance.show_no_internet_dialog();
			return;
		}
        show_tapjoy();
    }

    public static void show_tapjoy()
    {
        if (TapjoyManager.Instance != null)
        {
            TapjoyManager.Instance.show_tapjoy_offerwall();
        }
    }

	public static void show_video()
	{
		AdSystem.show_interstitial("FlurryVideo");
		if (s_on_ad_opened_event != null)
		{
			s_on_ad_opened_event();
		}
	}

	private static void on_video_completed(string adSpace)
	{
		UnityHelper.debug_output_function_info_only_debug(adSpace);
		// No coins are given and no event is raised if the power manager is not present.
		if (PowerManager.Instance == null) { return; }

		// Output the amount given by the video
		PowerManager.Instance.change_currency_amount(COINS_REWARDED_PER_VIDEO_AD, false, false);

		if (s_on_coins_earned_event != null)
		{
			s_on_coins_earned_event(COINS_REWARDED_PER_VIDEO_AD);
		}
	}

	private static void on_video_failed_to_load(string adSpace) //adSpace is not used, but we leave it to conform to the callback
	{
        // When a video or interstitial cannot load, the Tapjoy offer wall is shown instead.
        show_tapjoy();
    }
}
