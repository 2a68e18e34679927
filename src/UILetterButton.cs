using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Letter tile that can be tapped or dragged. Only one tile drags at a time, tracked in a static
/// field shared by every instance.
/// </summary>
public class UILetterButton : UIButtonBase
{
	/// <summary>
	/// Drag rays hit this plane and not the tile itself, so hit positions stay on one fixed depth
	/// as the tile moves.
	/// </summary>
	private static readonly Plane s_plane = new Plane { normal = Vector3.back, distance = -0.1f }; // Make the plane a little bit in front of the button.
	/// <summary>
	/// Widest solution sprite seen so far. It only grows and is shared by all tiles.
	/// </summary>
	private static float s_solution_letter_width = 0f;
	private static UILetterButton s_which_button_is_being_dragged = null;

	[Serializable]
	public class ButtonElements
	{
		public UISprite[]   sprites;
		public Vector3      box_collider_scale = Vector3.one;
	}
	public enum State
	{
		Hidden,
		Incorrect,
		Jumbled,
		Solution,
		Solved,
		Special
	}

	[SerializeField] private UILabel                        m_incorrect_label;
	[SerializeField] private UILabel                        m_jumbled_label;
	[SerializeField] private UILabel                        m_solution_label;
	[SerializeField] private UILabel                        m_solved_label;
	[SerializeField] private UILabel                        m_special_label;
	[SerializeField] private ButtonElements                 m_jumbled_letter_ui_elements;
	[SerializeField] private ButtonElements                 m_solution_letter_ui_elements;
	[SerializeField] private ParticleSystem                 m_solution_letter_incorrect_fx;

	// Callbacks
	public Action<UILetterButton> m_letter_button_clicked_event;
	public Action<UILetterButton, UILetterButton> m_letter_button_dropped_on_letter_button_event;
	public Action<UILetterButton> m_letter_button_dropped_somewhere_event;

	private Transform            m_cached_transform;
	private BoxCollider          m_cached_collider;
	private UIWidget[]           m_widgets;
	private int[]                m_default_depths;
	private int[]                m_dragging_depths;
	private Vector2              m_last_hit_position   = Vector2.zero;
	private Vector2              m_starting_position   = Vector2.zero;
	private bool                 m_is_dragging;
	private bool                 m_did_something_else_handle_drop_already;
	private State                m_state;
	private State                m_previous_state;

	public State CurrentState { get { return m_state; } }

	public override string LabelText
	{
		get { return base.LabelText; }
		set
		{
			base.LabelText = value;
			m_incorrect_label.text = value;
			m_jumbled_label.text = value;
			m_solution_label.text = value;
			m_solved_label.text = value;
			m_special_label.text = value;
		}
	}

	/// <summary>
	/// Leaving Incorrect stops the flash coroutine and its effect, and takes the tile off the shared
	/// flash counter. Entering Incorrect starts them again. Only the label for the new state stays
	/// enabled, so Hidden shows no label.
	/// </summary>
	public void set_state(State state)
	{
		// Remembered so the flash coroutine can go back to this state when it finishes; a tile
		// flashing again keeps the state from before its first flash.
		if (m_state != State.Incorrect)
		{
			m_previous_state = m_state;
		}
		else
		{
			this.StopCoroutine("incorrect_answer_flashing_display");
			--SolutionUIManager.s_num_letters_flashing; // Used so that the letters stop flashing only when all letters have stopped flashing.
			this.play_solution_letter_incorrect_fx(false);
		}

		m_state = state;
		m_incorrect_label.enabled = (m_state == State.Incorrect);
		m_jumbled_label.enabled   = (m_state == State.Jumbled);
		m_solution_label.enabled  = (m_state == State.Solution);
		m_solved_label.enabled    = (m_state == State.Solved);
		m_special_label.enabled   = (m_state == State.Special);

		if (m_state == State.Incorrect)
		{
			this.StartCoroutine("incorrect_answer_flashing_display");
			this.play_solution_letter_incorrect_fx(true);
		}
	}

	private UILabel ActiveLabel
	{
		get
		{
			switch (m_state)
			{
				case State.Incorrect:   return m_incorrect_label;
				case State.Jumbled:     return m_jumbled_label;
				case State.Solution:    return m_solution_label;
				case State.Solved:      return m_solved_label;
				case State.Special:     return m_special_label;
				// Hidden has no label of its own, so colour changes made while hidden land on the
				// jumbled label.
				default:                return m_jumbled_label;
			}
		}
	}

