// Stand-in for Unity's prefab and scene files (not the engine): builds GameObject trees from the JSON
// view format (see README) and sets each component's public and [SerializeField] fields by reflection.
// "@path" is an object in the same file, "@path#Type" a component of it, "res:Path" an asset loaded
// through Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class ViewLoader
	{
		private class Build
		{
			public string m_file;
			public bool m_live;
			public readonly Dictionary<string, GameObject> m_paths = new Dictionary<string, GameObject>();
			public readonly List<KeyValuePair<object, JsonElement>> m_fields = new List<KeyValuePair<object, JsonElement>>();
		}

		private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		/// <summary>
		/// A view is one tree; it becomes an asset (a prefab) that Instantiate copies into the scene.
		/// </summary>
		internal static GameObject load_view(string json, string file)
		{
			Build build = new Build();
			build.m_file = file;
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				GameObject root = create(document.RootElement, null, "", build);
				set_all_fields(build);
				return root;
			}
		}

		/// <summary>
		/// A scene is a list of trees, built live and then woken (Awake, OnEnable) root by root.
		/// </summary>
		internal static List<GameObject> load_scene(string json, string file)
		{
			Build build = new Build();
			build.m_file = file;
			build.m_live = true;
			List<GameObject> roots = new List<GameObject>();
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				foreach (JsonElement element in document.RootElement.EnumerateArray())
				{
					roots.Add(create(element, null, null, build));
				}
				set_all_fields(build);
			}
			foreach (GameObject root in roots)
			{
				if (root.activeInHierarchy)
				{
					PlayerLoop.propagate_activity(root, true);
				}
			}
			return roots;
		}

		private static GameObject create(JsonElement node, Transform parent, string path, Build build)
		{
			string name = node.TryGetProperty("name", out JsonElement name_element) ? name_element.GetString() : "GameObject";
			GameObject game_object = new GameObject(name, !build.m_live);
			path = path == null ? name : path.Length == 0 && parent == null ? "" : (path.Length == 0 ? name : path + "/" + name);
			build.m_paths[path] = game_object;
			game_object.m_transform.attach_to(parent);
			if (node.TryGetProperty("active", out JsonElement active))
			{
				game_object.m_active_self = active.GetBoolean();
			}
			if (node.TryGetProperty("tag", out JsonElement tag))
			{
				game_object.tag = tag.GetString();
			}
			if (node.TryGetProperty("layer", out JsonElement layer))
			{
				game_object.layer = layer.GetInt32();
			}
			if (node.TryGetProperty("position", out JsonElement position))
			{
				game_object.m_transform.m_local_position = (Vector3)convert(position, typeof(Vector3), build);
			}
			if (node.TryGetProperty("scale", out JsonElement scale))
			{
				game_object.m_transform.m_local_scale = (Vector3)convert(scale, typeof(Vector3), build);
			}
			if (node.TryGetProperty("components", out JsonElement components))
			{
				foreach (JsonElement entry in components.EnumerateArray())
				{
					string type_name = entry.GetProperty("type").GetString();
					Type type = resolve_type(type_name);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError(build.m_file + ": no component type " + type_name + " on " + path);
						continue;
					}
					build.m_fields.Add(new KeyValuePair<object, JsonElement>(game_object.attach_component(type), entry));
				}
			}
			if (node.TryGetProperty("children", out JsonElement children))
			{
				foreach (JsonElement child in children.EnumerateArray())
				{
					create(child, game_object.m_transform, path, build);
				}
			}
			return game_object;
		}

		private static void set_all_fields(Build build)
		{
			foreach (KeyValuePair<object, JsonElement> entry in build.m_fields)
			{
				set_fields(entry.Key, entry.Value, build);
			}
		}

		private static void set_fields(object target, JsonElement values, Build build)
		{
			foreach (JsonProperty property in values.EnumerateObject())
			{
				if (property.Name == "type")
				{
					continue;
				}
				// find_field accepts any instance field of the class or its bases, public or
				// private, whether or not it has [SerializeField]. Unity's serializer fills only
				// public fields and fields marked [SerializeField], so a view can set a private
				// field here that Unity's prefab and scene files would leave untouched.
				FieldInfo field = find_field(target.GetType(), property.Name);
				if (field != null)
				{
					field.SetValue(target, convert(property.Value, field.FieldType, build));
					continue;
				}
				// This stub also falls back to a writable public property. Unity's serialization
				// never sets properties, only fields.
				PropertyInfo setter = target.GetType().GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
				if (setter != null && setter.CanWrite)
				{
					setter.SetValue(target, convert(property.Value, setter.PropertyType, build));
					continue;
				}
				Debug.LogError(build.m_file + ": " + target.GetType().Name + " has no field " + property.Name);
			}
		}

		private static FieldInfo find_field(Type type, string name)
		{
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				FieldInfo field = current.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
				{
					return field;
				}
			}
			return null;
		}

		private static object convert(JsonElement value, Type type, Build build)
		{
			if (value.ValueKind == JsonValueKind.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(string))
			{
				return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
			}
			if (type == typeof(bool))
			{
				return value.GetBoolean();
			}
			if (type.IsEnum)
			{
				return value.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, value.GetInt32()) : Enum.Parse(type, value.GetString());
			}
			if (type.IsPrimitive)
			{
				return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color) || type == typeof(Rect) || type == typeof(Quaternion))
			{
				float[] n = value.EnumerateArray().Select(element => (float)element.GetDouble()).ToArray();
				float at(int i, float fallback) { return i < n.Length ? n[i] : fallback; }
				if (type == typeof(Vector2)) { return new Vector2(at(0, 0), at(1, 0)); }
				if (type == typeof(Vector3)) { return new Vector3(at(0, 0), at(1, 0), at(2, 0)); }
				if (type == typeof(Color)) { return new Color(at(0, 0), at(1, 0), at(2, 0), at(3, 1)); }
				if (type == typeof(Rect)) { return new Rect(at(0, 0), at(1, 0), at(2, 0), at(3, 0)); }
				return Quaternion.Euler(at(0, 0), at(1, 0), at(2, 0));
			}
			if (type.IsArray)
			{
				JsonElement[] items = value.EnumerateArray().ToArray();
				Array array = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; ++i)
				{
					array.SetValue(convert(items[i], type.GetElementType(), build), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in value.EnumerateArray())
				{
					list.Add(convert(item, type.GetGenericArguments()[0], build));
				}
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.String)
			{
				return reference(value.GetString(), type, build);
			}
			// Any JSON object becomes an instance of the field's type, or of the type named in its
			// "type" entry. Unity serializes a plain class only when it is marked [Serializable],
			// and keeps only the declared field type unless the field has [SerializeReference].
			// This stub checks neither.
			if (value.ValueKind == JsonValueKind.Object)
			{
				Type concrete = type;
				if (value.TryGetProperty("type", out JsonElement type_name))
				{
					concrete = resolve_type(type_name.GetString()) ?? type;
				}
				object nested = Cloner.create(concrete);
				set_fields(nested, value, build);
				if (nested is ScriptableObject)
				{
					((ScriptableObject)nested).enable();
				}
				return nested;
			}
			Debug.LogError(build.m_file + ": cannot read " + value.GetRawText() + " as " + type.Name);
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		private static object reference(string text, Type type, Build build)
		{
			if (text.StartsWith("res:"))
			{
				return Resources.Load(text.Substring(4), type);
			}
			if (!text.StartsWith("@"))
			{
				Debug.LogError(build.m_file + ": a reference must start with @ or res: (" + text + ")");
				return null;
			}
			string path = text.Substring(1);
			string component_name = null;
			int hash = path.IndexOf('#');
			if (hash >= 0)
			{
				component_name = path.Substring(hash + 1);
				path = path.Substring(0, hash);
			}
			GameObject game_object;
			if (!build.m_paths.TryGetValue(path, out game_object))
			{
				Debug.LogError(build.m_file + ": no object at " + text);
				return null;
			}
			Type wanted = component_name != null ? resolve_type(component_name) : type;
			if (wanted == typeof(GameObject) || wanted == typeof(Object))
			{
				return game_object;
			}
			Component component = wanted == null ? null : game_object.GetComponent(wanted);
			if (component == null)
			{
				Debug.LogError(build.m_file + ": no " + (component_name ?? type.Name) + " at " + text);
			}
			return component;
		}

		/// <summary>
		/// Finds a type by its full or short name in the program's assemblies.
		/// </summary>
		internal static Type resolve_type(string name)
		{
			Type found;
			if (s_types.TryGetValue(name, out found))
			{
				return found;
			}
			found = search(name);
			if (found == null && Assembly.GetEntryAssembly() != null)
			{
				load_references(Assembly.GetEntryAssembly(), new HashSet<string>());
				found = search(name);
			}
			s_types[name] = found;
			return found;
		}

		/// <summary>
		/// Loads the program's own assemblies (not the framework's) that the host references, directly
		/// or through another.
		/// </summary>
		private static void load_references(Assembly assembly, HashSet<string> seen)
		{
			foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
			{
				if (reference.Name.StartsWith("System") || reference.Name.StartsWith("Microsoft") || !seen.Add(reference.Name))
				{
					continue;
				}
				load_references(Assembly.Load(reference), seen);
			}
		}

		private static Type search(string name)
		{
			string stubs = typeof(ViewLoader).Assembly.GetName().Name;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				bool ours = assembly.GetName().Name == stubs || assembly.GetReferencedAssemblies().Any(reference => reference.Name == stubs);
				if (assembly.IsDynamic || !ours)
				{
					continue;
				}
				Type type = assembly.GetType(name);
				if (type == null)
				{
					try
					{
						type = assembly.GetTypes().FirstOrDefault(candidate => candidate.Name == name);
					}
					catch (ReflectionTypeLoadException)
					{
						type = null;
					}
				}
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}
}
