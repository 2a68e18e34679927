// Stand-in for Tapjoy's Unity plugin (not the vendor's plugin; there is no Tapjoy server): the connect
// succeeds, the user has 0 tap points unless a test awards some with award_tap_points(), and the offer
// wall opens (recorded and logged) and is closed again the next frame, with no offer done. Answers
// arrive next frame on the main thread.
using System;
using UnityEngine;

public enum TapjoyViewType
{
	OffersView
}

public static class TapjoyPlugin
{
	private static int s_tap_points = 0;
	private static int s_offer_walls_shown = 0;

	public static event Action connectCallSucceeded;
	public static event Action<int> getTapPointsSucceeded;
	public static event Action<int> spendTapPointsSucceeded;
	public static event Action spendTapPointsFailed;
	public static event Action<TapjoyViewType> viewClosed;
#pragma warning disable CS0067 // the game listens; the connect, the points query and the offer wall never fail here
	public static event Action connectCallFailed;
	public static event Action getTapPointsFailed;
	public static event Action showOffersFailed;
#pragma warning restore CS0067

	/// <summary>
	/// Stand-in only: the user earns these tap points; the game sees them at its next GetTapPoints.
	/// </summary>
	public static void award_tap_points(int points) { s_tap_points += points; }

	/// <summary>
	/// Stand-in only: how many times the offer wall was opened.
	/// </summary>
	public static int offer_walls_shown() { return s_offer_walls_shown; }

	public static void RequestTapjoyConnect(string app_id, string secret_key)
	{
		PlayerLoop.post(() =>
		{
			if (connectCallSucceeded != null)
			{
				connectCallSucceeded();
			}
		});
	}

	public static void GetTapPoints()
	{
		int points = s_tap_points;
		PlayerLoop.post(() =>
		{
			if (getTapPointsSucceeded != null)
			{
				getTapPointsSucceeded(points);
			}
		});
	}

	/// <summary>
	/// Spends the points if the user has that many (spendTapPointsSucceeded with the points left),
	/// otherwise spendTapPointsFailed.
	/// </summary>
	public static void SpendTapPoints(int points)
	{
		if (points > s_tap_points)
		{
			PlayerLoop.post(() =>
			{
				if (spendTapPointsFailed != null)
				{
					spendTapPointsFailed();
				}
			});
			return;
		}
		s_tap_points -= points;
		int remaining = s_tap_points;
		PlayerLoop.post(() =>
		{
			if (spendTapPointsSucceeded != null)
			{
				spendTapPointsSucceeded(remaining);
			}
		});
	}

	public static void ShowOffers()
	{
		s_offer_walls_shown++;
		Debug.Log("Tapjoy stand-in: the offer wall opens");
		PlayerLoop.post(() =>
		{
			Debug.Log("Tapjoy stand-in: the offer wall closes");
			if (viewClosed != null)
			{
				viewClosed(TapjoyViewType.OffersView);
			}
		});
	}
}