	private void Awake()
	{
		m_cached_transform = transform;
		// Null if the collider is not a BoxCollider. Most methods below use it without a check.
		m_cached_collider = collider as BoxCollider;

		// Awake is the only place that checks the effect for null, but set_state and the flash
		// coroutine use it unchecked.
		if (m_solution_letter_incorrect_fx != null)
		{
			this.play_solution_letter_incorrect_fx(false);
		}

		this.enable_button_ui_elements(m_jumbled_letter_ui_elements, false);
		this.enable_button_ui_elements(m_solution_letter_ui_elements, false);

		// set_state is called here before init, so the field starts as Hidden even if the previous
		// state was never set.
		this.set_state(State.Hidden);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		if (m_jumbled_letter_ui_elements != null)
		{
			for (int i = 0; i < m_jumbled_letter_ui_elements.sprites.Length; ++i)
			{
				if (m_jumbled_letter_ui_elements.sprites[i] == null)
				{
					Debug.LogError("UILetterButton::m_jumbled_letter_ui_elements.element[" + i + "] is null!", this);
				}
			}
		}
		else
		{
			Debug.LogError("UILetterButton::m_jumbled_letter_ui_elements is null!", this);
		}

		if (m_solution_letter_ui_elements != null)
		{
			for (int i = 0; i < m_solution_letter_ui_elements.sprites.Length; ++i)
			{
				if (m_solution_letter_ui_elements.sprites[i] == null)
				{
					Debug.LogError("UILetterButton::m_solution_letter_ui_elements.element[" + i + "] is null!", this);
				}
			}
		}
		else
		{
			Debug.LogError("UILetterButton::m_solution_letter_ui_elements is null!", this);
		}

		if (m_solution_letter_incorrect_fx == null)
		{
			Debug.LogError("UILetterButton::m_solution_letter_incorrect_fx is null!", this);
		}
	}

	/// <summary>
	/// Must run before any drag or snap back, because it builds the widget and depth arrays those
	/// use.
	/// </summary>
	public void init(Vector3 letter_button_starting_position, State state)
	{
		m_starting_position = (Vector2)letter_button_starting_position;

		m_widgets = this.gameObject.GetComponentsInChildren<UIWidget>(true);
		// The offset is one more than the child widget count. For 4 widgets, dragging depths are
		// default plus 5, so a dragged tile draws above tiles that keep their default depths.
		int depth_offset = m_widgets.Length + 1;
		m_default_depths = new int[m_widgets.Length];
		m_dragging_depths = new int[m_widgets.Length];

		for (int i = 0; i < m_widgets.Length; ++i)
		{
			m_default_depths[i] = m_widgets[i].depth;
			m_dragging_depths[i] = (m_widgets[i].depth + depth_offset);
		}

		this.set_state(state);

		m_cached_collider.enabled = true;
		// Clears a drag left over from an earlier round.
		s_which_button_is_being_dragged = null;

		this.show_as_jumbled_letter();
	}

	/// <summary>
	/// Call this for every prototype before reading SolutionLetterWidth, because the width is the
	/// largest across all calls.
	/// </summary>
	public static void init_static_data(UILetterButton letter_button)
	{
		for (int i = 0; i < letter_button.SolutionLetterUIElements.sprites.Length; ++i)
		{
			if (letter_button.SolutionLetterUIElements.sprites[i].width > s_solution_letter_width)
			{
				s_solution_letter_width = letter_button.SolutionLetterUIElements.sprites[i].width;
			}
		}
	}

	private ButtonElements JumbledLetterUIElements                  { get { return m_jumbled_letter_ui_elements; } }
	private ButtonElements SolutionLetterUIElements                 { get { return m_solution_letter_ui_elements; } }
	/// <summary>
	/// An empty label gives U+FFFF, a noncharacter that never matches a real letter.
	/// </summary>
	public char CharacterOnButton                                   { get { return string.IsNullOrEmpty(this.LabelText) ? '\uFFFF' : this.LabelText[0]; } }
	public float SolutionLetterWidth                                { get { return s_solution_letter_width; } }
	public ParticleSystem SolutionLetterIncorrectFX                 { get { return m_solution_letter_incorrect_fx; } }
	public static UILetterButton WhichLetterButtonIsBeingDragged    { get { return s_which_button_is_being_dragged; } set { s_which_button_is_being_dragged = value; } }

	private void enable_button_ui_elements(ButtonElements button_elements, bool is_enabled)
	{
		for (int i = 0; i < button_elements.sprites.Length; ++i)
		{
			button_elements.sprites[i].enabled = is_enabled;
		}
	}

	public void hide()
	{
		this.enable_button_ui_elements(m_jumbled_letter_ui_elements, false);
		this.enable_button_ui_elements(m_solution_letter_ui_elements, false);
		this.set_state(State.Hidden);
		m_cached_collider.enabled = false;
	}

