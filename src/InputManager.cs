/*
 * Lazily created singleton that, in every LateUpdate, collects the current touches plus an
 * optional simulated one. It lets each registered input layer veto the frame, then raycasts each
 * touch through the scene cameras and sends the whole list to subscribers. The instance is found
 * or created on a GameObject kept across scene loads, on first access. Subscribing to
 * OnTouchResultEvent counts as first access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour
{
	private const float RAY_CAST_DISTANCE = 100.0f;
	private const string INPUT_MANAGER_NAME = "InputManager";

	private List<IInputLayer> m_input_layers = new List<IInputLayer>();		// Sorted by time added, most recent first

	private static InputManager s_instance = null;
	/// <summary>
	/// Static add and remove forward to the instance's private event, creating the instance if
	/// needed.
	/// </summary>
	public static event System.Action<List<TouchResult>> OnTouchResultEvent
	{
		add { Instance.on_touch_result_event += value; }
		remove { Instance.on_touch_result_event -= value; }
	}
	private event System.Action<List<TouchResult>> on_touch_result_event;

	private static InputManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject manager_object = GameObject.Find(INPUT_MANAGER_NAME);
				if (manager_object == null)
				{
					manager_object = new GameObject(INPUT_MANAGER_NAME);
				}
				s_instance = manager_object.GetComponent<InputManager>();
				if (s_instance == null)
				{
					s_instance = manager_object.AddComponent<InputManager>();
				}
				GameObject.DontDestroyOnLoad(manager_object);
			}
			return s_instance;
		}
	}

	public static void add_input_layer(IInputLayer layer)
	{
		if (!Instance.m_input_layers.Contains(layer))
		{
			Instance.m_input_layers.Add(layer);
		}
	}

	public static void remove_input_layer(IInputLayer layer)
	{
		Instance.m_input_layers.Remove(layer);
	}

	public static bool contains_input_layer(IInputLayer layer)
	{
		return Instance.m_input_layers.Contains(layer);
	}

	/// <summary>
	/// Runs the full pipeline immediately instead of waiting for LateUpdate. The simulated touch is
	/// appended after the real ones with the next index, e.g. index 2 when two fingers are down.
	/// </summary>
	public static void simulate_touch(Vector2 position, TouchPhase phase)
	{
		TouchResult simulated_touch = new TouchResult();
		simulated_touch.ScreenTouchPosition = position;
		simulated_touch.Phase = phase;
		simulated_touch.TouchIndex = 0;
		Instance.process_input(simulated_touch);
	}

	private void LateUpdate()
	{
		process_input();
	}

	private void process_input(TouchResult simulated_touch = null)
	{
		int touch_count = get_touch_count();
		if (touch_count == 0 && simulated_touch == null)
		{
			return;
		}

		List<TouchResult> all_touch_results = new List<TouchResult>();
		for (int touch_ndx = 0; touch_ndx < touch_count; ++touch_ndx)
		{
			TouchResult result = new TouchResult();
			result.TouchIndex = touch_ndx;
			result.Phase = get_touch_phase(touch_ndx);
			result.ScreenTouchPosition = get_touch_position(touch_ndx);
			all_touch_results.Add(result);
		}

		if (simulated_touch != null)
		{
			simulated_touch.TouchIndex = touch_count;
			all_touch_results.Add(simulated_touch);
		}

		// Layers are asked in list order. The first one returning false ends the frame: no
		// raycasts run and subscribers receive nothing.
		foreach (IInputLayer layer in m_input_layers)
		{
			if (!layer.should_continue_processing(all_touch_results))
			{
				return;
			}
		}

		// Raycasting is skipped entirely when nobody subscribes.
		if (on_touch_result_event == null)
		{
			return;
		}

		foreach (TouchResult touch_result in all_touch_results)
		{
			// Cameras are visited in Camera.allCameras order, and one is cast from only if its
			// depth exceeds the depth of the last hit. A later hit therefore replaces an earlier
			// one, and same-depth cameras after a hit are skipped. With cameras at depth 0 then 1
			// that both hit, the depth-1 hit wins. In the order 1 then 0, the depth-0 camera is
			// never tried.
			float raycast_depth = float.MinValue;
			foreach (Camera camera_to_raycast in Camera.allCameras)
			{
				if (camera_to_raycast.depth == raycast_depth)
				{
					// already detected a hit on this depth
					continue;
				}

				if (camera_to_raycast.depth > raycast_depth)
				{
					Ray ray_to_cast = camera_to_raycast.ScreenPointToRay(touch_result.ScreenTouchPosition);
					RaycastHit hit;

					if (Physics.Raycast(ray_to_cast, out hit, RAY_CAST_DISTANCE, camera_to_raycast.cullingMask))
					{
						raycast_depth = camera_to_raycast.depth;
						touch_result.RaycastCamera = camera_to_raycast;
						touch_result.RaycastIntersectionPosition = hit.point;
						touch_result.TouchedObject = hit.collider.gameObject;
					}
				}
			}
		}

		on_touch_result_event(all_touch_results);
	}

	private Vector2 get_touch_position(int touch_index = 0)
	{
		return Input.GetTouch(touch_index).position;
	}

	private TouchPhase get_touch_phase(int touch_index = 0)
	{
		return Input.GetTouch(touch_index).phase;
	}

	private int get_touch_count()
	{
		return Input.touchCount;
	}
}
