using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Drives the puzzle screen's picture grid: tap-to-enlarge with credits, and in platinum mode the
/// buy buttons, timers and record progress. Pivot 0 is the main picture; pivots 1-3 pair with buy
/// buttons 0-2 (buy button index = pivot index - 1).
/// </summary>
public class PuzzleUIManager : MonoBehaviour
{
	// Event that tells whom handling it that a platinum buy button has been pressed with the event argument being the index of the empowerment picture the button
	// represents.
	public static event Action<int> s_platinum_buy_button_pressed = null;

	/// <summary>
	/// Set in Awake; if read before that, Instance looks the component up on the SolutionUIManager
	/// object instead.
	/// </summary>
	private static PuzzleUIManager s_instance = null;
	/// <summary>
	/// Scale step per second; 4 means an enlarge or shrink takes about 0.25 seconds whatever the
	/// frame rate.
	/// </summary>
	private const float INVERSE_TIME_FOR_SCALE = 4f;
	/// <summary>
	/// The centered power button arrays are split into halves: the first half shows without cross
	/// promo, the second half with it.
	/// </summary>
	private const int NUMBER_OF_POWER_BUTTONS_TO_SWITCH = 2;
	/// <summary>
	/// Depth shift applied while a picture is enlarged and undone on shrink, so enlarge and shrink
	/// must stay paired.
	/// </summary>
	private const float POSITION_OFFSET = 25f;
	
	private readonly Vector3 SMALL_SCALE = Vector3.one;
	private readonly Vector3 LARGE_SCALE = Vector3.one * 2.15f;

	[SerializeField] private GameObject m_display_root = null;
	[SerializeField] private UIStarDisplay m_platinum_star_progression_display = null;
	[SerializeField] private UIPlatinumRecordProgress m_platinum_record_progress_bar = null;
	[SerializeField] private ForceDeactivate m_label_background = null;
	[SerializeField] private UILabel m_copyright_label = null;
	[SerializeField] private UITexture[] m_texture_array = new UITexture[Puzzle.NUM_PICTURES];
	[SerializeField] private UIActionButton[] m_texture_pivots = new UIActionButton[Puzzle.NUM_PICTURES];
	[SerializeField] private UIPlatinumButton[] m_platinum_buy_buttons = new UIPlatinumButton[3];

	// The default tween player(tween where only 2 buttons are shown on screen) power button tables.
	[SerializeField] private GameObject[] m_normal_power_buttons = null;
	[SerializeField] private GameObject[] m_platinum_power_buttons = null;

	// The 3by4 tween player(tween where 3 buttons are shown on screen & cross promo is present) power button tables.
	[SerializeField] private GameObject[] m_3by4_normal_power_buttons = null;
	[SerializeField] private GameObject[] m_3by4_platinum_power_buttons = null;
	
	/// <summary>
	/// Indexed like the buy buttons (0-2), which is pivot index - 1. True means the buy button
	/// shows and the picture is hidden.
	/// </summary>
	private bool[] m_display_platinum_buy_button = new bool[3];
	/// <summary>
	/// Reset on each platinum setup; nothing shown here reads it.
	/// </summary>
	private bool[] m_platinum_stars_blinked = new bool[2];
	private string[] m_credit_values = null;
	private int m_default_texture_depth = 0;
	private bool m_scaling_coroutine_active = false;
	private UIActionButton m_current_enlarged_texture_button = null;
	private bool m_platinum_display_mode = false;

	private int m_power_buttons_promo_offset = 0;
	public int PowerButtonsPromoOffset
	{
		get { return m_power_buttons_promo_offset; }
		set { m_power_buttons_promo_offset = value; }
	}

	public static PuzzleUIManager Instance
	{
		get
		{
			if(s_instance == null)
			{
				s_instance = SolutionUIManager.Instance.gameObject.GetComponent<PuzzleUIManager>();
			}
			return s_instance;
		}
	}

	private void Awake()
	{
		s_instance = this;
	}