	public void show_as_jumbled_letter()
	{
		this.set_state(State.Jumbled);
		this.enable_button_ui_elements(m_jumbled_letter_ui_elements, true);
		this.enable_button_ui_elements(m_solution_letter_ui_elements, false);
		m_cached_collider.size = m_jumbled_letter_ui_elements.box_collider_scale;
	}

	public void show_as_solution_letter(State state)
	{
		this.set_state(state);
		this.enable_button_ui_elements(m_jumbled_letter_ui_elements, false);
		this.enable_button_ui_elements(m_solution_letter_ui_elements, true);
		m_cached_collider.size = m_solution_letter_ui_elements.box_collider_scale;
	}

	private void play_solution_letter_incorrect_fx(bool enable)
	{
		m_solution_letter_incorrect_fx.renderer.enabled = enable;

		if (enable)
		{
			m_solution_letter_incorrect_fx.Play();
		}
		else
		{
			m_solution_letter_incorrect_fx.Stop();
		}
	}

	public void snap_back_to_original_grid_position()
	{
		for (int i = 0; i < m_widgets.Length; ++i)
		{
			m_widgets[i].depth = m_default_depths[i]; // Reset depth used while being dragged around.
		}

		m_cached_transform.position = (Vector3)m_starting_position;
		this.show_as_jumbled_letter();
	}

	public void set_all_events_to_null()
	{
		m_letter_button_clicked_event = null;
		m_letter_button_dropped_on_letter_button_event = null;
		m_letter_button_dropped_somewhere_event = null;
	}

	/// <summary>
	/// With all three callbacks cleared, a tile counts as locked into the answer, and press, drag
	/// and drop all ignore it.
	/// </summary>
	public bool is_letter_on_button_permanently_solved()
	{
		// This letter is in the solution, disable its interaction since we shouldn't be able to change it
		// once it's been inserted into the solution and only in the solution.
		return (m_letter_button_clicked_event == null && m_letter_button_dropped_on_letter_button_event == null && m_letter_button_dropped_somewhere_event == null);
	}

	///////////////////////////////
	// UIEventListener Callbacks //
	///////////////////////////////

	protected override void OnClick()
	{
		// No need to handle clicks when dragging so just return.
		if (UILetterButton.s_which_button_is_being_dragged != null)
		{
			return;
		}

		// A click is not a drag end. This flag stops the wait_to_drop that follows the release
		// from also raising the dropped-somewhere event.
		this.drop_handled_by_something_else();

		if (m_letter_button_clicked_event != null)
		{
			m_letter_button_clicked_event(this);
		}
	}

	protected override void OnPress(bool is_pressed)
	{
		if (UILetterButton.s_which_button_is_being_dragged == null || UILetterButton.s_which_button_is_being_dragged == this)
		{
			if (!this.is_letter_on_button_permanently_solved())
			{
				// Disable the collider while knob is pressed so other colliders can get hit events.
				if (m_cached_collider != null)
				{
					// Turning the collider off while held lets the tile or socket under the
					// pointer receive NGUI's OnDrop.
					m_cached_collider.enabled = !is_pressed;
				}

				m_is_dragging = false;

				if (is_pressed)
				{
					m_last_hit_position = UICamera.lastHit.point;
				}
				else
				{
					// The drop waits until the end of the frame, so any OnDrop on a tile or socket
					// runs first and can mark the drop as handled.
					this.StartCoroutine(this.wait_to_drop());
				}
			}
		}
	}

	private IEnumerator wait_to_drop()
	{
		yield return new WaitForEndOfFrame();

		this.drop();
	}

