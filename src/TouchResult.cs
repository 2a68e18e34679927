/*
 * Per-touch record: InputManager fills the screen fields from input and the raycast fields on a
 * hit. The constructor leaves TouchIndex at -1 and the raycast fields empty until then.
 */
using UnityEngine;

public class TouchResult
{
	public TouchResult()
	{
		this.reset();
	}

	public GameObject TouchedObject { get; set; }
	public Vector3 RaycastIntersectionPosition { get; set; }
	public Camera RaycastCamera { get; set; }

	public Vector2 ScreenTouchPosition { get; set; }
	public TouchPhase Phase { get; set; }
	public int TouchIndex { get; set; }

	private void reset()
	{
		this.TouchedObject = null;
		this.RaycastIntersectionPosition = Vector3.zero;
		this.RaycastCamera = null;

		this.ScreenTouchPosition = Vector2.zero;
		this.Phase = TouchPhase.Stationary;
		this.TouchIndex = -1;
	}
}
