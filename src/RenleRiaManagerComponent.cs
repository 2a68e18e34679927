using System;
using System.Globalization;
using RenleRia;
using RenleRia.Utility;
using UnityEngine;

/// <summary>
/// Runs RenleRia.Manager on the object it is added to, and takes the native plugin's messages.
/// </summary>
public class RenleRiaManagerComponent : MonoBehaviour
{
	void Awake()
	{
		Manager.Instance.attach(gameObject);
	}

	void Update()
	{
		Manager.Instance.update();
	}

	void OnApplicationQuit()
	{
		RenleRia.Leaderboards.Leaderboards.Instance.save_leaderboards();
	}

	// Messages from the native plugin

	void http_call_finished(string call_id)
	{
		Manager.Instance.http_call_finished(Int32.Parse(call_id), true);
	}

	void http_call_failed(string call_id)
	{
		Manager.Instance.http_call_finished(Int32.Parse(call_id), false);
	}

	/// <summary>
	/// The speed in kbit/s (-1 when the test failed), broadcast as SystemInfoUtils.get_network_speed
	/// waits for it.
	/// </summary>
	void speed_test_done(string kilobits_per_second)
	{
		KVOCentral.broadcast_message(Manager.Instance.AttachedGameObject, SystemInfoUtils.SPEED_TEST_DONE, Double.Parse(kilobits_per_second, CultureInfo.InvariantCulture));
	}
}
