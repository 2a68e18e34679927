using System;
using UnityEngine;

/// <summary>
/// Whether the device can reach the internet, from Application.internetReachability. The first
/// subscription to OnConnectedEvent creates the GameObject "NetworkStateManager", kept across scene
/// loads, whose component checks the state every frame.
/// </summary>
public class NetworkStateManager : MonoBehaviour
{
	private static NetworkStateManager s_instance;
	private static Action<bool> s_connected_event;
	private static bool s_was_connected;

	public static bool isConnected
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	/// <summary>
	/// Raised with the new state in the first frame after the connection comes or goes.
	/// </summary>
	public static event Action<bool> OnConnectedEvent
	{
		add { create_instance(); s_connected_event += value; }
		remove { s_connected_event -= value; }
	}

	private static void create_instance()
	{
		if (s_instance == null)
		{
			s_was_connected = isConnected;
			GameObject network_object = new GameObject("NetworkStateManager");
			DontDestroyOnLoad(network_object);
			s_instance = network_object.AddComponent<NetworkStateManager>();
		}
	}

	private void Update()
	{
		bool connected = isConnected;
		if (connected != s_was_connected)
		{
			s_was_connected = connected;
			if (s_connected_event != null)
			{
				s_connected_event(connected);
			}
		}
	}
}
