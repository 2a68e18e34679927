/*
 * Base for buttons that need a collider; it exposes the label text, falls back to a child UILabel
 * found in Awake, and offers empty press, click and drag hooks.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))] 
public class UIButtonBase : MonoBehaviour 
{
	[SerializeField]
	protected UILabel m_label = null;

	public virtual string LabelText
	{
		get
		{
			return m_label ? m_label.text : null;
		}
		set
		{
			if (m_label)
				m_label.text = value;
		}
	}

	void Awake()
	{
		if (m_label == null)
			m_label = GetComponentInChildren<UILabel>();
	}
	
	protected virtual void OnPress(bool is_down)
	{
	}

	protected virtual void OnClick()
	{
	}

	protected virtual void OnDrag(Vector2 delta)
	{
	}
}
