// Stand-in for Unity's Java bridge (not the engine, not Java): AndroidJavaClass and AndroidJavaObject
// calls go by Java class name to the C# stand-ins of the Java plugins, classes marked [JavaClass] in
// this assembly; a method is found by name and argument count. A class with no stand-in logs the call
// and returns the default value. UnitySendMessage is how a plugin answers the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class JavaClass : Attribute
	{
		public readonly string m_name;

		public JavaClass(string name) { m_name = name; }
	}

	public class AndroidJavaObject : IDisposable
	{
		private static Dictionary<string, Type> s_classes;

		internal readonly string m_class_name;
		internal readonly Type m_class;
		internal object m_instance;

		public AndroidJavaObject(string class_name, params object[] args)
		{
			m_class_name = class_name;
			m_class = find_class(class_name);
			if (m_class != null && !(this is AndroidJavaClass))
			{
				m_instance = Activator.CreateInstance(m_class, args);
			}
		}

		internal AndroidJavaObject(string class_name, object instance)
		{
			m_class_name = class_name;
			m_class = instance.GetType();
			m_instance = instance;
		}

		private static Type find_class(string class_name)
		{
			if (s_classes == null)
			{
				s_classes = new Dictionary<string, Type>();
				foreach (Type type in typeof(AndroidJavaObject).Assembly.GetTypes())
				{
					JavaClass java = type.GetCustomAttribute<JavaClass>();
					if (java != null)
					{
						s_classes[java.m_name] = type;
					}
				}
			}
			Type found;
			return s_classes.TryGetValue(class_name, out found) ? found : null;
		}

		public void Call(string method_name, params object[] args) { invoke(m_instance, method_name, args); }
		public T Call<T>(string method_name, params object[] args) { return convert<T>(invoke(m_instance, method_name, args)); }
		public void CallStatic(string method_name, params object[] args) { invoke(null, method_name, args); }
		public T CallStatic<T>(string method_name, params object[] args) { return convert<T>(invoke(null, method_name, args)); }

		public void Dispose() { }

		private object invoke(object target, string method_name, object[] args)
		{
			args = args ?? new object[0];
			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			MethodInfo method = m_class == null ? null : m_class.GetMethods(flags).FirstOrDefault(candidate => candidate.Name == method_name && candidate.GetParameters().Length == args.Length);
			if (method == null)
			{
				Debug.Log("Java " + m_class_name + "." + method_name + "(" + string.Join(", ", args) + "): no stand-in");
				return null;
			}
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException exception)
			{
				throw new Exception("Java exception in " + m_class_name + "." + method_name, exception.InnerException);
			}
		}

		private T convert<T>(object result)
		{
			if (result == null)
			{
				return default(T);
			}
			if (typeof(T) == typeof(AndroidJavaObject) && !(result is AndroidJavaObject))
			{
				JavaClass java = result.GetType().GetCustomAttribute<JavaClass>();
				return (T)(object)new AndroidJavaObject(java == null ? result.GetType().Name : java.m_name, result);
			}
			return (T)Convert.ChangeType(result, typeof(T));
		}

		/// <summary>
		/// What a plugin does to reach the game: the message goes to the named object's scripts on the
		/// main thread, in the next frame.
		/// </summary>
		internal static void UnitySendMessage(string object_name, string method_name, string message)
		{
			PlayerLoop.post(() =>
			{
				GameObject target = GameObject.Find(object_name);
				if (target == null)
				{
					Debug.Log("UnitySendMessage: no object " + object_name + " for " + method_name);
					return;
				}
				target.SendMessage(method_name, message, SendMessageOptions.DontRequireReceiver);
			});
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string class_name) : base(class_name) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
	}
}