	public void init(Vector3 AB_test_offset)
	{
		// Correct the position based on the AB test data.
		m_display_root.transform.localPosition += AB_test_offset;

		for(int i = 0; i < m_texture_pivots.Length; ++i)
		{
			if(m_texture_pivots[i])
			{
				m_texture_pivots[i].m_button_clicked_event = texture_clicked_enlarge;
			}
		}

		// Assign the platinum button press event handler.
		for(int i = 0; i < m_platinum_buy_buttons.Length; ++i)
		{
			if(m_platinum_buy_buttons[i])
			{
				m_platinum_buy_buttons[i].m_button_clicked_event = platinum_button_pressed;
			}
		}

		// Hide the copyright label.
		show_copyright_label(false, string.Empty);
		// Every picture's depth is reset to this on each set_texture, which cancels any bump left
		// over from scale_texture.
		m_default_texture_depth = m_texture_array[0].depth;

		// Subscribed on every init with no matching unsubscribe, so calling init twice makes the
		// handlers run twice.
		PuzzleGroupManager.s_puzzle_group_loaded_event += set_platinum_best_time;

		// (Cross promo)
		InternalCrossPromoUI.s_cross_promo_state_changed += cross_promo_button_state_change;
	}

	/// <summary>
	/// string_array must be at least as long as texture_array, or the shuffle and the credit lookup
	/// go out of range. Only a log is written on mismatch; the method carries on. A non-null
	/// platinum_mode_prices switches platinum mode on and needs one price per buy button (3).
	/// </summary>
	public void set_texture_data(Texture[] texture_array, string[] string_array, int[] platinum_mode_prices)
	{
		if(texture_array.Length != string_array.Length)
		{
			Debug.LogError("PuzzleUIManager::set_texture_data - Texture array and String Array are not the same size");
		}
		
		// Setup platinum mode.
		m_platinum_display_mode = platinum_mode_prices != null;

		if(m_platinum_display_mode)
		{
			// Reset the blink effect flags for the 'platinum' stars.
			for(int i = 0; i < m_platinum_stars_blinked.Length; ++i) { m_platinum_stars_blinked[i] = false; }

			// Do a Fisher-Yates shuffle on the textures 
			for(int i = m_texture_array.Length - 1; i > 0; --i)
			{
				// The bound comes from m_texture_array (4 slots) rather than the incoming arrays,
				// so the arrays passed in must hold at least 4 entries. Textures and credits are
				// swapped together so each credit stays with its picture. The caller's arrays are
				// shuffled in place.
				int j = UnityEngine.Random.Range(0, i + 1);
				Texture temp = texture_array[i];
				texture_array[i] = texture_array[j];
				texture_array[j] = temp;
				string temp_string = string_array[i];
				string_array[i] = string_array[j];
				string_array[j] = temp_string;
			}
		}

		for(int i = 0; i < m_texture_array.Length && i < texture_array.Length; ++i)
		{
			set_texture(texture_array[i], i);
		}

		// Turn off the platinum star display.
		if(!m_platinum_display_mode)
		{
			// Disable the platinum star progress display
			if(m_platinum_star_progression_display != null)
			{
				// The "Keep Off" tag keeps tag-aware activation helpers from turning the object
				// back on along with its parents.
				m_platinum_star_progression_display.tag = "Keep Off";
				NGUITools.SetActive(m_platinum_star_progression_display.gameObject, false);
			}

			// Disable the platinum record progress bar
			if(m_platinum_record_progress_bar != null)
			{
				m_platinum_record_progress_bar.tag = "Keep Off";
				NGUITools.SetActive(m_platinum_record_progress_bar.gameObject, false);
			}
		}
		else
		{
			// Enable the platinum star progress display
			if(m_platinum_star_progression_display != null)
			{
				m_platinum_star_progression_display.tag = "Untagged";
				m_platinum_star_progression_display.reset_star_display();
			}

			// Enable the platinum record progress bar
			if(m_platinum_record_progress_bar != null)
			{
				m_platinum_record_progress_bar.tag = "Untagged";
				// The platinum record progress is activated on the puzzle group's load event.
			}
		}

		// (Cross Promo)
		// Update the picture background to match the correct cross promo game.
		InternalCrossPromoUI.refresh();
		
		// Refresh the power buttons for the platinum mode.
		set_power_buttons_state(m_platinum_display_mode);

		// Set up the platinum buy buttons when in platinum mode.
		if(m_platinum_display_mode)
		{
			// Removed first, so repeated platinum puzzles leave the listener attached once.
			Puzzle.s_platinum_puzzle_image_revealed -= platinum_puzzle_revealed_listener;
			Puzzle.s_platinum_puzzle_image_revealed += platinum_puzzle_revealed_listener;

			// Update the remaining platinum buy buttons.
			for(int i = 0; i < m_platinum_buy_buttons.Length; ++i)
			{
				m_platinum_buy_buttons[i].LabelText = platinum_mode_prices[i].ToString();
			}

			// Only the first buy button's timer runs at the start; later ones start when their
			// picture is revealed.
			m_platinum_buy_buttons[0].set_timer_enabled(true);
			for(int i = 1; i < m_display_platinum_buy_button.Length; ++i)
			{
				m_platinum_buy_buttons[i].set_timer_enabled(false);
			}
		}

		// Initialize the textures pivot and platinum buy buttons display flags.
		for(int i = 0; i < m_display_platinum_buy_button.Length; ++i)
		{
			// In platinum mode pictures 1-3 start hidden behind their buy buttons; in normal mode
			// all pictures show and no buy button does.
			m_display_platinum_buy_button[i] = !m_platinum_display_mode;
			set_texture_pivot_active((i + 1), !m_platinum_display_mode);
		}

		// Store the credit strings.
		m_credit_values = string_array;

		// Apply the appropriate visible states.
		OnDisable();
	}

