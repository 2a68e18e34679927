// Stand-in for Unity's device services and small helpers (not the engine): the on-screen keyboard
// (typed into by a stand-in-only hook), SystemInfo, Profiler, LayerMask and Plane.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
		PhonePad = 5,
	}

	/// <summary>
	/// Nobody types on its own: the keyboard stays open until type_text gives it its text.
	/// </summary>
	public class TouchScreenKeyboard
	{
		private static TouchScreenKeyboard s_open;
		private static string s_typed;

		private string m_text;
		private bool m_done;

		private TouchScreenKeyboard(string text) { m_text = text; }

		public string text { get { return m_text; } }

		public bool done { get { return m_done; } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboard_type = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string text_placeholder = "")
		{
			TouchScreenKeyboard keyboard = new TouchScreenKeyboard(text);
			s_open = keyboard;
			if (s_typed != null)
			{
				type_text(s_typed);
			}
			return keyboard;
		}

		/// <summary>
		/// Stand-in only: the open keyboard (or else the next one opened) gets this text and is done.
		/// </summary>
		public static void type_text(string text)
		{
			if (s_open == null)
			{
				s_typed = text;
				return;
			}
			s_typed = null;
			s_open.m_text = text;
			s_open.m_done = true;
			s_open = null;
		}
	}

	public static class SystemInfo
	{
		/// <summary>A plain value in the form Unity gives on Android.</summary>
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }

		/// <summary>A made-up id, kept in persistentDataPath, so it stays the same for one data folder.</summary>
		public static string deviceUniqueIdentifier
		{
			get { return stored_id("DeviceUniqueIdentifier.txt", Guid.NewGuid().ToString("N")); }
		}

		/// <summary>
		/// Stand-in only: the id kept in this file of persistentDataPath, written with new_id the first time.
		/// </summary>
		internal static string stored_id(string file_name, string new_id)
		{
			string path = Path.Combine(Application.persistentDataPath, file_name);
			if (!File.Exists(path))
			{
				File.WriteAllText(path, new_id);
			}
			return File.ReadAllText(path).Trim();
		}
	}

	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)GC.GetTotalMemory(false); } }
	}

	/// <summary>Unity's built-in layers plus the project's "Interface" layer (8, the first user layer).</summary>
	public struct LayerMask
	{
		private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "Interface", 8 },
		};

		/// <summary>-1 for a name that is no layer, as in Unity.</summary>
		public static int NameToLayer(string layer_name)
		{
			int layer;
			return s_layers.TryGetValue(layer_name, out layer) ? layer : -1;
		}
	}

	/// <summary>The points p with dot(normal, p) + distance = 0.</summary>
	public struct Plane
	{
		public Vector3 normal { get; set; }
		public float distance { get; set; }

		/// <summary>
		/// True when the ray meets the plane in front of its origin; enter is the distance along the ray
		/// (0 for a ray parallel to the plane).
		/// </summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = ray.direction.x * normal.x + ray.direction.y * normal.y + ray.direction.z * normal.z;
			float to_plane = -(ray.origin.x * normal.x + ray.origin.y * normal.y + ray.origin.z * normal.z) - distance;
			if (Mathf.Approximately(along, 0.0f))
			{
				enter = 0.0f;
				return false;
			}
			enter = to_plane / along;
			return enter > 0.0f;
		}
	}
}
