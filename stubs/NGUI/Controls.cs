// Stand-in for NGUI's controls UIToggle, UISlider and UIPopupList (not NGUI): each keeps its value;
// a change of value goes to the handler the view names (eventReceiver + functionName), and taps
// work as on the device: a toggle flips, a popup list opens and a tap on one of its rows selects.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>The object whose method functionName gets the new value (bool) on a change.</summary>
	public GameObject eventReceiver;
	public string functionName;
	/// <summary>The widget shown (alpha 1) only while the toggle is on, else hidden (alpha 0).</summary>
	public UIWidget activeSprite;
	[SerializeField] private bool m_value;

	public bool value
	{
		get { return m_value; }
		set
		{
			if (activeSprite != null)
			{
				activeSprite.alpha = value ? 1.0f : 0.0f;
			}
			if (m_value == value)
			{
				return;
			}
			m_value = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, m_value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void OnClick()
	{
		value = !value;
	}
}

public class UISlider : MonoBehaviour
{
	[SerializeField] private float m_value;

	public float value { get { return m_value; } set { m_value = value; } }
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	/// <summary>The object whose method functionName gets the new value (string) on a change.</summary>
	public GameObject eventReceiver;
	public string functionName;

	private string m_value;
	private GameObject m_list;

	public bool isOpen { get { return m_list != null; } }

	/// <summary>A change to a value other than null goes to the handler.</summary>
	public string value
	{
		get { return m_value; }
		set
		{
			if (m_value == value)
			{
				return;
			}
			m_value = value;
			if (value != null && eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Project's own edit: shows the items as a child "List" with one row per item, "Item0",
	/// "Item1" and so on, 40 units apart going down; each row has the item's text on a UILabel and a
	/// collider, so a tap on it closes the list and then selects the item.
	/// </summary>
	public void Open()
	{
		Close();
		m_list = new GameObject("List");
		m_list.transform.SetParent(transform, false);
		for (int i = 0; i < items.Count; ++i)
		{
			GameObject row = new GameObject("Item" + i);
			row.transform.SetParent(m_list.transform, false);
			row.transform.localPosition = new Vector3(0.0f, -40.0f * i, 0.0f);
			row.AddComponent<UILabel>().text = items[i];
			row.AddComponent<BoxCollider>();
			Row selector = row.AddComponent<Row>();
			selector.m_list = this;
			selector.m_item = items[i];
		}
	}

	/// <summary>Project's own edit: hides the rows.</summary>
	public void Close()
	{
		if (m_list != null)
		{
			Destroy(m_list);
			m_list = null;
		}
	}

	private void OnClick()
	{
		if (!isOpen)
		{
			Open();
		}
	}

	private class Row : MonoBehaviour
	{
		internal UIPopupList m_list;
		internal string m_item;

		private void OnClick()
		{
			m_list.Close();
			m_list.value = m_item;
		}
	}
}