	/**
	Refreshes the power-buttons to represent cross-promo's state.
	*/
	private void cross_promo_button_state_change()
	{
		// Refresh the power buttons' state.
		set_power_buttons_state(PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum);
	}

	/**
	Refreshes the power buttons state based on the platinum mode and the cross-promo's state.
	*/
	private void set_power_buttons_state(bool platinum_mode)
	{
		// Centered layout: one half of each array shows, picked by cross promo state. For example,
		// 4 buttons without promo show indices 0-1, and with promo show 2-3. The tag is set first
		// and activity follows it, so tag-aware activation agrees later.
		if(SolutionUIManager.ArePowerButtonsInCenter)
		{
			bool cross_promo_active = InternalCrossPromoUI.PromoActive;
			for(int i = 0; i < m_normal_power_buttons.Length; ++i)
			{
				if(m_normal_power_buttons[i] != null)
				{
					// Disable the e_power_buttons if their corresponding platinum button is enabled.
					if(platinum_mode)
					{
						m_normal_power_buttons[i].tag = "Keep Off";
					}
					else
					{
						m_normal_power_buttons[i].tag = ((cross_promo_active && i >= (m_normal_power_buttons.Length / NUMBER_OF_POWER_BUTTONS_TO_SWITCH)) || (!cross_promo_active && i < (m_normal_power_buttons.Length / NUMBER_OF_POWER_BUTTONS_TO_SWITCH))) ? "Untagged" : "Keep Off";
					}
					m_normal_power_buttons[i].SetActive(m_normal_power_buttons[i].tag == "Untagged");
				}
			}
			for(int i = 0; i < m_platinum_power_buttons.Length; ++i)
			{
				if(m_platinum_power_buttons[i] != null)
				{
					// Disable the platinum buttons if their corresponding normal button is enabled.
					if(!platinum_mode)
					{
						m_platinum_power_buttons[i].tag = "Keep Off";
					}
					else
					{
						m_platinum_power_buttons[i].tag = ((cross_promo_active && i >= (m_platinum_power_buttons.Length / NUMBER_OF_POWER_BUTTONS_TO_SWITCH)) || (!cross_promo_active && i < (m_platinum_power_buttons.Length / NUMBER_OF_POWER_BUTTONS_TO_SWITCH))) ? "Untagged" : "Keep Off";
					}
					m_platinum_power_buttons[i].SetActive(m_platinum_power_buttons[i].tag == "Untagged");
				}
			}
		}
		else
		{
			// 3by4 layout: every button of the matching mode shows, whatever the cross promo
			// state.
			for(int i = 0; i < m_3by4_normal_power_buttons.Length; ++i)
			{
				if(m_3by4_normal_power_buttons[i] != null)
				{
					m_3by4_normal_power_buttons[i].tag = platinum_mode ? "Keep Off" : "Untagged";
					m_3by4_normal_power_buttons[i].SetActive(m_3by4_normal_power_buttons[i].tag == "Untagged");
				}
			}
			for(int i = 0; i < m_3by4_platinum_power_buttons.Length; ++i)
			{
				if(m_3by4_platinum_power_buttons[i] != null)
				{
					m_3by4_platinum_power_buttons[i].tag = platinum_mode ? "Untagged" : "Keep Off";
					m_3by4_platinum_power_buttons[i].SetActive(m_3by4_platinum_power_buttons[i].tag == "Untagged");
				}
			}
		}
	}


	public UIActionButton current_enlarged_texture_button { get { return m_current_enlarged_texture_button; } }

	private void platinum_puzzle_revealed_listener(int index)
	{
		// Called with a pivot index 1-3. The check runs before the buy button access, which uses
		// index - 1.
		if(MathHelper.within(index, 0, m_texture_pivots.Length))
		{
			// Disable the timer and display the platinum buy button(with a 0 time left of course).
			set_texture_pivot_active(index, true);
			// The check uses the pivot index, while set_timer_enabled gets the same number. So
			// revealing picture k starts the timer of the next buy button, and picture 3 starts
			// none.
			if(index < m_platinum_buy_buttons.Length)
			{
				m_platinum_buy_buttons[index].set_timer_enabled(true);
			}
		}
	}