	protected override void OnDrag(Vector2 delta)
	{
		if (!this.is_letter_on_button_permanently_solved())
		{
			if (!m_is_dragging && UILetterButton.s_which_button_is_being_dragged == null)
			{
				this.show_as_jumbled_letter();

				UILetterButton.s_which_button_is_being_dragged = this;

				// Both handlers are removed in drop(). A drag cut short by a subscreen or app
				// pause still ends cleanly.
				GameUIManager.s_sub_screen_activated_event += this.drop_if_subscreen_activated;
				SessionManager.OnApplicationPauseEvent += this.force_drop;

				m_is_dragging = true;
				m_did_something_else_handle_drop_already = false;

				for (int i = 0; i < m_widgets.Length; ++i)
				{
					m_widgets[i].depth = m_dragging_depths[i]; // Use higher depth while being dragged around, in case the letter is currently in the solution area.
				}

				SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_SELECT_DRAG_START, 0f);
			}
			// Only react to drag events if this instance of the button is being dragged around.
			else if (UILetterButton.s_which_button_is_being_dragged == this)
			{
				// Counts the touch as a click only if it moved little, so a drag does not also
				// fire OnClick.
				UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
				Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
				float distance = 0f;

				if (s_plane.Raycast(ray, out distance))
				{
					Vector2 current_hit_position = ray.GetPoint(distance);
					// The Vector2 cast drops z, so movement stays on the screen plane.
					Vector3 movement_in_world_space = (Vector3)(current_hit_position - m_last_hit_position);
					m_last_hit_position = current_hit_position;

					if (movement_in_world_space.x != 0f || movement_in_world_space.y != 0f)
					{
						// This converts it to relative space.
						movement_in_world_space = m_cached_transform.TransformDirection(movement_in_world_space);
					}

					m_cached_transform.position += movement_in_world_space;
				}
			}
		}
	}

	/// <summary>
	/// A tile is the drop target here. The dragged tile and this tile must both be unlocked, and
	/// the dragged tile must be the one held. Dropping on itself is ruled out because its collider
	/// is off while pressed.
	/// </summary>
	private void OnDrop(GameObject object_being_dropped)
	{
		UILetterButton letter_button = object_being_dropped.GetComponent<UILetterButton>();

		// Cannot drop a letter on the same letter, there is no need for that. If letter is in the solution
		// (permanently solved) then letters cannot be dropped on this either.
		if (letter_button != null && !letter_button.is_letter_on_button_permanently_solved() && !this.is_letter_on_button_permanently_solved() && letter_button == UILetterButton.WhichLetterButtonIsBeingDragged)
		{
			letter_button.drop_handled_by_something_else(); // Used to prevent letters from being returned to it's original positions.

			UILetterButton.WhichLetterButtonIsBeingDragged = null;

			if (m_letter_button_dropped_on_letter_button_event != null)
			{
				m_letter_button_dropped_on_letter_button_event(letter_button, this);
			}
		}
	}

	public void drop_handled_by_something_else()
	{
		m_did_something_else_handle_drop_already = true;
	}

	/// <summary>
	/// Always restores depths and removes the handlers. The dropped-somewhere event fires only if
	/// no click, tile or socket already handled the drop.
	/// </summary>
	private void drop()
	{
		GameUIManager.s_sub_screen_activated_event -= this.drop_if_subscreen_activated;
		SessionManager.OnApplicationPauseEvent -= this.force_drop;

		for (int i = 0; i < m_widgets.Length; ++i)
		{
			m_widgets[i].depth = m_default_depths[i]; // Reset depth used while being dragged around.
		}

		// Do not wait to drop this letter if something else has already handled the drop, such as being dropped on a letter or letter socket.
		if (!m_did_something_else_handle_drop_already)
		{
			UILetterButton.s_which_button_is_being_dragged = null;

			if (m_letter_button_dropped_somewhere_event != null)
			{
				m_letter_button_dropped_somewhere_event(this);
			}
		}
	}

	private void force_drop(bool new_session = false)
	{
		if (UILetterButton.s_which_button_is_being_dragged == this)
		{
			// The drop runs right away without waiting for the frame. The handled flag is then
			// set, so a pending wait_to_drop will not raise the event a second time.
			drop();
			drop_handled_by_something_else();
		}
	}

	private void drop_if_subscreen_activated(GameUIManager.PanelScreenTypes unused = GameUIManager.PanelScreenTypes.None)
	{
		this.force_drop();
	}

	/// <summary>
	/// Alpha swings in steps of 0.25 between about -1 and 1, for as long as the effect plays. Then
	/// the tile returns to its previous state, which takes it off the shared flash counter.
	/// </summary>
	private IEnumerator incorrect_answer_flashing_display()
	{
		++SolutionUIManager.s_num_letters_flashing; // Used so that the letters stop flashing only when all letters have stopped flashing.

		Color color = Color.red;
		float amount_alpha_to_modify_per_frame = 0.25f;
		float current_flashing_timer = 0f;
		// Sign starts at 0, so on the first frame red alpha 1 reaches the >= 1 test and starts
		// falling.
		float sign = 0f; // Used to alternate between the letter appearing and disappearing.
		float duration = this.SolutionLetterIncorrectFX.duration;

		while (current_flashing_timer <= duration)
		{
			if (color.a <= -1f)
			{
				sign = 1f;
			}
			else if (color.a >= 1f)
			{
				sign = -1f;
			}

			color.a += (sign * amount_alpha_to_modify_per_frame);
			this.ActiveLabel.color = color;

			current_flashing_timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Return to previous label state.
		this.set_state(m_previous_state);
	}
}
