using UnityEngine;
using System;

/// <summary>
/// OnDrop needs a collider to receive NGUI drop events.
/// </summary>
[RequireComponent(typeof(Collider))]
public class UILetterSocket : MonoBehaviour
{
	[SerializeField] private UISprite 	m_socket_fill;
	[SerializeField] private UISprite 	m_socket_bg;

	public Action<UILetterButton, UILetterSocket> m_letter_button_dropped_on_socket_event;

	private Transform	m_cached_transform;

	private void Awake()
	{
		m_cached_transform = transform;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		if (m_socket_bg == null)
		{
			Debug.LogError("UILetterSocket::m_socket_bg is null!", this);
		}
	}

	public void init()
	{
		this.gameObject.SetActive(true);

		// Turning the sprite off and on again makes NGUI refresh it after the object is activated.
		m_socket_bg.enabled = false;
		m_socket_bg.enabled = true;

		m_socket_fill.enabled = false;
		m_socket_fill.enabled = true;
	}

	// This should only be set to null or from OnDrop event.
	public UILetterButton ButtonInSocket								{ get; set; }
	public Vector3		  PositionOnTopOfSocket							{ get { return m_cached_transform.position; } }

	/// <summary>
	/// Takes only the tile currently being dragged, and only if it is unlocked. The tile is marked
	/// handled and the drag is cleared before the callback, so the tile is not sent back.
	/// </summary>
	private void OnDrop(GameObject object_being_dropped)
	{
		UILetterButton letter_button = object_being_dropped.GetComponent<UILetterButton>();

		// Only drop if one letter is being dragged and the letter being dragged is not permanently solved.
		if (letter_button != null && !letter_button.is_letter_on_button_permanently_solved()
			&& letter_button == UILetterButton.WhichLetterButtonIsBeingDragged)
		{
			letter_button.drop_handled_by_something_else(); // Used to prevent letters from being returned to it's original positions.

			UILetterButton.WhichLetterButtonIsBeingDragged = null;

			if (m_letter_button_dropped_on_socket_event != null)
			{
				m_letter_button_dropped_on_socket_event(letter_button, this);
			}
		}
	}
}