	private void platinum_button_pressed(UIActionButton button)
	{
		// Raises the event with the button's array position (0-2). Nothing is raised if no
		// subscriber is attached or the button is not one of these.
		for(int i = 0; i < m_platinum_buy_buttons.Length; ++i)
		{
			if(button == m_platinum_buy_buttons[i])
			{
				if(s_platinum_buy_button_pressed != null)
				{
					s_platinum_buy_button_pressed(i);
				}
				break;
			}
		}
	}

	// Sets the platinum record in the platinum record progress bar.
	public void set_platinum_best_time(PuzzleGroup puzzle_group)
	{
		if(puzzle_group != null && puzzle_group.IsPlatinumMode && m_platinum_record_progress_bar != null)
		{
			m_platinum_record_progress_bar.set_platinum_record_best_time(puzzle_group.BestPlatinumTime);
		}
	}

	// Updates the platinum progress bar.
	public void update_platinum_progress_bar(float platinum_time)
	{
		if(m_platinum_record_progress_bar != null)
		{
			m_platinum_record_progress_bar.update_platinum_record_progress(platinum_time);
		}
	}

	public void update_platinum_button_timer(float time_left_on_picture, float total_time, int current_picture_index)
	{
		// current_picture_index is used straight as the buy button index, so only 0-2 update.
		if(MathHelper.within(current_picture_index, 0, m_platinum_buy_buttons.Length))
		{
			// Ensure the platinum buy button timer is up to date.
			if(m_platinum_buy_buttons[current_picture_index])
			{
				m_platinum_buy_buttons[current_picture_index].set_timer_value(time_left_on_picture, total_time);
			}
		}
	}

	private void OnEnable()
	{
		// Disable the buttons and picture that are supposed to be hidden.
		if(m_platinum_display_mode)
		{
			for(int i = 0; i < m_display_platinum_buy_button.Length; ++i)
			{
				// Restores the visibility held in m_display_platinum_buy_button after OnDisable or
				// a reactivation; pivot index is flag index + 1.
				set_texture_pivot_active((i + 1), !m_display_platinum_buy_button[i]);
			}
		}
	}

	private void OnDisable()
	{
		for(int i = 0; i < m_texture_pivots.Length; ++i)
		{
			if(m_texture_pivots[i])
			{
				m_texture_pivots[i].m_button_clicked_event = texture_clicked_enlarge;
				// Clears z, which drops the POSITION_OFFSET shift left by an enlarge stopped
				// partway.
				m_texture_pivots[i].transform.localPosition = MathHelper.comp_mult(m_texture_pivots[i].transform.localPosition, new Vector3(1f, 1f, 0f));
				m_texture_pivots[i].transform.localScale = SMALL_SCALE;
			}
		}
		show_copyright_label(false, string.Empty);
		m_scaling_coroutine_active = false;
		m_current_enlarged_texture_button = null;
	}

	private void show_copyright_label(bool show, string text)
	{
		if(m_copyright_label)
		{
			m_copyright_label.text = text;
		}
		if(m_label_background)
		{
			m_label_background.stay_disabled = !show;
		}
	}

	// Sets the texture at the given index.
	private void set_texture(Texture texture, int index)
	{
		// Set the texture on the material of the ui texture.
		m_texture_array[index].material.SetTexture("_MainTex", texture);
		m_texture_array[index].depth = m_default_texture_depth;
	}

	// Sets the platinum button tags appropriately based on the enable flag.
	private void set_texture_pivot_tags(int index, bool active)
	{
		// When the texture is active, set the pivot to active triggerable and turn off the 'platinum' button. Alternatively when the texture is inactive, 
		// set the pivot to inactive while enable the associated 'platinum' button.
		m_texture_pivots[index].tag = active ? "Untagged" : "Keep Off";
		// index must be 1-3; pivot 0 has no buy button and would index -1 here.
		m_platinum_buy_buttons[index - 1].tag = active ? "Keep Off" : "Untagged";

		// Set the texture display state.
		m_display_platinum_buy_button[index - 1] = !active;
	}

