// Stand-in for EZData, the data side of the NData binding kit (not the vendor's): Context, the base of
// view models, Property<T> (a value with a change event) and Collection<T> (items with a selection).
using System;
using System.Collections.Generic;

namespace EZData
{
	public interface IContext
	{
	}

	public class Context : IContext
	{
	}

	public class Property<T>
	{
		private T m_value;

		/// <summary>Raised after the value changes.</summary>
		public event Action OnChange;

		public T value { get { return m_value; } set { SetValue(value); } }

		public T GetValue()
		{
			return m_value;
		}

		public void SetValue(T value)
		{
			if (EqualityComparer<T>.Default.Equals(m_value, value))
			{
				return;
			}
			m_value = value;
			if (OnChange != null)
			{
				OnChange();
			}
		}
	}

	/// <summary>
	/// Items in order and at most one selected; SelectedIndex is -1 when none is.
	/// </summary>
	public class Collection<T>
	{
		private readonly List<T> m_items = new List<T>();
		private int m_selected_index = -1;

		/// <summary>Raised after an item is added or removed, the items are cleared or the selection is set.</summary>
		public event Action OnChange;

		/// <summary>The callers pass false: nothing is selected until SelectItem.</summary>
		public Collection(bool auto_select)
		{
		}

		public int Count { get { return m_items.Count; } }
		public int SelectedIndex { get { return m_selected_index; } }
		public T SelectedItem { get { return m_selected_index < 0 ? default(T) : m_items[m_selected_index]; } }

		public T GetItem(int index)
		{
			return m_items[index];
		}

		/// <summary>An index outside the items (-1 for one) selects nothing.</summary>
		public void SelectItem(int index)
		{
			m_selected_index = index >= 0 && index < m_items.Count ? index : -1;
			changed();
		}

		public void Add(T item)
		{
			m_items.Add(item);
			changed();
		}

		/// <summary>Removing the selected item leaves nothing selected; the selection moves with its item.</summary>
		public void Remove(T item)
		{
			int index = m_items.IndexOf(item);
			if (index < 0)
			{
				return;
			}
			m_items.RemoveAt(index);
			if (index == m_selected_index)
			{
				m_selected_index = -1;
			}
			else if (index < m_selected_index)
			{
				--m_selected_index;
			}
			changed();
		}

		public void Clear()
		{
			m_items.Clear();
			m_selected_index = -1;
			changed();
		}

		private void changed()
		{
			if (OnChange != null)
			{
				OnChange();
			}
		}
	}
}
