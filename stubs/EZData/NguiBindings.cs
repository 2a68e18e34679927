// Stand-in for NData's NGUI bindings (not the vendor's): the components a view uses to show a data
// context. Each binds its object to a path in the nearest context up its parents (a list row's item,
// else the view's root), read member by member: "ViewModelAutomatedScene.AutoSetup.ThemeList". A last
// name X is read through XProperty where the object has one, and a Property or Collection is followed
// as it changes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class NguiBinding : MonoBehaviour
{
	public string Path = string.Empty;

	private dynamic m_source;
	private Action m_changed;

	protected virtual void Start()
	{
		string name;
		object owner = resolve(out name);
		if (owner == null)
		{
			return;
		}
		object source = member(owner, name + "Property") ?? member(owner, name);
		if (source != null && source.GetType().IsGenericType && source.GetType().Namespace == "EZData")
		{
			m_source = source;
			bool is_property = source.GetType().GetGenericTypeDefinition() == typeof(EZData.Property<>);
			m_changed = () => on_change(is_property ? m_source.GetValue() : m_source);
			m_source.OnChange += m_changed;
			m_changed();
			return;
		}
		on_change(source);
	}

	private void OnDestroy()
	{
		if (m_source != null)
		{
			m_source.OnChange -= m_changed;
		}
	}

	protected virtual void on_change(object value)
	{
	}

	/// <summary>The object that holds the path's last member, whose name is given back; null if the path leads nowhere.</summary>
	protected object resolve(out string name)
	{
		object owner = null;
		for (Transform at = transform; at != null && owner == null; at = at.parent)
		{
			NguiRootContext context = at.GetComponent<NguiRootContext>();
			owner = context != null ? context.Context : null;
		}
		string[] names = Path.Split('.');
		name = names[names.Length - 1];
		for (int i = 0; i + 1 < names.Length && owner != null; i++)
		{
			owner = member(owner, names[i]);
		}
		if (owner == null)
		{
			Debug.LogWarning(GetType().Name + " on " + gameObject.name + ": nothing at " + Path);
		}
		return owner;
	}

	private static object member(object owner, string name)
	{
		const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
		PropertyInfo property = owner.GetType().GetProperty(name, FLAGS);
		if (property != null)
		{
			return property.GetValue(owner);
		}
		FieldInfo field = owner.GetType().GetField(name, FLAGS);
		return field != null ? field.GetValue(owner) : null;
	}
}

/// <summary>The UILabel on its object shows the value.</summary>
public class NguiTextBinding : NguiBinding
{
	protected override void on_change(object value)
	{
		GetComponent<UILabel>().text = value == null ? string.Empty : value.ToString();
	}
}

/// <summary>Its object is active while the value is true, or, for a number, equal to Index.</summary>
public class NguiVisibilityBinding : NguiBinding
{
	public int Index;

	protected override void on_change(object value)
	{
		gameObject.SetActive(value is bool ? (bool)value : Convert.ToInt32(value) == Index);
	}
}

/// <summary>A click calls the method that the path names.</summary>
public class NguiCommandBinding : NguiBinding
{
	protected override void Start()
	{
	}

	private void OnClick()
	{
		string name;
		object owner = resolve(out name);
		if (owner != null)
		{
			owner.GetType().GetMethod(name, Type.EmptyTypes).Invoke(owner, null);
		}
	}
}

/// <summary>
/// A copy of Template (an inactive child) for each item of the collection, named Item0, Item1, ...,
/// with the item as its context and laid out by the UIGrid on this object; the child "Selected" of a
/// copy is active only for the selected item.
/// </summary>
public class NguiListBinding : NguiBinding
{
	public GameObject Template;

	private readonly List<GameObject> m_rows = new List<GameObject>();

	protected override void on_change(object value)
	{
		foreach (GameObject row in m_rows)
		{
			row.SetActive(false);
			Destroy(row);
		}
		m_rows.Clear();
		dynamic items = value;
		for (int i = 0; i < items.Count; i++)
		{
			GameObject row = (GameObject)Instantiate(Template);
			row.name = "Item" + i;
			row.transform.parent = transform;
			row.AddComponent<NguiRootContext>().SetContext(items.GetItem(i));
			Transform selected = row.transform.Find("Selected");
			if (selected != null)
			{
				selected.gameObject.SetActive(i == items.SelectedIndex);
			}
			row.SetActive(true);
			m_rows.Add(row);
		}
		UIGrid grid = GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
	}
}
