/*
 * Connects to the Tapjoy plugin, turns any Tapjoy point balance into in-game currency and shows
 * the Tapjoy offer wall. Instance creates the singleton on first use, and init subscribes the
 * plugin callbacks and the app-resume event before it requests the connection. A successful
 * connect marks the manager initialized and asks for points. Each positive balance is spent in
 * full, and each successful spend credits the stored balance to PowerManager and raises
 * s_coins_received_event. Resuming the app asks for points again once connected.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TapjoyManager : MonoBehaviour
{
	private static TapjoyManager s_instance = null;

	public static TapjoyManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = UnityHelper.instantiate_singleton<TapjoyManager>(PluginPrefabReferences.TapjoyManager, string.Empty, 5);
				s_instance.init();
			}
			return s_instance;
		}
	}

	private void init()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// On Android, attaches the current thread to the Java VM before the plugin calls that
			// follow.
			AndroidJNI.AttachCurrentThread();
		}
		TapjoyPlugin.connectCallFailed += on_connect_call_failed;
		TapjoyPlugin.connectCallSucceeded += on_connect_call_succeeded;
		TapjoyPlugin.getTapPointsFailed += on_get_tap_points_failed;
		TapjoyPlugin.getTapPointsSucceeded += on_get_tap_points_succeeded;
		TapjoyPlugin.spendTapPointsFailed += on_spend_tap_points_failed;
		TapjoyPlugin.spendTapPointsSucceeded += on_spend_tap_points_succeeded;
		TapjoyPlugin.viewClosed += on_offerwall_closed;
		TapjoyPlugin.showOffersFailed += on_show_offers_failed; 
		SessionManager.OnApplicationResumeEvent += on_application_resume;
		this.init_tapjoy();
	}
	
	private void init_tapjoy()
	{
		TapjoyPlugin.RequestTapjoyConnect(AppIDs.TapjoyID, AppIDs.TapjoySecretKey);
	}

	private void on_connect_call_failed()
	{
		Debug.LogWarning("failed to connect to Tapjoy!");
	}

	private void on_connect_call_succeeded()
	{
		Debug.Log("connected to Tapjoy successfully!");
		s_is_initialized = true;
		TapjoyPlugin.GetTapPoints();
	}

	private void on_get_tap_points_failed()
	{
		Debug.LogWarning("failed to get tap points!");
	}

	private void on_get_tap_points_succeeded(int current_user_points)
	{
		m_tap_points_balance = current_user_points;
		// Points are spent immediately; for example, a balance of 25 issues SpendTapPoints(25),
		// and the 25 is credited only when that spend succeeds.
		if (current_user_points > 0)
		{
			TapjoyPlugin.SpendTapPoints(current_user_points);
		}
	}

	private void get_tap_points()
	{
		if (s_is_initialized)
		{
			TapjoyPlugin.GetTapPoints();
		}
	}
	
	private IEnumerator get_tap_points_after_delay(float seconds)
	{
		m_is_get_tap_points_coroutine_active = true;
		yield return new WaitForSeconds(seconds);
		get_tap_points();
		m_is_get_tap_points_coroutine_active = false;
	}

	private void on_spend_tap_points_failed()
	{
		Debug.LogWarning("failed to spend tap points!");
	}

	private void on_spend_tap_points_succeeded(int user_points_remaining)
	{
		if (PowerManager.Instance != null)
		{
			// Credits m_tap_points_balance, which is the amount that was asked to be spent, not
			// user_points_remaining.
			PowerManager.Instance.change_currency_amount(m_tap_points_balance, false, false);

			if (s_coins_received_event != null)
			{
				s_coins_received_event(m_tap_points_balance);
			}
		}
		else
		{
			Debug.LogError("PowerManager.Instance is null!");
		}
		
		// Any remaining points are spent in turn, so the cycle repeats until the remaining balance
		// is 0.
		m_tap_points_balance = user_points_remaining;
		if (user_points_remaining > 0)
		{
			TapjoyPlugin.SpendTapPoints(user_points_remaining);
		}
	}

	private static bool s_is_initialized;
	private int m_tap_points_balance;
	private bool m_is_offerwall_showing;
	private bool m_is_get_tap_points_coroutine_active;
	private const float TIME_TO_WAIT_BEFORE_GET_TAP_POINTS = 4f;

	public static event System.Action s_offerwall_shown_event;
	public static event System.Action s_offerwall_closed_event;
	public static event System.Action s_offerwall_failed_to_show_event;
	public static event System.Action<int> s_coins_received_event;
	
	public void show_tapjoy_offerwall()
	{
		if(GameUIManager.Instance.is_internet_available() == false)
		{
			GameUIManager.Instance.show_no_internet_dialog();
			return;
		}
		// Blocks a second show until on_offerwall_closed or on_show_offers_failed clears the flag.
		if (m_is_offerwall_showing == true)
		{
			return;
		}
		m_is_offerwall_showing = true;
		if (s_offerwall_shown_event != null)
		{
			s_offerwall_shown_event();
		}
		TapjoyPlugin.ShowOffers();
	}
	
	private void on_offerwall_closed(TapjoyViewType view_type)
	{
		// Only closing the offers view resets the flag and raises the closed event; other view
		// types are ignored.
		if (view_type == TapjoyViewType.OffersView)
		{
			if (s_offerwall_closed_event != null)
			{
				s_offerwall_closed_event();
			}
			m_is_offerwall_showing = false;
		}
	}

	private void on_show_offers_failed()
	{
		Debug.LogWarning("Tapjoy ShowOffers failed!");
		if (s_offerwall_failed_to_show_event != null)
		{
			s_offerwall_failed_to_show_event();
		}
		m_is_offerwall_showing = false;
	}

	private void on_application_resume(bool unused)
	{
		get_tap_points();
	}
}
