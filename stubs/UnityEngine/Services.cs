// Stand-in for Unity's services (not the engine): Application, Debug, PlayerPrefs, Resources, Input,
// Screen, TextAsset, ScriptableObject and the script attributes.
// Settings: GAME_DATA_DIR (persistentDataPath), GAME_DEBUG_BUILD=1 (Debug.isDebugBuild).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The type argument is not kept, unlike Unity's attribute, which stores it so that the
		/// required component can be added.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Always false and always Android here, whatever the host is, whereas Unity reports the
		/// editor state and the platform the player actually runs on.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability { get; private set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Stand-in only: a test takes the device off the network or puts it back.</summary>
		public static void set_internet_reachability(NetworkReachability reachability) { internetReachability = reachability; }
		public static int loadedLevel { get { return PlayerLoop.LoadedLevel; } }

		/// <summary>Loads the host's scene at the end of this frame.</summary>
		public static void LoadLevel(int index) { PlayerLoop.request_level(index); }

		/// <summary>Ends the player loop at the end of this frame.</summary>
		public static void Quit() { PlayerLoop.request_quit(); }

		public static void OpenURL(string url)
		{
			// This only logs the URL, whereas Unity opens it in the device's browser.
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>Writes a blank PNG of the screen's size to persistentDataPath/filename.</summary>
		public static void CaptureScreenshot(string filename)
		{
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Png.encode(Screen.width, Screen.height, 3));
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return Environment.GetEnvironmentVariable("GAME_DEBUG_BUILD") == "1"; } }

		public static void Log(object message) { write("", message); }
		public static void Log(object message, Object context) { write("", message); }
		public static void LogWarning(object message) { write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { write("Warning: ", message); }
		public static void LogError(object message) { write("Error: ", message); }
		public static void LogError(object message, Object context) { write("Error: ", message); }
		public static void LogException(Exception exception) { write("Exception: ", exception); }

		/// <summary>Pauses the editor; a player ignores it.</summary>
		public static void Break() { }

		private static void write(string level, object message)
		{
			Console.Error.WriteLine(level + (message == null ? "Null" : message.ToString()));
		}
	}

	/// <summary>
	/// Kept in PlayerPrefs.json in persistentDataPath ({"int":{},"float":{},"string":{}}), read on first
	/// use and written on Save and on quit.
	/// </summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> s_values;
		private static string s_path;

		private static Dictionary<string, object> values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_values == null || s_path != path)
				{
					s_path = path;
					s_values = new Dictionary<string, object>();
					if (File.Exists(path))
					{
						using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
						{
							foreach (JsonProperty kind in document.RootElement.EnumerateObject())
							{
								foreach (JsonProperty entry in kind.Value.EnumerateObject())
								{
									s_values[entry.Name] = kind.Name == "int" ? entry.Value.GetInt32() : kind.Name == "float" ? (object)entry.Value.GetSingle() : entry.Value.GetString();
								}
							}
						}
					}
				}
				return s_values;
			}
		}

		internal static void forget() { s_values = null; s_path = null; }

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int default_value) { object value; return values.TryGetValue(key, out value) && value is int ? (int)value : default_value; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string default_value) { object value; return values.TryGetValue(key, out value) && value is string ? (string)value : default_value; }

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }

		public static void Save()
		{
			if (s_values == null)
			{
				return;
			}
			Dictionary<string, Dictionary<string, object>> kinds = new Dictionary<string, Dictionary<string, object>>
			{
				{ "int", new Dictionary<string, object>() }, { "float", new Dictionary<string, object>() }, { "string", new Dictionary<string, object>() },
			};
			foreach (KeyValuePair<string, object> pair in s_values)
			{
				kinds[pair.Value is int ? "int" : pair.Value is float ? "float" : "string"][pair.Key] = pair.Value;
			}
			File.WriteAllText(s_path, JsonSerializer.Serialize(kinds));
		}
	}

	public class TextAsset : Object
	{
		private readonly string m_text;

		public TextAsset(string text) { m_text = text; }

		public string text { get { return m_text; } }
	}

	public class ScriptableObject : Object
	{
		/// <summary>Awake and OnEnable run as the instance is made, as in Unity.</summary>
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.enable();
			return instance;
		}

		/// <summary>Awake and OnEnable, also for one loaded with its fields set.</summary>
		internal void enable()
		{
			foreach (string message in new[] { "Awake", "OnEnable" })
			{
				System.Reflection.MethodInfo method = PlayerLoop.find_method(GetType(), message);
				if (method != null && method.GetParameters().Length == 0)
				{
					try
					{
						method.Invoke(this, null);
					}
					catch (System.Reflection.TargetInvocationException exception)
					{
						Debug.LogException(exception.InnerException);
					}
				}
			}
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	/// <summary>
	/// Loads from the Resources folder beside the program: "Path.json" is a view (a prefab), ".txt" or
	/// ".json" asked as TextAsset is text, and a missing texture, sound or other asset is a blank
	/// placeholder of the asked type with that name.
	/// </summary>
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		internal static string root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		internal static void forget() { s_loaded.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			Object loaded;
			if (s_loaded.TryGetValue(key, out loaded) && Object.is_alive(loaded))
			{
				return loaded;
			}
			loaded = load_file(Path.Combine(root, path), Path.GetFileName(path), type);
			s_loaded[key] = loaded;
			return loaded;
		}

		private static Object load_file(string file, string name, Type type)
		{
			bool wants_text = type == typeof(TextAsset);
			if (!wants_text && File.Exists(file + ".json") && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject view = ViewLoader.load_view(File.ReadAllText(file + ".json"), name + ".json");
				return type == typeof(Object) || type == typeof(GameObject) ? (Object)view : view.GetComponent(type);
			}
			if (wants_text || type == typeof(Object))
			{
				foreach (string extension in new[] { ".txt", ".json", ".bytes" })
				{
					if (File.Exists(file + extension))
					{
						TextAsset text = new TextAsset(File.ReadAllText(file + extension));
						text.name = name;
						return text;
					}
				}
				return null;
			}
			if (type == typeof(Texture))
			{
				type = typeof(Texture2D);
			}
			if (type.IsAbstract || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				return null;
			}
			// Unity's Resources.Load returns null for an asset that does not exist, whereas this
			// stub makes a blank instance of the asked type instead.
			Object placeholder = (Object)Activator.CreateInstance(type, true);
			placeholder.name = name;
			return placeholder;
		}

		public static Object[] LoadAll(string path, Type type)
		{
			List<Object> found = new List<Object>();
			string folder = Path.Combine(root, path);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					string name = Path.GetFileNameWithoutExtension(file);
					Object loaded = Load(Path.Combine(path, name), type);
					if (loaded != null && !found.Contains(loaded))
					{
						found.Add(loaded);
					}
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// This does nothing and returns nothing, whereas Unity unloads assets that nothing refers
		/// to and returns an AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	public enum KeyCode
	{
		Return = 13,
		Escape = 27,
		Menu = 319,
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	/// <summary>
	/// Fed by the host: a key is up for one frame; a touch begins in one frame and ends in the next.
	/// </summary>
	public static class Input
	{
		private static readonly List<KeyCode> s_queued_keys = new List<KeyCode>();
		private static readonly List<KeyCode> s_keys_up = new List<KeyCode>();
		private static readonly List<Vector2> s_queued_touches = new List<Vector2>();
		private static readonly List<Touch> s_touches = new List<Touch>();

		public static bool GetKeyUp(KeyCode key) { return s_keys_up.Contains(key); }

		public static int touchCount { get { return s_touches.Count; } }

		public static Touch GetTouch(int index) { return s_touches[index]; }

		/// <summary>Stand-in only: the key is released in the next frame.</summary>
		public static void feed_key(KeyCode key) { s_queued_keys.Add(key); }

		/// <summary>Stand-in only: a finger touches this screen point in the next frame and lifts in the one after.</summary>
		public static void feed_touch(Vector2 position) { s_queued_touches.Add(position); }

		internal static void begin_frame()
		{
			s_keys_up.Clear();
			s_keys_up.AddRange(s_queued_keys);
			s_queued_keys.Clear();
			List<Touch> ended = s_touches.FindAll(touch => touch.phase == TouchPhase.Began);
			s_touches.Clear();
			foreach (Touch touch in ended)
			{
				s_touches.Add(new Touch { position = touch.position, phase = TouchPhase.Ended });
			}
			foreach (Vector2 position in s_queued_touches)
			{
				s_touches.Add(new Touch { position = position, phase = TouchPhase.Began });
			}
			s_queued_touches.Clear();
		}

		internal static void clear()
		{
			s_queued_keys.Clear();
			s_keys_up.Clear();
			s_queued_touches.Clear();
			s_touches.Clear();
		}
	}
}
