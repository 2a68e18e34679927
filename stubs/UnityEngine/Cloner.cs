// Stand-in for Unity's serialization as Instantiate uses it (not the engine): a copy gets the
// serialized fields (public or [SerializeField], of a serializable type), with references to objects
// inside the copied tree pointed at their copies; other fields keep their initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const int MAX_DEPTH = 10;

		internal static Object instantiate(Object original)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (source == null)
			{
				// Any original other than a GameObject, Component or ScriptableObject fails this
				// cast here, while Unity's Instantiate copies any Object.
				ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
				copy.name = original.name + "(Clone)";
				copy_fields(original, copy, new Dictionary<Object, Object>(), 0);
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = create_tree(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					copy_fields(pair.Key, pair.Value, map, 0);
				}
			}
			if (clone.activeInHierarchy)
			{
				PlayerLoop.propagate_activity(clone, true);
			}
			return original is Component ? map[original] : clone;
		}

		private static GameObject create_tree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.m_active_self = source.m_active_self;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.m_transform.attach_to(parent);
			copy.m_transform.m_local_position = source.m_transform.m_local_position;
			copy.m_transform.m_local_scale = source.m_transform.m_local_scale;
			copy.m_transform.m_local_rotation = source.m_transform.m_local_rotation;
			map[source] = copy;
			foreach (Component component in source.m_components)
			{
				if (Object.is_alive(component))
				{
					map[component] = copy.attach_component(component.GetType());
				}
			}
			foreach (Transform child in source.m_transform.m_children)
			{
				create_tree(child.gameObject, copy.m_transform, map);
			}
			return copy;
		}

		internal static IEnumerable<FieldInfo> serialized_fields(Type type)
		{
			for (Type current = type; current != null && current != typeof(Object) && current != typeof(object); current = current.BaseType)
			{
				foreach (FieldInfo field in current.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					bool marked = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
					if (marked && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && is_serializable(field.FieldType))
					{
						yield return field;
					}
				}
			}
		}

		internal static bool is_serializable(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && is_serializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return is_serializable(type.GetGenericArguments()[0]);
			}
			return !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
				&& !type.IsGenericType;
		}

		/// <summary>
		/// A new serialized object: with its parameterless constructor when it has one, else with its
		/// fields left at their defaults, as Unity's serializer makes it.
		/// </summary>
		internal static object create(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		private static void copy_fields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo field in serialized_fields(source.GetType()))
			{
				field.SetValue(target, copy_value(field.GetValue(source), map, depth));
			}
		}

		private static object copy_value(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null field stays null in this stub, whereas Unity's serializer does not keep null
			// in a field of a custom serializable class and gives it a new instance.
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			if (depth > MAX_DEPTH)
			{
				return null;
			}
			if (value is Array)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(source.GetType().GetElementType(), source.Length);
				for (int i = 0; i < source.Length; ++i)
				{
					copy.SetValue(copy_value(source.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (value is IList)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value)
				{
					copy.Add(copy_value(item, map, depth + 1));
				}
				return copy;
			}
			// The copy takes the value's runtime type, so a derived instance in a base-typed field
			// stays derived here. Unity, without SerializeReference, rebuilds it as the field's
			// declared type.
			object nested = create(value.GetType());
			copy_fields(value, nested, map, depth + 1);
			return nested;
		}
	}
}
