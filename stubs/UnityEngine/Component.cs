// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (not the engine): coroutines,
// Invoke and the enabled flag, with the life cycle run by PlayerLoop.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Components forward lookups, tags and messages to their game object, while coroutines, Invoke
	/// calls and changes of a Behaviour's enabled flag go to PlayerLoop. A MonoBehaviour also keeps
	/// three life-cycle flags: whether it has been awoken, enabled and started.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_game_object;

		public GameObject gameObject { get { return m_game_object; } }
		public Transform transform { get { return m_game_object == null ? null : m_game_object.m_transform; } }

		public override string name
		{
			get { return m_game_object == null ? base.name : m_game_object.name; }
			set { if (m_game_object == null) { base.name = value; } else { m_game_object.name = value; } }
		}

		public string tag { get { return m_game_object.tag; } set { m_game_object.tag = value; } }

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool CompareTag(string tag) { return m_game_object.CompareTag(tag); }

		public T GetComponent<T>() { return m_game_object.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_game_object.GetComponent(type); }
		public T[] GetComponents<T>() { return m_game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_game_object.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_game_object.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool include_inactive) { return m_game_object.GetComponentsInChildren<T>(include_inactive); }
		public T GetComponentInParent<T>() { return m_game_object.GetComponentInParent<T>(); }

		public void SendMessage(string method_name) { m_game_object.SendMessage(method_name); }
		public void SendMessage(string method_name, object value) { m_game_object.SendMessage(method_name, value); }
		public void SendMessage(string method_name, object value, SendMessageOptions options) { m_game_object.SendMessage(method_name, value, options); }
		public void BroadcastMessage(string method_name) { m_game_object.BroadcastMessage(method_name); }
		public void BroadcastMessage(string method_name, object value) { m_game_object.BroadcastMessage(method_name, value); }
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				PlayerLoop.enabled_changed(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_enable_called;
		internal bool m_started;

		public static void print(object message) { Debug.Log(message); }

		/// <summary>
		/// Runs the routine at once up to its first yield, as Unity does; refused on an inactive object.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return start_routine(routine, null);
		}

		public Coroutine StartCoroutine(string method_name) { return StartCoroutine(method_name, null); }

		public Coroutine StartCoroutine(string method_name, object value)
		{
			MethodInfo method = PlayerLoop.find_method(GetType(), method_name);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + method_name + "' couldn't be started!");
				return null;
			}
			object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { value };
			return start_routine((IEnumerator)method.Invoke(this, arguments), method_name);
		}

		private Coroutine start_routine(IEnumerator routine, string method_name)
		{
			if (routine == null)
			{
				return null;
			}
			if (m_game_object == null || !m_game_object.activeInHierarchy || m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return PlayerLoop.start_coroutine(this, routine, method_name);
		}

		public void StopCoroutine(string method_name) { PlayerLoop.stop_coroutines(this, method_name, null); }
		public void StopCoroutine(IEnumerator routine) { PlayerLoop.stop_coroutines(this, null, routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) { PlayerLoop.stop_coroutines(this, null, routine.m_routine); } }
		public void StopAllCoroutines() { PlayerLoop.stop_coroutines(this, null, null); }

		public void Invoke(string method_name, float time) { PlayerLoop.add_invoke(this, method_name, time); }
		public void CancelInvoke() { PlayerLoop.cancel_invoke(this, null); }
		public void CancelInvoke(string method_name) { PlayerLoop.cancel_invoke(this, method_name); }
	}
}
