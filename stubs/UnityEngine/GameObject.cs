// Stand-in for UnityEngine.GameObject (not the engine): components, activity, tags, Find and the
// SendMessage/BroadcastMessage messages, with Unity's life cycle run by PlayerLoop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public sealed class GameObject : Object
	{
		/// <summary>
		/// The tags defined in this project's tag manager.
		/// </summary>
		internal static readonly HashSet<string> s_known_tags = new HashSet<string>
		{
			"Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController", "Keep Off",
		};

		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_active_self = true;
		internal bool m_is_asset;
		internal bool m_dont_destroy_on_load;
		private string m_tag = "Untagged";

		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool is_asset)
		{
			this.name = name;
			m_is_asset = is_asset;
			m_transform = new Transform();
			m_transform.m_game_object = this;
			m_components.Add(m_transform);
			if (!is_asset)
			{
				PlayerLoop.register(this);
			}
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_active_self; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_is_asset || m_destroyed || !m_active_self)
				{
					return false;
				}
				Transform parent = m_transform.m_parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public string tag
		{
			get { return m_tag; }
			set
			{
				if (!s_known_tags.Contains(value))
				{
					throw new UnityException("Tag: " + value + " is not defined.");
				}
				m_tag = value;
			}
		}

		/// <summary>
		/// Compares without checking the tag name: an undefined tag gives false silently here,
		/// while Unity logs a "tag is not defined" error.
		/// </summary>
		public bool CompareTag(string tag) { return m_tag == tag; }

		public void SetActive(bool value)
		{
			if (m_active_self == value)
			{
				return;
			}
			bool was_active = activeInHierarchy;
			m_active_self = value;
			if (was_active != activeInHierarchy)
			{
				PlayerLoop.propagate_activity(this, !was_active);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component component = attach_component(type);
			if (activeInHierarchy)
			{
				PlayerLoop.activate_component(component);
			}
			return component;
		}

		/// <summary>
		/// Adds a component without running its life cycle; the loader and Instantiate run it once
		/// the whole tree is built.
		/// </summary>
		internal Component attach_component(Type type)
		{
			if (type == typeof(Transform))
			{
				return m_transform;
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.m_game_object = this;
			m_components.Add(component);
			if (!m_is_asset && component is MonoBehaviour)
			{
				PlayerLoop.register((MonoBehaviour)component);
			}
			return component;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (type.IsInstanceOfType(component) && is_alive(component))
				{
					return component;
				}
			}
			return null;
		}

		public Component GetComponent(string type_name)
		{
			foreach (Component component in m_components)
			{
				if (component.GetType().Name == type_name && is_alive(component))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			collect(this, typeof(T), found, false, false);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool include_inactive)
		{
			T[] found = GetComponentsInChildren<T>(include_inactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool include_inactive)
		{
			List<T> found = new List<T>();
			collect(this, typeof(T), found, true, include_inactive);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform current = m_transform; current != null; current = current.m_parent)
			{
				if (!current.gameObject.activeInHierarchy && !m_is_asset)
				{
					continue;
				}
				T component = current.gameObject.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
			}
			return default(T);
		}

		private static void collect<T>(GameObject game_object, Type type, List<T> found, bool recurse, bool include_inactive)
		{
			if (recurse && !include_inactive && !game_object.m_is_asset && !game_object.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in game_object.m_components)
			{
				if (type.IsInstanceOfType(component) && is_alive(component))
				{
					found.Add((T)(object)component);
				}
			}
			if (recurse)
			{
				foreach (Transform child in game_object.m_transform.m_children.ToArray())
				{
					if (include_inactive || child.gameObject.m_active_self)
					{
						collect(child.gameObject, type, found, true, include_inactive);
					}
				}
			}
		}

		/// <summary>
		/// Finds an active object by name, or by path from a root ("Root/Child").
		/// </summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string root_name = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in PlayerLoop.live_objects())
				{
					if (root.m_transform.m_parent != null || root.name != root_name)
					{
						continue;
					}
					Transform found = slash < 0 ? root.m_transform : root.m_transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
				return null;
			}
			foreach (GameObject game_object in PlayerLoop.live_objects())
			{
				if (game_object.name == name && game_object.activeInHierarchy)
				{
					return game_object;
				}
			}
			return null;
		}

		public void SendMessage(string method_name) { SendMessage(method_name, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string method_name, object value) { SendMessage(method_name, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string method_name, SendMessageOptions options) { SendMessage(method_name, null, options); }

		/// <summary>
		/// Calls the method on every script of this object, as Unity does; inactive objects get nothing.
		/// </summary>
		public void SendMessage(string method_name, object value, SendMessageOptions options)
		{
			bool received = activeInHierarchy && PlayerLoop.send_message(this, method_name, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + method_name + " has no receiver!");
			}
		}

		public void BroadcastMessage(string method_name) { BroadcastMessage(method_name, null, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string method_name, object value) { BroadcastMessage(method_name, value, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string method_name, object value, SendMessageOptions options)
		{
			bool received = broadcast(this, method_name, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + method_name + " has no receiver!");
			}
		}

		private static bool broadcast(GameObject game_object, string method_name, object value)
		{
			if (!game_object.activeInHierarchy)
			{
				return false;
			}
			bool received = PlayerLoop.send_message(game_object, method_name, value);
			foreach (Transform child in game_object.m_transform.m_children.ToArray())
			{
				received |= broadcast(child.gameObject, method_name, value);
			}
			return received;
		}
	}
}