	/**
		Sets the appropriate empowerment texture and 'platinum' button active based on the enable flag. While doing this, the method turns the other texture
		and button off. Texture pivot 0 is the platinum/success texture pivot. Buttons 0 is the platinum buy button and 1-3 are the empowerment texture 
		pivots and 0 is the platinum buy button i.e. 1-3 correspond to the texture pivots and 0 corresponds to the platinum buy button to keep things simple.
	*/
	private void set_texture_pivot_active(int index, bool active)
	{
		// Set the pivot's tags.
		set_texture_pivot_tags(index, active);

		// Enable/ disable the texture pivot and the platinum buy button.
		NGUITools.SetActive(m_texture_pivots[index].gameObject, active);
		if(!active)
		{
			// The buy button's tag was just set to "Untagged", so this turns it and its "Untagged"
			// children on and leaves "Keep Off" children off.
			UnityHelper.set_active_ignoring_tag(m_platinum_buy_buttons[index - 1].gameObject, "Keep Off");
		}
		else
		{
			NGUITools.SetActive(m_platinum_buy_buttons[index - 1].gameObject, false);
		}
	}

	private void texture_clicked_enlarge(UIActionButton button)
	{
		// Only one picture can be enlarged at a time, and never during a scale animation.
		if(!m_scaling_coroutine_active && m_current_enlarged_texture_button == null)
		{
			// Shift this down to compensate for the new scale.
			button.transform.localPosition = button.transform.localPosition + (Vector3.back * POSITION_OFFSET);
			texture_clicked(button, LARGE_SCALE, button.transform.localPosition, texture_clicked_shrink, true);
			m_current_enlarged_texture_button = button;
		}
	}

	public void texture_clicked_shrink(UIActionButton button)
	{
		if(!m_scaling_coroutine_active)
		{
			texture_clicked(button, SMALL_SCALE, button.transform.localPosition + (Vector3.forward * POSITION_OFFSET), texture_clicked_enlarge, false);
			m_current_enlarged_texture_button = null;
			show_copyright_label(false, string.Empty);
		}
	}

	// Gets the credits string at the given index.
	private string get_texture_string(int index)
	{
		if(m_credit_values != null && MathHelper.within(index, 0, m_credit_values.Length))
		{
			return m_credit_values[index];
		}
		return string.Empty;
	}

	// Scales the clicked texture and swaps its click action.
	private void texture_clicked(UIActionButton button, Vector3 scale_end, Vector3 position_end, Action<UIActionButton> new_action, bool fetch_string)
	{
		// Find the clicked button.
		for(int i = 0; i < m_texture_pivots.Length; ++i)
		{
			if(button == m_texture_pivots[i])
			{
				button.m_button_clicked_event = new_action;

				// Scale the enlarged texture up/ down and display the credit appropriately.
				StartCoroutine(scale_texture(button, scale_end, position_end, fetch_string ? get_texture_string(i) : string.Empty, i));
				SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_OPEN);
				break;
			}
		}
	}

	private IEnumerator scale_texture(UIActionButton button, Vector3 end, Vector3 position_end, string string_value_after_coroutine, int index)
	{
		m_scaling_coroutine_active = true;

		// Bump the depth of texture so it goes above other ui elements while being scaled.
		UITexture texture = m_texture_array[index];
		// Enlarging raises depth by 1 and shrinking lowers it by 1, whether or not the picture has
		// a credit.
		texture.depth += (end == LARGE_SCALE) ? 1 : -1;

		Vector3 start = button.transform.localScale;
		// t grows by 4 × deltaTime per frame. At 60 fps that is about 0.067 a step, so the loop
		// runs about 15 frames.
		for(float t = 0; t < 1f; t += INVERSE_TIME_FOR_SCALE * Time.deltaTime)
		{
			button.transform.localScale = Vector3.Lerp(start, end, t);
			yield return new WaitForEndOfFrame();
		}
		// Snap to exact end values, since the loop ends before t reaches 1. The position is only
		// applied here, once scaling is done.
		button.transform.localScale = end;
		button.transform.localPosition = position_end;

		// Display the copyright once we have finished scaling.
		if(string_value_after_coroutine.Length > 0)
		{
			show_copyright_label(true, string_value_after_coroutine);
		}

		// If the object is disabled mid-animation the coroutine stops; OnDisable clears this flag
		// so tapping works again.
		m_scaling_coroutine_active = false;
	}

	// Posts a story to select social networking outlets.
	private void post_to_facebook()
	{
		SocialNetworkingManager.Instance.post_to_facebook(true);
	}

	private void post_to_twitter()
	{
		// By default, wait until the platinum celebrations have complete in order to post to twitter.
		SocialNetworkingManager.Instance.post_to_twitter(true);
	}
}
