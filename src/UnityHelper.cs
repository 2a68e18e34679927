using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Helpers shared across the game: values that differ between Songz and Moviez, singleton objects
/// made from prefabs, parenting, switching objects on and off by tag, index checks, files and debug
/// output.
/// </summary>
public static class UnityHelper
{
	/// <summary>
	/// The Songz value when PuzzleMain.CurrentGame is Songz, otherwise the Moviez value.
	/// </summary>
	public static T game_dependent_value<T>(T songz_value, T moviez_value)
	{
		return PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz ? songz_value : moviez_value;
	}

	/// <summary>
	/// Returns the active T already in the scene when there is one. Otherwise instantiates the
	/// prefab, named name (the prefab's name when name is empty), and returns the T found on the new
	/// object or on its children down to search_depth levels below it (0: the object only). With no
	/// prefab a new object named name (T's class name when empty) is created with T added.
	/// </summary>
	public static T instantiate_singleton<T>(GameObject prefab, string name = "", int search_depth = 0) where T : Component
	{
		T existing = Object.FindObjectOfType<T>();
		if (existing != null)
		{
			return existing;
		}

		if (prefab == null)
		{
			GameObject new_object = new GameObject(string.IsNullOrEmpty(name) ? typeof(T).Name : name);
			return new_object.AddComponent<T>();
		}

		GameObject instance = (GameObject)Object.Instantiate(prefab);
		instance.name = string.IsNullOrEmpty(name) ? prefab.name : name;
		return find_component<T>(instance.transform, search_depth);
	}

	private static T find_component<T>(Transform transform, int depth) where T : Component
	{
		T component = transform.GetComponent<T>();
		if (component != null || depth <= 0)
		{
			return component;
		}
		foreach (Transform child in transform)
		{
			component = find_component<T>(child, depth - 1);
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Puts child under parent (at the scene root when parent is null). With keep_local_transform the
	/// child keeps its local position, rotation and scale, now relative to the new parent; otherwise
	/// they are reset to zero, no rotation and one, as for a new child.
	/// </summary>
	public static void add_child_to_parent(GameObject child, GameObject parent, bool keep_local_transform = false)
	{
		Transform child_transform = child.transform;
		child_transform.SetParent(parent != null ? parent.transform : null, false);
		if (!keep_local_transform)
		{
			child_transform.localPosition = Vector3.zero;
			child_transform.localRotation = Quaternion.identity;
			child_transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Tags the object active_tag when switching it on and inactive_tag when switching it off, so a
	/// later set_active_ignoring_tag on a parent keeps an object tagged off inactive.
	/// </summary>
	public static void set_active_and_tag(GameObject game_object, bool active, string active_tag, string inactive_tag)
	{
		game_object.tag = active ? active_tag : inactive_tag;
		game_object.SetActive(active);
	}

	/// <summary>
	/// Switches the object and all its descendants on, except any object tagged tag_to_ignore: it and
	/// everything below it are left as they are.
	/// </summary>
	public static void set_active_ignoring_tag(GameObject game_object, string tag_to_ignore)
	{
		if (game_object.CompareTag(tag_to_ignore))
		{
			return;
		}
		game_object.SetActive(true);
		foreach (Transform child in game_object.transform)
		{
			set_active_ignoring_tag(child.gameObject, tag_to_ignore);
		}
	}

	/// <summary>
	/// Of two alternative sets of objects, keeps the first and destroys the GameObjects of the second,
	/// except those that are also in the first set.
	/// </summary>
	public static void destroy_other_set_of_monobehaviours<T>(T[] set_to_keep, T[] set_to_destroy) where T : MonoBehaviour
	{
		foreach (T behaviour in set_to_destroy)
		{
			if (behaviour != null && Array.IndexOf(set_to_keep, behaviour) < 0)
			{
				Object.Destroy(behaviour.gameObject);
			}
		}
	}

	/// <summary>
	/// Whether index is an index of the array or list; false for a null one.
	/// </summary>
	public static bool ValidIndex<T>(ICollection<T> collection, int index)
	{
		return collection != null && index >= 0 && index < collection.Count;
	}

	/// <summary>
	/// Logs the calling class and method followed by the given values.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void debug_output_function_info(params object[] info)
	{
		Debug.Log(function_info(new StackFrame(1).GetMethod(), info));
	}

	/// <summary>
	/// As debug_output_function_info, but only in debug builds.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void debug_output_function_info_only_debug(params object[] info)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(function_info(new StackFrame(1).GetMethod(), info));
		}
	}

	private static string function_info(MethodBase method, object[] info)
	{
		string function = method == null ? "?" : (method.DeclaringType == null ? "" : method.DeclaringType.Name + "::") + method.Name + "()";
		return info == null || info.Length == 0 ? function : function + " " + string.Join(", ", info);
	}

	public static void clear_stringbuilder(StringBuilder string_builder)
	{
		string_builder.Length = 0;
	}

	/// <summary>
	/// The file's bytes, or null when it is missing or cannot be read.
	/// </summary>
	public static byte[] load_file(string path)
	{
		try
		{
			return File.ReadAllBytes(path);
		}
		catch (IOException)
		{
			return null;
		}
	}

	/// <summary>
	/// Writes the bytes to the file, replacing it if it exists.
	/// </summary>
	public static void save_file(string path, byte[] data)
	{
		File.WriteAllBytes(path, data);
	}

	/// <summary>
	/// Deletes the file; nothing happens when it does not exist.
	/// </summary>
	public static void delete_file(string path)
	{
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	/// <summary>
	/// A texture that image data could not be loaded into is the engine's 8x8 error image.
	/// </summary>
	public static bool is_error_texture(Texture2D texture)
	{
		return texture.width == 8 && texture.height == 8;
	}

	/// <summary>
	/// Whether the device runs exactly this OS version, as SystemInfo.operatingSystem names it on
	/// Android: "Android OS 4.4.2 / API-19" runs version "4.4.2".
	/// </summary>
	public static bool is_os_version_equal_to_this_version(string version)
	{
		return SystemInfo.operatingSystem.StartsWith("Android OS " + version + " ", StringComparison.Ordinal);
	}
}
