// Stand-in for NGUI's UICamera (not NGUI): there is no raycast. The host names the object a tap or a
// drag reaches (tap, drag), and force_input takes the object nearest the point; the object gets
// NGUI's messages OnPress, OnClick, OnDrag and OnDrop. Carries the project's own edits
// s_input_receieved_event and force_input.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		Always,
		BasedOnDelta,
	}

	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject pressed;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	public static MouseOrTouch currentTouch;
	public static Camera currentCamera;
	/// <summary>Set on a press: the pressed object's collider, and the touch point at its depth.</summary>
	public static RaycastHit lastHit;

	/// <summary>
	/// Project's own edit: raised with the touch after each press (false) and each release (true).
	/// </summary>
	public static event Action<MouseOrTouch, bool> s_input_receieved_event;

	/// <summary>The first enabled UICamera whose camera draws this layer.</summary>
	public static UICamera FindCameraForLayer(int layer)
	{
		foreach (Object found in FindObjectsOfType(typeof(UICamera)))
		{
			UICamera ui_camera = (UICamera)found;
			Camera camera = ui_camera.camera;
			if (ui_camera.enabled && camera != null && (camera.cullingMask & (1 << layer)) != 0)
			{
				return ui_camera;
			}
		}
		return null;
	}

	/// <summary>
	/// Project's own edit: a tap at a screen point. With no raycast, it reaches the active object
	/// with an enabled collider whose position (x, y) is nearest the point; a screen point and a
	/// world position are the same here (Camera.WorldToScreenPoint returns the position).
	/// </summary>
	public void force_input(Vector2 position)
	{
		GameObject nearest = null;
		float nearest_distance = float.MaxValue;
		foreach (Object found in FindObjectsOfType(typeof(Collider)))
		{
			Collider collider = (Collider)found;
			if (!collider || !collider.enabled)
			{
				continue;
			}
			Vector3 at = collider.transform.position;
			float distance = (at.x - position.x) * (at.x - position.x) + (at.y - position.y) * (at.y - position.y);
			if (distance < nearest_distance)
			{
				nearest = collider.gameObject;
				nearest_distance = distance;
			}
		}
		if (nearest == null)
		{
			Debug.LogWarning("UICamera.force_input: nothing takes input at " + position);
			return;
		}
		press(nearest, position, camera);
		release(nearest);
		nearest.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Stand-in only (the host's tap): OnPress(true), OnPress(false) and OnClick to the object, at
	/// its position, if it has an enabled collider.
	/// </summary>
	public static void tap(GameObject target)
	{
		if (!takes_input(target))
		{
			return;
		}
		press(target, target.transform.position, find_camera());
		release(target);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Stand-in only (the host's drag): OnPress(true) on the source, two OnDrag steps that move the
	/// touch from the source's position to the target's, OnDrop(source) on the target if it has an
	/// enabled collider, then OnPress(false) on the source. A drag is never a click.
	/// </summary>
	public static void drag(GameObject source, GameObject target)
	{
		if (!takes_input(source))
		{
			return;
		}
		Vector2 from = source.transform.position;
		Vector2 to = target.transform.position;
		Vector2 step = (to - from) / 2.0f;
		press(source, from, find_camera());
		currentTouch.pos = from + step;
		source.SendMessage("OnDrag", step, SendMessageOptions.DontRequireReceiver);
		currentTouch.pos = to;
		source.SendMessage("OnDrag", step, SendMessageOptions.DontRequireReceiver);
		if (takes_input(target))
		{
			target.SendMessage("OnDrop", source, SendMessageOptions.DontRequireReceiver);
		}
		release(source);
	}

	private static bool takes_input(GameObject target)
	{
		if (target != null && target.activeInHierarchy)
		{
			foreach (Collider collider in target.GetComponents<Collider>())
			{
				if (collider.enabled)
				{
					return true;
				}
			}
		}
		Debug.LogWarning("UICamera: " + (target == null ? "nothing" : target.name) + " has no enabled collider, so no input reaches it");
		return false;
	}

	/// <summary>The camera of the first UICamera, else the first camera.</summary>
	private static Camera find_camera()
	{
		foreach (Object found in FindObjectsOfType(typeof(UICamera)))
		{
			Camera camera = ((UICamera)found).camera;
			if (camera != null)
			{
				return camera;
			}
		}
		Camera[] cameras = Camera.allCameras;
		return cameras.Length > 0 ? cameras[0] : null;
	}

	private static void press(GameObject target, Vector2 position, Camera camera)
	{
		currentCamera = camera;
		currentTouch = new MouseOrTouch();
		currentTouch.pos = position;
		currentTouch.pressed = target;
		RaycastHit hit = new RaycastHit();
		hit.point = new Vector3(position.x, position.y, target.transform.position.z);
		hit.collider = target.GetComponent<Collider>();
		lastHit = hit;
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		if (s_input_receieved_event != null)
		{
			s_input_receieved_event(currentTouch, false);
		}
	}

	private static void release(GameObject target)
	{
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (s_input_receieved_event != null)
		{
			s_input_receieved_event(currentTouch, true);
		}
	}
}
