// Stand-in for UnityEngine.Object (not the engine): names, the destroyed-equals-null rule, Destroy,
// Instantiate, FindObjectOfType and DontDestroyOnLoad, as Unity documents them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_next_instance_id = 1;

		private readonly int m_instance_id = s_next_instance_id++;
		private string m_name = string.Empty;
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		internal static bool is_alive(Object obj) { return (object)obj != null && !obj.m_destroyed; }

		/// <summary>
		/// A destroyed object compares equal to null and converts to false, as in Unity.
		/// </summary>
		public static implicit operator bool(Object obj) { return is_alive(obj); }

		public static bool operator ==(Object a, Object b)
		{
			bool a_alive = is_alive(a);
			bool b_alive = is_alive(b);
			if (!a_alive || !b_alive)
			{
				return a_alive == b_alive;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (other as Object);
		}

		public override int GetHashCode() { return m_instance_id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>
		/// Objects in the scene go at the end of the frame (or after t seconds); anything else at once.
		/// </summary>
		public static void Destroy(Object obj, float t = 0.0f)
		{
			if (!is_alive(obj))
			{
				return;
			}
			if (obj is GameObject || obj is Component)
			{
				PlayerLoop.schedule_destroy(obj, t);
			}
			else
			{
				// Anything that is neither a GameObject nor a Component counts as destroyed at
				// once here, whereas Unity always delays actual destruction until after the
				// current Update loop.
				obj.m_destroyed = true;
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!is_alive(obj))
			{
				return;
			}
			if (obj is GameObject || obj is Component)
			{
				PlayerLoop.destroy_now(obj);
			}
			else
			{
				obj.m_destroyed = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			if (!is_alive(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			return Cloner.instantiate(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform transform = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
			if (transform != null)
			{
				transform.position = position;
				transform.rotation = rotation;
			}
			return copy;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject game_object = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (is_alive(game_object))
			{
				game_object.transform.root.gameObject.m_dont_destroy_on_load = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		/// <summary>
		/// Only objects active in the scene are found, as in Unity.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject game_object in PlayerLoop.live_objects())
			{
				if (!game_object.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(game_object))
				{
					found.Add(game_object);
				}
				foreach (Component component in game_object.m_components)
				{
					if (type.IsInstanceOfType(component))
					{
						found.Add(component);
					}
				}
			}
			return found.ToArray();
		}
	}
}
