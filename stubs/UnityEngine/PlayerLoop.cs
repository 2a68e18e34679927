// Stand-in only (not in Unity): the player loop that the example and the tests drive. It keeps the
// live objects and runs Unity's life cycle: Awake and OnEnable on activation, Start before the first
// Update, then per frame FixedUpdate, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines,
// destruction and level loads. A frame is 1/30 s of game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		private class Invocation
		{
			public MonoBehaviour m_owner;
			public string m_method_name;
			public double m_due;
		}

		private const double TIME_EPSILON = 1e-6;

		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<Invocation> s_invokes = new List<Invocation>();
		private static readonly List<KeyValuePair<Object, double>> s_destroy_queue = new List<KeyValuePair<Object, double>>();
		private static readonly Dictionary<int, string> s_scene_files = new Dictionary<int, string>();
		private static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
		private static readonly List<Action> s_posted = new List<Action>();
		private static readonly List<Task> s_in_flight = new List<Task>();
		private static int s_pending_level = -1;
		private static int s_loaded_level = -1;
		private static bool s_quit_requested;
		private static bool s_running = true;

		/// <summary>
		/// False once the game has quit (Application.Quit or quit()).
		/// </summary>
		public static bool IsRunning { get { return s_running; } }

		internal static int LoadedLevel { get { return s_loaded_level; } }

		/// <summary>
		/// Names the view file (a list of root objects) that Application.LoadLevel(index) loads.
		/// </summary>
		public static void register_scene(int index, string path) { s_scene_files[index] = path; }

		/// <summary>
		/// Loads scene index now: every object not kept with DontDestroyOnLoad goes, then the scene's
		/// roots are built and woken, and every script hears OnLevelWasLoaded (not for the first scene).
		/// </summary>
		public static void load_level(int index)
		{
			foreach (GameObject game_object in s_objects.ToArray())
			{
				if (Object.is_alive(game_object) && game_object.m_transform.m_parent == null && !game_object.m_dont_destroy_on_load)
				{
					destroy_game_object(game_object);
				}
			}
			bool first_level = s_loaded_level < 0;
			s_loaded_level = index;
			string path = s_scene_files[index];
			ViewLoader.load_scene(File.ReadAllText(path), Path.GetFileName(path));
			if (!first_level)
			{
				send_to_all("OnLevelWasLoaded", index);
			}
		}

		internal static void request_level(int index) { s_pending_level = index; }

		internal static void request_quit() { s_quit_requested = true; }

		public static void run_frame()
		{
			if (!s_running)
			{
				return;
			}
			Time.s_frame_count++;
			// Real time grows by one fixed frame here, not by wall-clock time as Unity's
			// realtimeSinceStartup does.
			Time.s_realtime += Time.FRAME_SECONDS;
			Time.s_frame_watch.Restart();
			// Every frame lasts exactly FRAME_SECONDS scaled by timeScale, whereas Unity measures
			// the real time the frame took.
			Time.s_delta_time = Time.FRAME_SECONDS * Time.timeScale;
			Time.s_time += Time.s_delta_time;
			Input.begin_frame();
			wait_in_flight();
			run_posted();

			run_starts();
			// FixedUpdate runs exactly once per frame here, and not at all while timeScale is
			// zero, whereas Unity runs it on its own fixed timestep, which can be zero, one or
			// several times per frame.
			if (Time.timeScale > 0.0f)
			{
				call_all("FixedUpdate");
				resume_coroutines(Coroutine.WaitKind.FixedUpdate);
			}
			call_all("Update");
			resume_coroutines(Coroutine.WaitKind.NextFrame);
			run_invokes();
			call_all("LateUpdate");
			resume_coroutines(Coroutine.WaitKind.EndOfFrame);
			// Queued destruction happens after the end-of-frame coroutines here, so objects
			// destroyed this frame are still alive while those coroutines run; in Unity,
			// destruction happens before rendering, which is before WaitForEndOfFrame resumes.
			process_destroy_queue();

			if (s_pending_level >= 0)
			{
				int level = s_pending_level;
				s_pending_level = -1;
				load_level(level);
			}
			if (s_quit_requested)
			{
				quit();
			}
		}

		/// <summary>
		/// Runs the frames that make up this many seconds of game time, stopping early if the game quits.
		/// </summary>
		public static void run_seconds(float seconds)
		{
			int frames = (int)Math.Round(seconds / Time.FRAME_SECONDS);
			for (int i = 0; i < frames && s_running; ++i)
			{
				run_frame();
			}
		}

		public static void pause() { send_to_all("OnApplicationPause", true); }

		public static void resume() { send_to_all("OnApplicationPause", false); }

		/// <summary>
		/// Quits as Unity does: OnApplicationQuit to every object, PlayerPrefs saved, then every object
		/// destroyed (OnDisable, OnDestroy), the newest root first.
		/// </summary>
		public static void quit()
		{
			if (!s_running)
			{
				return;
			}
			send_to_all("OnApplicationQuit", null);
			PlayerPrefs.Save();
			GameObject[] objects = s_objects.ToArray();
			Array.Reverse(objects);
			foreach (GameObject game_object in objects)
			{
				if (Object.is_alive(game_object) && game_object.m_transform.m_parent == null)
				{
					destroy_game_object(game_object);
				}
			}
			s_running = false;
		}

		/// <summary>
		/// A fresh start for a test: every object is dropped without messages, PlayerPrefs and loaded
		/// resources are forgotten and time starts again.
		/// </summary>
		public static void reset()
		{
			foreach (GameObject game_object in s_objects)
			{
				game_object.m_destroyed = true;
				foreach (Component component in game_object.m_components)
				{
					component.m_destroyed = true;
				}
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroy_queue.Clear();
			lock (s_posted)
			{
				s_posted.Clear();
			}
			s_pending_level = -1;
			s_loaded_level = -1;
			s_quit_requested = false;
			s_running = true;
			Time.s_time = 0.0;
			Time.s_realtime = 0.0;
			Time.s_realtime_read = 0.0;
			Time.s_frame_watch.Restart();
			Time.s_frame_count = 0;
			Time.timeScale = 1.0f;
			Input.clear();
			PlayerPrefs.forget();
			Resources.forget();
		}

		/// <summary>
		/// Runs the action on the main thread at the start of the next frame, as a plugin's message to
		/// Unity arrives; any thread may post.
		/// </summary>
		internal static void post(Action action)
		{
			lock (s_posted)
			{
				s_posted.Add(action);
			}
		}

		/// <summary>
		/// Work a stand-in started off the main thread (HTTP); the next frame waits for it, so a request
		/// made in one frame has its answer by the next, as on a very fast network.
		/// </summary>
		internal static void track(Task task)
		{
			lock (s_in_flight)
			{
				s_in_flight.Add(task);
			}
		}

		private static void wait_in_flight()
		{
			Task[] tasks;
			lock (s_in_flight)
			{
				tasks = s_in_flight.ToArray();
				s_in_flight.Clear();
			}
			try
			{
				if (tasks.Length > 0 && !Task.WaitAll(tasks, 20000))
				{
					Debug.LogWarning("PlayerLoop: work started off the main thread is still running after 20 s");
				}
			}
			catch (AggregateException exception)
			{
				Debug.LogException(exception.InnerException);
			}
		}

		private static void run_posted()
		{
			Action[] actions;
			lock (s_posted)
			{
				actions = s_posted.ToArray();
				s_posted.Clear();
			}
			foreach (Action action in actions)
			{
				try
				{
					action();
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}

		internal static List<GameObject> live_objects() { return s_objects; }

		internal static void register(GameObject game_object) { s_objects.Add(game_object); }

		internal static void register(MonoBehaviour behaviour) { s_behaviours.Add(behaviour); }

		// ---- life cycle ----

		/// <summary>
		/// The object of this component is active in the hierarchy: Awake once, then OnEnable if enabled.
		/// </summary>
		internal static void activate_component(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null || !Object.is_alive(behaviour))
			{
				return;
			}
			if (!behaviour.m_awoken)
			{
				behaviour.m_awoken = true;
				call(behaviour, "Awake", null, false);
			}
			if (Object.is_alive(behaviour) && behaviour.m_enabled && !behaviour.m_enable_called && behaviour.gameObject.activeInHierarchy)
			{
				behaviour.m_enable_called = true;
				call(behaviour, "OnEnable", null, false);
			}
		}

		private static void deactivate_component(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null)
			{
				return;
			}
			if (behaviour.m_enable_called)
			{
				behaviour.m_enable_called = false;
				call(behaviour, "OnDisable", null, false);
			}
			stop_coroutines(behaviour, null, null);
		}

		/// <summary>
		/// Runs activation or deactivation over a subtree whose activity in the hierarchy changed,
		/// parents before children.
		/// </summary>
		internal static void propagate_activity(GameObject game_object, bool now_active)
		{
			if (game_object.m_is_asset)
			{
				return;
			}
			List<GameObject> order = new List<GameObject>();
			order.Add(game_object);
			foreach (Transform child in game_object.m_transform.m_children.ToArray())
			{
				collect_active_self(child.gameObject, order);
			}
			foreach (GameObject current in order)
			{
				foreach (Component component in current.m_components.ToArray())
				{
					if (now_active && current.activeInHierarchy)
					{
						activate_component(component);
					}
					else if (!now_active && !current.activeInHierarchy)
					{
						deactivate_component(component);
					}
				}
			}
		}

		private static void collect_active_self(GameObject game_object, List<GameObject> order)
		{
			if (!game_object.m_active_self || !Object.is_alive(game_object))
			{
				return;
			}
			order.Add(game_object);
			foreach (Transform child in game_object.m_transform.m_children.ToArray())
			{
				collect_active_self(child.gameObject, order);
			}
		}

		internal static void enabled_changed(Behaviour component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour == null || !behaviour.m_awoken || !Object.is_alive(behaviour) || !behaviour.gameObject.activeInHierarchy)
			{
				return;
			}
			if (behaviour.m_enabled && !behaviour.m_enable_called)
			{
				behaviour.m_enable_called = true;
				call(behaviour, "OnEnable", null, false);
			}
			else if (!behaviour.m_enabled && behaviour.m_enable_called)
			{
				behaviour.m_enable_called = false;
				call(behaviour, "OnDisable", null, false);
			}
		}

		private static bool can_update(MonoBehaviour behaviour)
		{
			return Object.is_alive(behaviour) && behaviour.m_enable_called && behaviour.gameObject.activeInHierarchy;
		}

		private static void run_starts()
		{
			for (int pass = 0; pass < 100; ++pass)
			{
				List<MonoBehaviour> pending = s_behaviours.FindAll(behaviour => !behaviour.m_started && can_update(behaviour));
				if (pending.Count == 0)
				{
					return;
				}
				foreach (MonoBehaviour behaviour in pending)
				{
					if (!behaviour.m_started && can_update(behaviour))
					{
						behaviour.m_started = true;
						call(behaviour, "Start", null, false);
					}
				}
			}
		}

		private static void call_all(string message)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (behaviour.m_started && can_update(behaviour))
				{
					call(behaviour, message, null, false);
				}
			}
		}

		private static void send_to_all(string message, object value)
		{
			foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
			{
				if (Object.is_alive(behaviour) && behaviour.m_awoken && behaviour.gameObject.activeInHierarchy)
				{
					call(behaviour, message, value, value != null);
				}
			}
		}

		// ---- messages ----

		/// <summary>
		/// Finds a method by name on the type or its bases, private ones included; with several, the one
		/// whose parameter count fits the message is taken.
		/// </summary>
		internal static MethodInfo find_method(Type type, string method_name, bool has_argument = false)
		{
			(Type, string, bool) key = (type, method_name, has_argument);
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type current = type; current != null && current != typeof(object) && found == null; current = current.BaseType)
			{
				foreach (MethodInfo method in current.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					int count = method.GetParameters().Length;
					if (method.Name != method_name || count > 1 || method.IsGenericMethodDefinition)
					{
						continue;
					}
					if (found == null || count == (has_argument ? 1 : 0))
					{
						found = method;
					}
				}
			}
			s_methods[key] = found;
			return found;
		}

		/// <summary>
		/// Calls a message on a script; an exception is logged and the game goes on, as in Unity. A
		/// message that returns IEnumerator runs as a coroutine.
		/// </summary>
		internal static bool call(MonoBehaviour behaviour, string method_name, object value, bool has_argument)
		{
			MethodInfo method = find_method(behaviour.GetType(), method_name, has_argument);
			if (method == null)
			{
				return false;
			}
			object[] arguments = null;
			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length == 1)
			{
				Type parameter_type = parameters[0].ParameterType;
				arguments = new object[] { value == null && parameter_type.IsValueType ? Activator.CreateInstance(parameter_type) : value };
			}
			try
			{
				object result = method.Invoke(behaviour, arguments);
				// Any message that returns IEnumerator becomes a coroutine here, including Update,
				// FixedUpdate and LateUpdate, whereas Unity reports an error for those because
				// they cannot be coroutines.
				if (result is IEnumerator && Object.is_alive(behaviour) && behaviour.gameObject.activeInHierarchy)
				{
					start_coroutine(behaviour, (IEnumerator)result, null);
				}
			}
			catch (TargetInvocationException exception)
			{
				Debug.LogException(exception.InnerException);
			}
			return true;
		}

		internal static bool send_message(GameObject game_object, string method_name, object value)
		{
			bool received = false;
			foreach (Component component in game_object.m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (Object.is_alive(behaviour))
				{
					received |= call(behaviour, method_name, value, value != null);
				}
			}
			return received;
		}

		// ---- coroutines ----

		internal static Coroutine start_coroutine(MonoBehaviour owner, IEnumerator routine, string method_name)
		{
			Coroutine coroutine = new Coroutine();
			coroutine.m_owner = owner;
			coroutine.m_routine = routine;
			coroutine.m_method_name = method_name;
			s_coroutines.Add(coroutine);
			step(coroutine);
			return coroutine;
		}

		private static void step(Coroutine coroutine)
		{
			if (coroutine.m_done)
			{
				return;
			}
			if (!Object.is_alive(coroutine.m_owner) || !coroutine.m_owner.gameObject.activeInHierarchy)
			{
				drop(coroutine);
				return;
			}
			coroutine.m_wait = Coroutine.WaitKind.None;
			bool moved;
			try
			{
				moved = coroutine.m_routine.MoveNext();
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				moved = false;
			}
			if (coroutine.m_done)
			{
				return;
			}
			if (!moved)
			{
				finish(coroutine);
				return;
			}
			wait_on(coroutine, coroutine.m_routine.Current);
		}

		private static void wait_on(Coroutine coroutine, object yielded)
		{
			coroutine.m_yield_frame = Time.frameCount;
			if (yielded is IEnumerator)
			{
				yielded = start_coroutine(coroutine.m_owner, (IEnumerator)yielded, null);
			}
			if (yielded is WaitForSeconds)
			{
				coroutine.m_wait = Coroutine.WaitKind.Seconds;
				coroutine.m_wait_until = Time.s_time + ((WaitForSeconds)yielded).m_seconds;
			}
			else if (yielded is WaitForFixedUpdate)
			{
				coroutine.m_wait = Coroutine.WaitKind.FixedUpdate;
			}
			else if (yielded is WaitForEndOfFrame)
			{
				coroutine.m_wait = Coroutine.WaitKind.EndOfFrame;
			}
			else if (yielded is Coroutine && !((Coroutine)yielded).m_done)
			{
				coroutine.m_wait = Coroutine.WaitKind.Child;
				((Coroutine)yielded).m_waiting_parents.Add(coroutine);
			}
			else if (yielded is IYieldWait)
			{
				coroutine.m_wait = Coroutine.WaitKind.Custom;
				coroutine.m_custom = (IYieldWait)yielded;
			}
			else
			{
				coroutine.m_wait = Coroutine.WaitKind.NextFrame;
			}
		}

		/// <summary>
		/// A finished coroutine resumes the ones waiting on it at once.
		/// </summary>
		private static void finish(Coroutine coroutine)
		{
			drop(coroutine);
			foreach (Coroutine parent in coroutine.m_waiting_parents.ToArray())
			{
				if (parent.m_wait == Coroutine.WaitKind.Child)
				{
					step(parent);
				}
			}
		}

		private static void drop(Coroutine coroutine)
		{
			coroutine.m_done = true;
			s_coroutines.Remove(coroutine);
		}

		private static bool is_due(Coroutine coroutine, Coroutine.WaitKind phase)
		{
			switch (coroutine.m_wait)
			{
				case Coroutine.WaitKind.FixedUpdate:
				case Coroutine.WaitKind.EndOfFrame:
					return phase == coroutine.m_wait;
				case Coroutine.WaitKind.NextFrame:
					return phase == Coroutine.WaitKind.NextFrame && coroutine.m_yield_frame < Time.frameCount;
				case Coroutine.WaitKind.Seconds:
					return phase == Coroutine.WaitKind.NextFrame && coroutine.m_yield_frame < Time.frameCount
						&& Time.s_time >= coroutine.m_wait_until - TIME_EPSILON;
				case Coroutine.WaitKind.Custom:
					return phase == Coroutine.WaitKind.NextFrame && !coroutine.m_custom.keep_waiting;
				default:
					return false;
			}
		}

		private static void resume_coroutines(Coroutine.WaitKind phase)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (!coroutine.m_done && is_due(coroutine, phase))
				{
					step(coroutine);
				}
			}
		}

		/// <summary>
		/// Stops the owner's coroutines: those started by this method name, this routine, or all.
		/// </summary>
		internal static void stop_coroutines(MonoBehaviour owner, string method_name, IEnumerator routine)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_owner != (object)owner)
				{
					continue;
				}
				if ((method_name == null || coroutine.m_method_name == method_name) && (routine == null || coroutine.m_routine == routine))
				{
					drop(coroutine);
				}
			}
		}

		// ---- Invoke ----

		internal static void add_invoke(MonoBehaviour owner, string method_name, float time)
		{
			Invocation invocation = new Invocation();
			invocation.m_owner = owner;
			invocation.m_method_name = method_name;
			invocation.m_due = Time.s_time + time;
			s_invokes.Add(invocation);
		}

		internal static void cancel_invoke(MonoBehaviour owner, string method_name)
		{
			s_invokes.RemoveAll(invocation => invocation.m_owner == (object)owner && (method_name == null || invocation.m_method_name == method_name));
		}

		private static void run_invokes()
		{
			foreach (Invocation invocation in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(invocation))
				{
					continue;
				}
				if (!Object.is_alive(invocation.m_owner))
				{
					s_invokes.Remove(invocation);
					continue;
				}
				if (Time.s_time < invocation.m_due - TIME_EPSILON)
				{
					continue;
				}
				s_invokes.Remove(invocation);
				if (!call(invocation.m_owner, invocation.m_method_name, null, false))
				{
					Debug.LogError("Trying to Invoke method: " + invocation.m_owner.GetType().Name + "." + invocation.m_method_name + " couldn't be called.");
				}
			}
		}

		// ---- destruction ----

		internal static void schedule_destroy(Object target, float delay)
		{
			s_destroy_queue.Add(new KeyValuePair<Object, double>(target, Time.s_time + delay));
		}

		private static void process_destroy_queue()
		{
			foreach (KeyValuePair<Object, double> entry in s_destroy_queue.ToArray())
			{
				if (Time.s_time >= entry.Value - TIME_EPSILON)
				{
					s_destroy_queue.Remove(entry);
					destroy_now(entry.Key);
				}
			}
		}

		internal static void destroy_now(Object target)
		{
			if (!Object.is_alive(target))
			{
				return;
			}
			if (target is GameObject)
			{
				destroy_game_object((GameObject)target);
			}
			else if (target is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else
			{
				Component component = (Component)target;
				destroy_component(component);
				if (component.m_game_object != null)
				{
					component.m_game_object.m_components.Remove(component);
				}
			}
		}

		/// <summary>
		/// OnDisable on the whole subtree, then OnDestroy on the scripts that were awake, then all is gone.
		/// </summary>
		private static void destroy_game_object(GameObject game_object)
		{
			List<GameObject> subtree = new List<GameObject>();
			collect_subtree(game_object, subtree);
			foreach (GameObject current in subtree)
			{
				foreach (Component component in current.m_components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour != null && behaviour.m_enable_called)
					{
						behaviour.m_enable_called = false;
						call(behaviour, "OnDisable", null, false);
					}
				}
			}
			foreach (GameObject current in subtree)
			{
				foreach (Component component in current.m_components.ToArray())
				{
					destroy_component(component);
				}
				current.m_destroyed = true;
				s_objects.Remove(current);
			}
			game_object.m_transform.attach_to(null);
		}

		private static void collect_subtree(GameObject game_object, List<GameObject> subtree)
		{
			subtree.Add(game_object);
			foreach (Transform child in game_object.m_transform.m_children)
			{
				collect_subtree(child.gameObject, subtree);
			}
		}

		private static void destroy_component(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null && !behaviour.m_destroyed)
			{
				if (behaviour.m_enable_called)
				{
					behaviour.m_enable_called = false;
					call(behaviour, "OnDisable", null, false);
				}
				if (behaviour.m_awoken)
				{
					call(behaviour, "OnDestroy", null, false);
				}
				stop_coroutines(behaviour, null, null);
				cancel_invoke(behaviour, null);
				s_behaviours.Remove(behaviour);
			}
			component.m_destroyed = true;
		}
	}
}
