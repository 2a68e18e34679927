// Stand-in for Unity's cameras, colliders, physics and screen (not the engine): plain values; there is
// no physics world, so a raycast hits nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float depth;
		public int cullingMask = -1;

		/// <summary>Every enabled camera on an active object.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Object found in FindObjectsOfType(typeof(Camera)))
				{
					if (((Camera)found).enabled)
					{
						cameras.Add((Camera)found);
					}
				}
				return cameras.ToArray();
			}
		}

		public float pixelWidth { get { return Screen.width; } }
		public float pixelHeight { get { return Screen.height; } }

		/// <summary>
		/// This ignores the camera and gives a ray from (x, y, -100) straight along forward,
		/// whereas Unity projects the screen point through the camera.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -100.0f), Vector3.forward); }

		/// <summary>
		/// Gives the point back unchanged, unlike Unity, which applies the camera's projection.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}

	public class Collider : Component
	{
		[SerializeField] internal bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }

		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layer_mask)
		{
			hit = new RaycastHit();
			// This stub always reports no hit and leaves hit at its default, whereas Unity tests
			// the ray against the scene's colliders.
			return false;
		}
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
	}

	/// <summary>A portrait phone screen of 640 x 1136.</summary>
	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}
}
