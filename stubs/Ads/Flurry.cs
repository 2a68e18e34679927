// Stand-in for the Prime31 Flurry plugin for Android (not the vendor's plugin): no ad is ever filled,
// so a fetch answers spaceDidFailToReceiveAdEvent. Only a test's fill_next_fetch() gives the next fetch
// an ad, and complete_next_video() makes the next full-screen ad shown a watched video. Answers arrive
// next frame on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum FlurryAdPlacement
{
	BannerTop,
	FullScreen
}

public static class FlurryAndroid
{
	private static bool s_fill_next_fetch = false;
	private static bool s_complete_next_video = false;
	private static HashSet<string> s_filled = new HashSet<string>();

	/// <summary>
	/// Stand-in only: the next fetchAdsForSpace gets an ad (spaceDidReceiveAdEvent), which displayAd
	/// then shows.
	/// </summary>
	public static void fill_next_fetch() { s_fill_next_fetch = true; }

	/// <summary>
	/// Stand-in only: the next full-screen ad shown is watched to the end: after onAdOpenedEvent it
	/// raises onVideoCompletedEvent, then onAdClosedEvent.
	/// </summary>
	public static void complete_next_video() { s_complete_next_video = true; }

	public static void onStartSession(string api_key, bool enable_ads, bool enable_test_ads)
	{
	}

	public static void onEndSession()
	{
	}

	public static void fetchAdsForSpace(string space, FlurryAdPlacement placement)
	{
		if (!s_fill_next_fetch)
		{
			PlayerLoop.post(() => FlurryAndroidManager.space_did_fail_to_receive_ad(space));
			return;
		}
		s_fill_next_fetch = false;
		s_filled.Add(space);
		PlayerLoop.post(() => FlurryAndroidManager.space_did_receive_ad(space));
	}

	/// <summary>
	/// A space with no ad answers spaceDidFailToReceiveAdEvent. A banner just shows. A full-screen ad is
	/// used up: it opens next frame and closes the frame after, its video completed first if a test
	/// asked for that.
	/// </summary>
	public static void displayAd(string space, FlurryAdPlacement placement, long timeout_milliseconds)
	{
		if (!s_filled.Contains(space))
		{
			PlayerLoop.post(() => FlurryAndroidManager.space_did_fail_to_receive_ad(space));
			return;
		}
		if (placement != FlurryAdPlacement.FullScreen)
		{
			return;
		}
		s_filled.Remove(space);
		bool completed = s_complete_next_video;
		s_complete_next_video = false;
		Debug.Log("Flurry stand-in: showing the ad of " + space + (completed ? ", watched to the end" : ""));
		PlayerLoop.post(() =>
		{
			FlurryAndroidManager.ad_opened(space);
			PlayerLoop.post(() =>
			{
				if (completed)
				{
					FlurryAndroidManager.video_completed(space);
				}
				FlurryAndroidManager.ad_closed(space);
			});
		});
	}

	public static void removeAd(string space)
	{
		s_filled.Remove(space);
	}
}

public static class FlurryAndroidManager
{
	public static event Action<string> spaceDidReceiveAdEvent;
	public static event Action<string> spaceDidFailToReceiveAdEvent;
	public static event Action<string> onAdOpenedEvent;
	public static event Action<string> onAdClosedEvent;
	public static event Action<string> onVideoCompletedEvent;
#pragma warning disable CS0067 // the game listens; nobody clicks an ad or leaves the game here, and nothing fails to render
	public static event Action<string> onAdClickedEvent;
	public static event Action<string> onApplicationExitEvent;
	public static event Action<string> onRenderFailedEvent;
#pragma warning restore CS0067

	internal static void space_did_receive_ad(string space)
	{
		if (spaceDidReceiveAdEvent != null)
		{
			spaceDidReceiveAdEvent(space);
		}
	}

	internal static void space_did_fail_to_receive_ad(string space)
	{
		if (spaceDidFailToReceiveAdEvent != null)
		{
			spaceDidFailToReceiveAdEvent(space);
		}
	}

	internal static void ad_opened(string space)
	{
		if (onAdOpenedEvent != null)
		{
			onAdOpenedEvent(space);
		}
	}

	internal static void ad_closed(string space)
	{
		if (onAdClosedEvent != null)
		{
			onAdClosedEvent(space);
		}
	}

	internal static void video_completed(string space)
	{
		if (onVideoCompletedEvent != null)
		{
			onVideoCompletedEvent(space);
		}
	}
}
