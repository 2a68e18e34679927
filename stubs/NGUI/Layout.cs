// Stand-in for NGUI's layout pieces UIPanel, UIRoot, UIAnchor, UIGrid, UIDraggablePanel and
// SpringPanel (not NGUI): objects stay where their views put them; the grid places its children in
// cells and a spring moves a panel over frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}

/// <summary>
/// Does not move its object (the view gives the position). Carries the project's own edit: the
/// anchor counts as initialised after its first Update, which raises m_anchor_has_initialized_event.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		Center,
		Bottom,
		BottomLeft,
		TopRight,
	}

	public Side side = Side.Center;

	private bool m_initialized;

	/// <summary>Project's own edit: raised once, at the anchor's first Update.</summary>
	public event Action m_anchor_has_initialized_event;

	/// <summary>Project's own edit: true from the anchor's first Update on.</summary>
	public bool IsAnchorInitialized { get { return m_initialized; } }

	private void Update()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;
		if (m_anchor_has_initialized_event != null)
		{
			m_anchor_has_initialized_event();
		}
	}
}

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public float cellWidth = 200.0f;
	public float cellHeight = 200.0f;
	/// <summary>Cells in a row before a new row starts below; 0 keeps one row.</summary>
	public int maxPerLine;
	public OnReposition onReposition;

	/// <summary>
	/// Orders the active children by name (children with the same name keep their order) and puts
	/// them in cells left to right, rows going down: the cell in column c and row r is at local
	/// (c * cellWidth, -r * cellHeight), z kept. Then calls onReposition.
	/// </summary>
	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		int column = 0;
		int row = 0;
		foreach (Transform child in children.OrderBy(child => child.name, StringComparer.Ordinal))
		{
			child.localPosition = new Vector3(cellWidth * column, -cellHeight * row, child.localPosition.z);
			++column;
			if (maxPerLine > 0 && column >= maxPerLine)
			{
				column = 0;
				++row;
			}
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}

/// <summary>
/// Keeps its settings; the host has no way to drag a panel, so onDragFinished is never raised.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();

	public float momentumAmount = 35.0f;
	public OnDragFinished onDragFinished;
}

/// <summary>
/// Moves its object's local position to a target over frames: each frame closes the share
/// 1 - e^(-strength * deltaTime) of the distance left, and the spring stops within 0.01 of it.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	private Vector3 m_target;
	private float m_strength;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel spring = go.GetComponent<SpringPanel>();
		if (spring == null)
		{
			spring = go.AddComponent<SpringPanel>();
		}
		spring.m_target = pos;
		spring.m_strength = strength;
		spring.enabled = true;
		return spring;
	}

	private void Update()
	{
		float share = 1.0f - (float)Math.Exp(-m_strength * Time.deltaTime);
		Vector3 next = Vector3.Lerp(transform.localPosition, m_target, share);
		Vector3 left = m_target - next;
		if (Math.Abs(left.x) < 0.01f && Math.Abs(left.y) < 0.01f && Math.Abs(left.z) < 0.01f)
		{
			next = m_target;
			enabled = false;
		}
		transform.localPosition = next;
	}
}
