using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class SolutionUIManager : MonoBehaviour
{
	#region Serialized Variables
	// not a prefab, in the game UI
	[SerializeField]
	private UILabel		m_coin_counter;
	// not a prefab, in the game UI
	[SerializeField]
	private UILabel		m_puzzle_counter;
	// tied to an object used in the demo -- hooked up in prefab
	[SerializeField]
	private UIGrid		m_scrambled_ui_grid;
	// tied to an object used in the demo -- hooked up in prefab
	[SerializeField]
	private JumbledLetterArea	m_jumbled_letter_area;
	// tied to an object used in the demo -- hooked up in prefab
	[SerializeField] 
	private GameObject	m_unused_letter_pool_area;
	// tied to an object used in the demo -- hooked up in prefab
    [SerializeField] 
	private GameObject	m_solution_letter_area;
	// remove for Amazon
	[SerializeField]
	private GameObject	m_free_coins_button_parent;
    // prefab
    [SerializeField]
	private UILetterButton		m_letter_button_prefab;
    // prefab
    [SerializeField]
	private UILetterSocket		m_letter_socket_prefab;
	// to get the bottom of the solution area. not a prefab, in the game UI
	[SerializeField]
	private UIAnchor	m_bottom_anchor;
	// to get the left and top of the solution area. not a prefab, in the game UI
	[SerializeField]
	private UIAnchor	m_bottom_left_anchor;
	// to get the right and top of the solution area. not a prefab, in the game UI
	[SerializeField]
	private UIAnchor	m_top_right_anchor;
    // x padding between letters in solution area
	[SerializeField]
	private float		m_horizontal_solution_letter_padding;
    // pulsating hint buttons for power-ups
	[SerializeField]
	private UIPulsatingObject[]		m_power_buttons;
	// pulsating hint buttons for power-ups, but when both of them are placed in the center of the screen.
	// we are using two sets of buttons cuz we are pulsating based on button location, and can't locate button location
	// until we make a new Display on the puzzle.
	// this causes the buttons to instantly pulsate once the player loads a new puzzle, which is not ideal.
	[SerializeField]
	private UIPulsatingObject[]	m_power_buttons_center;
	#endregion

    #region Private Member Variables
    private const int           MAX_SOLUTION_ROWS = 2;
    private const int           NO_EMPTY_SPOT_IN_SOLUTION_AREA = -1;
    private const int           LETTER_BUTTON_NOT_IN_SOCKET = -1;
    // y-distance between each row of letters
    private const float         VERTICAL_SOLUTION_LETTER_SPACING = 95.0f;
    // how many frames to wait for anchor initialization
    private const int           NUM_FRAMES_TO_WAIT_FOR_ANCHOR_INITIALIZATION = 3;
    // number of special letter buttons to pre-create after initial creation to accommodate new puzzles
    // 3 because there are no puzzles with more than 3 special characters in Songify
    private const int           NUM_SPARE_BUTTONS_FOR_SPECIAL_CHARS = 3;
    // letter button/letter socket pools
    private List<UILetterButton> m_letter_button_pool = new List<UILetterButton>(Puzzle.NUM_JUMBLED_LETTERS);
    private List<UILetterSocket> m_letter_socket_pool = new List<UILetterSocket>(Puzzle.NUM_JUMBLED_LETTERS);
    // y-offset for puzzle ui when power buttons are on the bottom of the screen
	private float				m_puzzle_ui_y_offset_for_center_buttons = 41.25f;
    // y-offset for solution ui when power buttons are on the bottom of the screen
	private float				m_solution_letter_area_y_offset_for_center_buttons = -35.0f;
	private static Vector3		s_solution_letter_area_offset_for_center_buttons = Vector3.zero;
    // horizontal width each letter is given
	private float		m_solution_area_width;
    // width of the letter button
	private float		m_letter_button_width;
    // m_letter_button_width + m_horizontal_solution_letter_padding
	private float		m_horizontal_solution_letter_offset;
    // extra space taken up by a space character
	private float		m_horizontal_space_width;
    // num blanks left in the solution at this time
	private int			m_num_blanks_in_solution_attempt;
    // for busy UI-pausing animations, such as making the solve or remove letter buttons flash
	public static int	s_num_letters_flashing = 0;
    // check for if anchors have been initialized
    private bool        m_are_all_anchors_initialized;
    // have the letter buttons and sockets been created for the first time?
    private bool        m_are_button_pools_created;
    // save it if there is an error creating the solution area
    private CreateDisplayErrorTypes m_error_creating_solution_area_type;
    // num frames waited for anchor initialization
    private int         m_num_frames_waited_for_anchor_initialization;
    // number of anchors to initialize
    private int         m_num_anchors_to_initialize;
    // number of anchors we know are initialized
    private int         m_num_anchors_initialized;
    // solution to current puzzle, with spaces
    private string				m_solution_original = string.Empty;
    // solution to current puzzle, no spaces allowed
    private string				m_solution_no_spaces = string.Empty;
    // the inputted solution by the user
    private string				m_solution_attempt = string.Empty;
    // for constructing the solution for m_solution_attempt
    private StringBuilder		m_solution_attempt_sb = new StringBuilder(14);
    // special letter buttons, with their own pool
    private List<UILetterButton>         m_special_letter_button_pool = new List<UILetterButton>(NUM_SPARE_BUTTONS_FOR_SPECIAL_CHARS);
	#endregion

    #region Properties
    public string SolutionNoSpaces {
        get { return m_solution_no_spaces; }
    }
    public bool AreAllAnchorsInitialized {
        get { return m_are_all_anchors_initialized; }
    }
    public List<UILetterButton> UILetterButtonPool {
        get { return m_letter_button_pool; }
    }
    public List<UILetterSocket> UILetterSocketPool {
        get { return m_letter_socket_pool; }
    }
    public static Vector3 SolutionLetterAreaOffset {
        get { return s_solution_letter_area_offset_for_center_buttons; }
    }
    public static bool ArePowerButtonsInCenter {
        get { return s_are_power_buttons_in_center; }
    }
    #endregion

    #region Static Variables
	private static bool		s_are_power_buttons_in_center = false;
	#endregion

	#region Singleton Logic
	private static SolutionUIManager s_instance = null;
	public static SolutionUIManager Instance {
		get {
			if( s_instance == null ) {
				s_instance = UnityHelper.instantiate_singleton<SolutionUIManager>( UIPrefabReferences.PuzzleScreen );
				GameUIManager.Instance.register_display_object( s_instance.gameObject, GameUIManager.PanelScreenTypes.PuzzleScreen );
                s_instance.init();
			}
			return s_instance;
		}
	}
    #endregion

    #region Events and Delegates
    public static event Action<string> s_solution_inputted_event = null;
    public static event Action<UILetterButton, int> s_button_set_into_socket_event = null;
    public static event Action<UILetterButton> s_button_moved_into_jumbled_area_event = null;
    public static event Action s_puzzle_display_created_event = null;
    public static event Action s_all_anchors_initialized_event = null;
    #endregion

    #region Initialization Logic
	// called in Singleton getter
	private void init() {
        // The free coins button is removed on Amazon builds.
        if( Platforms.IsAmazon && m_free_coins_button_parent != null ) {
            Destroy( m_free_coins_button_parent );
        }
        // setting position of center buttons offsets if power buttons are in the center
		Vector3 puzzle_ui_y_offset = Vector3.zero;
        MPTKAspectRatio aspect = AspectRatios.GetAspectRatio();
        // On desktop at the 960x640 and 1136x640 ratios the bottom power buttons are kept;
        // everywhere else the centered set replaces them and the UI offsets are applied.
        if( Platforms.platform == Platform.Desktop && ( aspect == MPTKAspectRatio.R960_640 || aspect == MPTKAspectRatio.R1136_640 ) ) { 
			UnityHelper.destroy_other_set_of_monobehaviours( m_power_buttons, m_power_buttons_center );
		}
		else {
			if( m_power_buttons.Length != m_power_buttons_center.Length ) {
				Debug.LogError( "different number of elements in m_power_buttons and m_power_buttons_center!", this );
			}
			UnityHelper.destroy_other_set_of_monobehaviours( m_power_buttons_center, m_power_buttons );
			m_power_buttons = m_power_buttons_center;
			puzzle_ui_y_offset.y = m_puzzle_ui_y_offset_for_center_buttons;
			s_solution_letter_area_offset_for_center_buttons.y = m_solution_letter_area_y_offset_for_center_buttons;
			s_are_power_buttons_in_center = true;
		}
		// One set has been destroyed by now and m_power_buttons always refers to the survivor.
		m_power_buttons_center = null;

        // adding idle timer reset to power buttons
        s_button_set_into_socket_event += reset_idle_timer;

        // having to initialize the pulsating power buttons in stages because sometimes boxcollider is not fully hooked up until start()
        for( int i = 0; i < m_power_buttons.Length; i++ ) {
            if( m_power_buttons[ i ] != null ) {
                m_power_buttons[ i ].set_initial_values();
            }
        }

        UIAnchor[] anchors = new UIAnchor[] { m_bottom_anchor, m_bottom_left_anchor, m_top_right_anchor };
        m_num_anchors_to_initialize = anchors.Length;
        ensure_anchors_are_initialized( anchors );

        // creating our letter button and letter socket pools
        if( !m_are_button_pools_created ) {
            for( int i = 0; i < Puzzle.NUM_JUMBLED_LETTERS; i++ ) {
                create_and_add_to_pool( m_letter_button_prefab, m_letter_button_pool );
                create_and_add_to_pool( m_letter_socket_prefab, m_letter_socket_pool );
            }
            for( int i = 0; i < NUM_SPARE_BUTTONS_FOR_SPECIAL_CHARS; i++ ) {
                create_and_add_to_pool( m_letter_button_prefab, m_special_letter_button_pool );
            }
            UILetterButton.init_static_data( m_letter_button_prefab );
            m_are_button_pools_created = true;
        }
        // wire up event from letter input area
        m_jumbled_letter_area.m_letter_button_dropped_on_jumbled_area_event = letter_button_dropped_on_jumbled_area_event;
        // offset only change necessary depending on power button locations
        m_solution_letter_area.transform.localPosition += SolutionLetterAreaOffset;
        // registering HUD stuff
        HUDUIManager.Instance.register_hud_element( m_coin_counter, HUDUIManager.HudElements.Currency );
        HUDUIManager.Instance.register_hud_element( m_puzzle_counter, HUDUIManager.HudElements.PuzzleCompletion );
        PuzzleUIManager.Instance.init( puzzle_ui_y_offset );
        // adding social and song plugin objects to our scene
        UnityHelper.instantiate_singleton<GCFacebook>( PluginPrefabReferences.GCFacebook );
        UnityHelper.instantiate_singleton<GCTwitter>( PluginPrefabReferences.GCTwitter );
        UnityHelper.instantiate_singleton<SongPluginHookups>( PluginPrefabReferences.SongPluginHookups );
	}

    private void set_size_of_ui_elements() {
        // This is only valid after the anchors have settled, which is why it is called from the
        // anchor coroutine.
        m_solution_area_width = m_top_right_anchor.transform.localPosition.x - m_bottom_left_anchor.transform.localPosition.x;
        m_letter_button_width = m_letter_button_prefab.SolutionLetterWidth;
        m_horizontal_solution_letter_offset = m_letter_button_width + m_horizontal_solution_letter_padding;
        // A space takes half a letter width.
        m_horizontal_space_width = m_letter_button_width * 0.5f;
    }

    /// <summary>
    /// This is compiled only in editor builds, so calls to it are removed from players.
    /// </summary>
    [System.Diagnostics.Conditional( "UNITY_EDITOR" )]
    private void verify_serialize_fields() {
        if( m_scrambled_ui_grid == null ) {
            Debug.LogError( "SolutionUIManager::ScrambledUIGrid is null!", this );
        }
        if( m_jumbled_letter_area == null ) {
            Debug.LogError( "SolutionUIManager::JumbledLetterArea is null!", this );
        }
        if( m_unused_letter_pool_area == null ) {
            Debug.LogError( "SolutionUIManager::UnusedLetterPoolArea is null!", this );
        }
        if( m_solution_letter_area == null ) {
            Debug.LogError( "SolutionUIManager::SolutionLetterArea is null!", this );
        }
        if( m_letter_button_prefab == null ) {
            Debug.LogError( "SolutionUIManager::LetterButton prefab is null!", this );
        }
        if( m_letter_socket_prefab == null ) {
            Debug.LogError( "SolutionUIManager::LetterSocket prefab is null!", this );
        }
        if( m_bottom_anchor == null ) {
            Debug.LogError( "SolutionUIManager::BottomAnchor is null!", this );
        }
        else {
            if( m_bottom_anchor.side != UIAnchor.Side.Bottom ) {
                Debug.LogError( "SolutionUIManager::BottomAnchor has wrong anchor (" + m_bottom_anchor.side.ToString() + ") hooked up!", m_bottom_anchor.gameObject );
            }
        }
        if( m_bottom_left_anchor == null ) {
            Debug.LogError( "SolutionUIManager::BottomLeftAnchor is null!", this );
        }
        else {
            if( m_bottom_left_anchor.side != UIAnchor.Side.BottomLeft ) {
                Debug.LogError( "SolutionUIManager::BottomLeftAnchor has wrong anchor (" + m_bottom_left_anchor.side.ToString() + ") hooked up!", m_bottom_left_anchor.gameObject );
            }
        }
        if( m_top_right_anchor == null ) {
            Debug.LogError( "SolutionUIManager::TopRightAnchor is null!", this );
        }
        else {
            if( m_top_right_anchor.side != UIAnchor.Side.TopRight ) {
                Debug.LogError( "SolutionUIManager::TopRightAnchor has wrong anchor (" + m_top_right_anchor.side.ToString() + ") hooked up!", m_top_right_anchor.gameObject );
            }
        }
    }

    private void ensure_anchors_are_initialized( UIAnchor[] anchors ) {
        for( int i = 0; i < anchors.Length; i++ ) {
            if( !anchors[ i ].IsAnchorInitialized ) {
                anchors[ i ].m_anchor_has_initialized_event += anchor_initialized;
            }
            else {
                anchor_initialized();
            }
        }
    }

    private void anchor_initialized() {
        // Each anchor reports once, either through its event or right away when already set up;
        // the coroutine starts when the count first reaches the total, and any later call starts
        // it again.
        if( ++m_num_anchors_initialized >= m_num_anchors_to_initialize ) {
            StartCoroutine( wait_a_few_frames_for_proper_anchor_values() );
        }
    }

    private IEnumerator wait_a_few_frames_for_proper_anchor_values() {
        // The counter is a member and is never reset, so the frame wait happens only on the first
        // coroutine run; later runs skip straight to sizing. With a limit of 3 it yields on
        // counter values 0, 1 and 2.
        while( m_num_frames_waited_for_anchor_initialization++ < NUM_FRAMES_TO_WAIT_FOR_ANCHOR_INITIALIZATION ) {
            yield return new WaitForEndOfFrame();
        }
        set_size_of_ui_elements();
        m_are_all_anchors_initialized = true;
        if( s_all_anchors_initialized_event != null ) {
            s_all_anchors_initialized_event();
        }
    }

    #endregion

    #region Pool Creation and Organization Logic
    private void create_and_add_to_pool<T>( Component prefab, List<T> pool ) where T : Component {
        if( prefab != null ) {
            T new_obj = Instantiate( prefab ) as T;
            if( new_obj != null ) {
                UnityHelper.add_child_to_parent( new_obj.gameObject, m_unused_letter_pool_area, false );
                pool.Add( new_obj );
            }
            else {
                Debug.LogError( "SolutionUIManager::create_and_add_to_pool() failed to instantiate " + prefab.name, this );
            }
        }
    }

    private void create_additional_special_letter_buttons_if_needed( int num_special_chars_needed ) {
        // The special pool only ever grows to the largest count requested so far.
        if( num_special_chars_needed > m_special_letter_button_pool.Count ) {
            int num_buttons_to_create = num_special_chars_needed - m_special_letter_button_pool.Count;
            for( int i = 0; i < num_buttons_to_create; i++ ) {
                create_and_add_to_pool( m_letter_button_prefab, m_special_letter_button_pool );
            }
        }
    }

    private enum CreateDisplayErrorTypes {
        None                        = 0,
        WordIsTooLongForOneLine     = 1,
        RequiresMoreThanThreeLines  = 2
    };

    [Flags]
    public enum CreateDisplayFlags {
        None                    = 0x0,
        SetPuzzleSolutionData   = 0x1,
        CreateSolutionArea      = 0x2,
        SolveLetterUsed         = 0x4,
        RemoveLetterUsed        = 0x8
    };

    public void create_new_display( string orig_solution, string jumbled_solution, List<int> special_char_indices, UILetterSocket socket_used_for_power, CreateDisplayFlags flags ) {
        if( does_display_flag_combo_contain_flag( flags, CreateDisplayFlags.SetPuzzleSolutionData ) ) {
            set_puzzle_solution_data( orig_solution );
        }
        reset_solution_attempt();
        // controls whether the solution letter area is normal, or the special blank for failing to solve
        if( does_display_flag_combo_contain_flag( flags, CreateDisplayFlags.CreateSolutionArea ) ) {
            // The socket pool is built with NUM_JUMBLED_LETTERS entries, so longer solutions get an
            // empty solution area instead of running past the pool.
            if( m_solution_no_spaces.Length <= Puzzle.NUM_JUMBLED_LETTERS ) {
                create_solution_area( orig_solution );
            }
            else {
                create_solution_area( string.Empty );
            }
        }
        // if we encountered an error with the solution area method above, handle it below
        switch( m_error_creating_solution_area_type ) {
            case CreateDisplayErrorTypes.None:
                // this code section is for if we used a power that needs us to display the jumbled show in a special way (solve letter/remove letter powers)
                if( does_display_flag_combo_contain_flag( flags, CreateDisplayFlags.SolveLetterUsed ) ) {
                    // The blank count was just reset to the full solution length, so it is
                    // recounted from the sockets that already hold non-permanent buttons before
                    // power-up letters are applied.
                    count_filled_blanks_in_solution_attempt();
                    if( socket_used_for_power != null ) {
                        UILetterButton button_used_for_power = socket_used_for_power.ButtonInSocket;
                        if( button_used_for_power != null ) {
                            // The button the solve power targets is sent back to the tray to free
                            // its socket for the solved letter, so one more blank is counted.
                            button_used_for_power.snap_back_to_original_grid_position();
                            socket_used_for_power.ButtonInSocket = null;
                            m_num_blanks_in_solution_attempt++;
                        }
                    }
                    hide_removed_letter_buttons( jumbled_solution );
                }
                else if( does_display_flag_combo_contain_flag( flags, CreateDisplayFlags.RemoveLetterUsed ) ) {
                    count_filled_blanks_in_solution_attempt();
                    for( int i = 0; i < jumbled_solution.Length && i < m_letter_button_pool.Count; i++ ) {
                        // '*' marks a tile removed by the remove-letter power; any socket holding
                        // that tile is emptied before the tile is hidden, to keep the blank count
                        // right.
                        if( is_letter_removed( jumbled_solution[ i ] ) ) {
                            UILetterSocket socket_letter_removed_from = find_socket_that_button_is_on( m_letter_button_pool[ i ] );
                            if( socket_letter_removed_from != null ) {
                                socket_letter_removed_from.ButtonInSocket = null;
                                m_num_blanks_in_solution_attempt++;
                            }
                            m_letter_button_pool[ i ].hide();
                        }
                    }
                }
                // normal jumbled area portion 
                else {
                    create_jumbled_area( jumbled_solution );
                }
                break;
            // error: the solution display can't fit this one word we are about to display on one row
            case CreateDisplayErrorTypes.WordIsTooLongForOneLine:
                // On a layout error, the jumbled tiles spell out the error text, and no special
                // buttons, solved letters or solution attempt are processed.
                create_jumbled_area( "TOOLONGONELINE" );
                return;
            // error: the solution display requires more than the max # of rows to display on
            case CreateDisplayErrorTypes.RequiresMoreThanThreeLines:
                create_jumbled_area( "OVER3LINES" );
                return;
        }
        // this next block will dictate what happens at the end of this frame if we didn't error out in the first switch statement
        create_additional_special_letter_buttons_if_needed( special_char_indices.Count );
        assign_permanent_letters_and_special_chars_to_solution_area( jumbled_solution, special_char_indices );
        // do not send a solution attempt if we just used the remove letter power
        if( !does_display_flag_combo_contain_flag( flags, CreateDisplayFlags.RemoveLetterUsed ) ) {
            construct_and_send_off_solution_attempt();
        }
        if( s_puzzle_display_created_event != null ) {
            s_puzzle_display_created_event();
        }
    }
	#endregion

    #region Creation Methods
    private bool does_display_flag_combo_contain_flag( CreateDisplayFlags flag_combo, CreateDisplayFlags flag ) {
        // This is true only when every bit of flag is set, so combined flags need all of their
        // parts.
        return ( flag_combo & flag ) == flag;
    }

    private void set_puzzle_solution_data( string orig_solution ) {
        StringBuilder sb = new StringBuilder( orig_solution.Length );
        for( int i = 0; i < orig_solution.Length; i++ ) {
            // Letters are uppercased and spaces dropped; socket indices match positions in this
            // string.
            char c = char.ToUpper( orig_solution[ i ] );
            if( c != ' ' ) {
                sb.Append( c );
            }
        }
        m_solution_no_spaces = sb.ToString();
        m_solution_original = orig_solution;
    }

    private void reset_solution_attempt() {
        m_solution_attempt = string.Empty;
        m_num_blanks_in_solution_attempt = m_solution_no_spaces.Length;
    }

    private void create_jumbled_area( string jumbled_solution ) {
        for( int i = 0; i < jumbled_solution.Length && i < m_letter_button_pool.Count; i++ ) {
            create_letter_display( m_letter_button_pool[ i ], jumbled_solution[ i ], letter_button_clicked_event, letter_button_dropped_on_letter_button_event, letter_button_dropped_somewhere_event );
            m_letter_button_pool[ i ].set_state( UILetterButton.State.Jumbled );
            UnityHelper.add_child_to_parent( m_letter_button_pool[ i ].gameObject, m_scrambled_ui_grid.gameObject, false );
        }
        for( int i = jumbled_solution.Length; i < m_letter_button_pool.Count; i++ ) {
            put_into_unused_pool( m_letter_button_pool[ i ].gameObject );
        }
        m_scrambled_ui_grid.gameObject.SetActive( true );
        m_scrambled_ui_grid.Reposition();
        // kinda hack. do not want to leave the grid game object active if we are currently not active, but want to keep it active if we are active
        if( !gameObject.activeInHierarchy ) {
            m_scrambled_ui_grid.gameObject.SetActive( false );
        }
        // giving each letter button a chance to initialize their local data
        initialize_letter_buttons();
        hide_removed_letter_buttons( jumbled_solution );
    }

    private void initialize_letter_buttons() {
        for( int i = 0; i < m_letter_button_pool.Count; i++ ) {
            // Each button stores its current world position as its home spot, so this must run
            // after the grid has been repositioned.
            m_letter_button_pool[ i ].init( m_letter_button_pool[ i ].transform.position, UILetterButton.State.Jumbled );
        }
    }

    private void hide_removed_letter_buttons( string jumbled_solution ) {
        for( int i = 0; i < jumbled_solution.Length && i < m_letter_button_pool.Count; i++ ) {
            if( is_letter_removed( jumbled_solution[ i ] ) ) {
                m_letter_button_pool[ i ].hide();
            }
        }
    }

    private void count_filled_blanks_in_solution_attempt() {
        for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
            UILetterButton letter_socket_button = m_letter_socket_pool[i].ButtonInSocket;
            if( letter_socket_button != null && !letter_socket_button.is_letter_on_button_permanently_solved() ) {
                m_num_blanks_in_solution_attempt--;
            }
        }
    }

    private void create_solution_area( string orig_solution ) {
        m_error_creating_solution_area_type = CreateDisplayErrorTypes.None;
        List<string> lines_of_solution = break_into_lines_for_display( orig_solution );
        if( lines_of_solution == null ) {
            // there was an error breaking into lines for display, so no socket is placed
            lines_of_solution = new List<string>();
        }
        Vector3 pos = Vector3.zero;
        int socket_index = 0;
        for( int line_of_solution_index = 0; line_of_solution_index < lines_of_solution.Count; line_of_solution_index++ ) {
            string line_of_solution = lines_of_solution[ line_of_solution_index ];
            int num_letters_in_line = 0;
            int num_spaces_in_line = 0;
            for( int letter_index = 0; letter_index < line_of_solution.Length; letter_index++ ) {
                if( line_of_solution[ letter_index ] == ' ' ) {
                    num_spaces_in_line++;
                }
                else {
                    num_letters_in_line++;
                }
            }
            // Centers the row on x = 0 and then shifts by half a button, since sockets are placed
            // by their centers. For example, with 3 letters, width 80, padding 10 and no spaces,
            // the row is 260 wide and the first center is -130 + 40 = -90.
            float x_pos_for_first_letter_in_line = -( m_letter_button_width * num_letters_in_line + m_horizontal_solution_letter_padding * ( num_letters_in_line - 1 )
                                                + m_horizontal_space_width * num_spaces_in_line ) * 0.5f + m_letter_button_width * 0.5f;
            pos.x = x_pos_for_first_letter_in_line;
            for( int letter_index = 0; letter_index < line_of_solution.Length && socket_index < m_letter_socket_pool.Count; letter_index++ ) {
                if( line_of_solution[ letter_index ] != ' ' ) {
                    create_socket_display( m_letter_socket_pool[ socket_index ], letter_button_dropped_on_socket_event );
                    UnityHelper.add_child_to_parent( m_letter_socket_pool[ socket_index ].gameObject, m_solution_letter_area, false );
                    m_letter_socket_pool[ socket_index ].transform.localPosition = pos;
                    pos.x += m_horizontal_solution_letter_offset;
                    socket_index++;
                }
                else {
                    pos.x += m_horizontal_space_width;
                }
            }
            pos.y -= VERTICAL_SOLUTION_LETTER_SPACING;
        }
        // Sockets beyond those just placed are parked so they no longer show.
        for( int i = socket_index; i < m_letter_socket_pool.Count; i++ ) {
            put_into_unused_pool( m_letter_socket_pool[ i ].gameObject );
        }
        TutorialManager.Instance.refresh_tutorial();
    }

    private List<string> break_into_lines_for_display( string orig_solution ) {
        // One button width is kept as margin so a row's total width leaves room for centered
        // placement.
        float solution_area_width_factoring_in_letter_width = m_solution_area_width - m_letter_button_width;
        string[] words_of_original_solution = orig_solution.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
        List<string> lines = new List<string>();
        StringBuilder sb = new StringBuilder();
        float total_width_of_line = 0.0f;
        for( int i = 0; i < words_of_original_solution.Length; i++ ) {
            string current_word = words_of_original_solution[ i ];
            float width_of_word = m_letter_button_width * current_word.Length + m_horizontal_solution_letter_padding * ( current_word.Length - 1 );
            if( width_of_word > solution_area_width_factoring_in_letter_width ) {
                Debug.LogError( current_word + " is too long to fit on one line!" );
                m_error_creating_solution_area_type = CreateDisplayErrorTypes.WordIsTooLongForOneLine;
                return null;
            }
            total_width_of_line += width_of_word;
            // A word that fits is appended along with a trailing space only if that space also
            // fits; if it does not, the row is closed at once, so the next word starts a new row.
            if( total_width_of_line <= solution_area_width_factoring_in_letter_width ) {
                sb.Append( current_word );
                total_width_of_line += m_horizontal_space_width;
                if( total_width_of_line <= solution_area_width_factoring_in_letter_width ) {
                    sb.Append( ' ' );
                }
                else {
                    add_row_to_lines_of_solution_and_reset_width( sb, lines, ref total_width_of_line );
                }
            }
            else {
                add_row_to_lines_of_solution_and_reset_width( sb, lines, ref total_width_of_line );
                // see if the word can be put on a new row
                i--;
            }
        }
        if( sb.Length > 0 ) {
            add_row_to_lines_of_solution_and_reset_width( sb, lines, ref total_width_of_line );
        }
        // Rows are capped at MAX_SOLUTION_ROWS (2), even though the error value's name says three
        // lines.
        if( lines.Count > MAX_SOLUTION_ROWS ) {
            Debug.LogError( orig_solution + " requires more than " + MAX_SOLUTION_ROWS + " rows to display!" );
            m_error_creating_solution_area_type = CreateDisplayErrorTypes.RequiresMoreThanThreeLines;
            return null;
        }
        return lines;
    }

    private void add_row_to_lines_of_solution_and_reset_width( StringBuilder row, List<string> lines_of_solution, ref float line_width ) {
        remove_trailing_space_from_stringbuilder( row );
        lines_of_solution.Add( row.ToString() );
        line_width = 0.0f;
        UnityHelper.clear_stringbuilder( row );
    }

    private void remove_trailing_space_from_stringbuilder( StringBuilder sb ) {
        if( sb.Length > 0 && sb[ sb.Length - 1 ] == ' ' ) {
            sb.Length--;
        }
    }

    private void create_letter_display( UILetterButton letter_button, char label_value, Action<UILetterButton> button_clicked_event, Action<UILetterButton, UILetterButton> button_dropped_on_button_event, Action<UILetterButton> button_dropped_somewhere_event ) {
        bool is_letter_permanently_invisible = is_letter_removed( label_value );
        bool is_letter_permanently_solved = is_letter_solved( label_value );
        bool is_special_char = Puzzle.is_char_special( label_value );
        letter_button.gameObject.SetActive( true );
        if( !is_letter_permanently_invisible && !is_letter_permanently_solved && !is_special_char ) {
            letter_button.LabelText = label_value.ToString();
            letter_button.m_letter_button_clicked_event = button_clicked_event;
            letter_button.m_letter_button_dropped_on_letter_button_event = button_dropped_on_button_event;
            letter_button.m_letter_button_dropped_somewhere_event = button_dropped_somewhere_event;
        }
        else {
            letter_button.LabelText = string.Empty;
            letter_button.set_all_events_to_null();
        }
    }

    private void create_socket_display( UILetterSocket letter_socket, Action<UILetterButton, UILetterSocket> button_dropped_on_socket_event ) {
        letter_socket.init();
        letter_socket.ButtonInSocket = null;
        letter_socket.m_letter_button_dropped_on_socket_event = button_dropped_on_socket_event;
        // Sockets created while the screen is hidden stay inactive.
        if( !gameObject.activeInHierarchy ) {
            letter_socket.gameObject.SetActive( false );
        }
    }

    private void assign_permanent_letters_and_special_chars_to_solution_area( string jumbled_solution, List<int> special_char_indices ) {
        for( int i = 0; i < jumbled_solution.Length; i++ ) {
            if( is_letter_solved_and_not_permanently_removed( jumbled_solution[ i ] ) ) {
                // The char value itself is the index into the solution: codes below ' ' mark a
                // letter already solved at that position, so a char of 3 means socket 3 and the
                // fourth letter of m_solution_no_spaces.
                int solution_letter_index = jumbled_solution[ i ];
                char letter = m_solution_no_spaces[ solution_letter_index ];
                UILetterButton letter_button = m_letter_button_pool[ i ];
                UILetterSocket button_socket_used = find_socket_that_button_is_on( letter_button );
                // Solved tiles already in another socket are pulled out first; permanently solved
                // ones are skipped, since they were never counted as filled blanks.
                if( button_socket_used != null && !letter_button.is_letter_on_button_permanently_solved() ) {
                    button_socket_used.ButtonInSocket = null;
                    m_num_blanks_in_solution_attempt++;
                }
                UILetterSocket letter_socket = solution_letter_index < m_letter_socket_pool.Count ? m_letter_socket_pool[ solution_letter_index ] : null;
                make_a_permanent_solution_letter_button( letter_button, letter_socket, letter, UILetterButton.State.Solved );
            }
        }
        // create special char buttons if they dont already exist
        for( int i = 0; i < special_char_indices.Count && i < m_special_letter_button_pool.Count; i++ ) {
            // Special buttons are created with '&' and no handlers; the real label is set later by
            // make_a_permanent_solution_letter_button.
            create_letter_display( m_special_letter_button_pool[ i ], '&', null, null, null );
            m_special_letter_button_pool[ i ].set_state( UILetterButton.State.Special );
            UnityHelper.add_child_to_parent( m_special_letter_button_pool[ i ].gameObject, m_solution_letter_area.gameObject, false );
            m_special_letter_button_pool[ i ].init( Vector3.zero, UILetterButton.State.Hidden );
        }
        for( int i = special_char_indices.Count; i < m_special_letter_button_pool.Count; i++ ) {
            put_into_unused_pool( m_special_letter_button_pool[ i ].gameObject );
        }
        for( int i = 0; i < special_char_indices.Count; i++ ) {
            int letter_index = special_char_indices[ i ];
            char letter = m_solution_no_spaces[ letter_index ];
            UILetterButton letter_button = m_special_letter_button_pool[ i ];
            UILetterSocket letter_socket = letter_index < m_letter_socket_pool.Count ? m_letter_socket_pool[ letter_index ] : null;
            make_a_permanent_solution_letter_button( letter_button, letter_socket, letter, UILetterButton.State.Special );
        }
    }

    private void make_a_permanent_solution_letter_button( UILetterButton button, UILetterSocket socket, char label_value, UILetterButton.State state ) {
        if( button != null && socket != null ) {
            button.LabelText = label_value.ToString();
            set_button_into_socket( button, socket, state, false );
            button.set_all_events_to_null();
            // Every permanent letter or special char fills a blank, which lets
            // construct_and_send_off_solution_attempt fire once the player fills the rest.
            m_num_blanks_in_solution_attempt--;
        }
    }
    #endregion

    #region Helper Methods
    private bool is_letter_removed( char letter ) {
        return letter == '*';
    }

    private bool is_letter_solved( char letter ) {
        // Chars 0 through 31 encode "solved" with the solution index as the char value, which caps
        // solved positions at 32; real letters and '*' are never in this range.
        return letter >= '\0' && letter < ' ';
    }

    private bool is_letter_solved_and_not_permanently_removed( char letter ) {
        return is_letter_solved( letter ) && !is_letter_removed( letter );
    }

    private bool is_letter_solved_and_not_permanently_removed( string label_text ) {
        if( !string.IsNullOrEmpty( label_text ) ) {
            return is_letter_solved_and_not_permanently_removed( label_text[ 0 ] );
        }
        return false;
    }

    private void put_into_unused_pool( GameObject pooled_object ) {
        pooled_object.gameObject.SetActive( false );
        UnityHelper.add_child_to_parent( pooled_object, m_unused_letter_pool_area, false );
    }

    private void set_button_into_socket( UILetterButton button, UILetterSocket socket, UILetterButton.State state, bool play_sound ) {
        socket.ButtonInSocket = button;
        button.transform.position = socket.PositionOnTopOfSocket;
        button.show_as_solution_letter( state );
        if( play_sound ) {
            SoundManager.play_sound_static( SoundItem.SoundEnum.LETTER_SELECT );
        }
    }

    private void set_button_into_socket_and_fire_event( UILetterButton button, UILetterSocket socket, UILetterButton.State state, bool play_sound ) {
        set_button_into_socket( button, socket, state, play_sound );
        if( s_button_set_into_socket_event != null ) {
            s_button_set_into_socket_event( button, find_index_of_letter_socket_that_button_is_on( button ) );
        }
    }

    private void drop_button_in_jumbled_area( UILetterButton button, bool play_sound ) {
        button.snap_back_to_original_grid_position();
        if( s_button_moved_into_jumbled_area_event != null ) {
            s_button_moved_into_jumbled_area_event( button );
        }
        if( play_sound ) {
            SoundManager.play_sound_static( SoundItem.SoundEnum.LETTER_DESELECT );
        }
    }

    private void snap_button_back_to_original_position_and_play_sound( UILetterButton button ) {
        button.snap_back_to_original_grid_position();
        SoundManager.play_sound_static( SoundItem.SoundEnum.LETTER_DESELECT );
    }
    #endregion

    #region Letter Button Event Methods and Helpers
    private void letter_button_clicked_event( UILetterButton letter_button ) {
        int index_of_socket = find_index_of_letter_socket_that_button_is_on( letter_button );
        // letter in jumbled area was clicked
        if( index_of_socket == LETTER_BUTTON_NOT_IN_SOCKET ) {
            int index_of_empty_spot_in_solution_area = find_first_empty_spot_in_solution_area();
            if( index_of_empty_spot_in_solution_area != NO_EMPTY_SPOT_IN_SOLUTION_AREA ) {
                UILetterSocket letter_socket = m_letter_socket_pool[ index_of_empty_spot_in_solution_area ];
                set_button_into_socket_and_fire_event( letter_button, letter_socket, UILetterButton.State.Solution, true );
                m_num_blanks_in_solution_attempt--;
                construct_and_send_off_solution_attempt();
            }
        }
        // letter in the solution area was clicked
        else {
            // A tapped solution letter goes back to the tray; any flashing from a power-up is
            // cancelled so the states of the remaining letters get restored.
            m_letter_socket_pool[ index_of_socket ].ButtonInSocket = null;
            m_num_blanks_in_solution_attempt++;
            drop_button_in_jumbled_area( letter_button, true );
            if( s_num_letters_flashing > 0 ) {
                update_button_states( false );
                s_num_letters_flashing = 0;
            }
        }
    }

    private void letter_button_dropped_on_socket_event( UILetterButton dropped_button, UILetterSocket socket ) {
        bool was_dropped_button_in_a_socket_already = false;
        // return button in source socket to tray, if applicable
        UILetterSocket socket_that_dropped_button_is_in = find_socket_that_button_is_on( dropped_button );
        if( socket_that_dropped_button_is_in != null ) {
            was_dropped_button_in_a_socket_already = true;
            socket_that_dropped_button_is_in.ButtonInSocket = null;
        }
        // snap dropped button to socket
        set_button_into_socket_and_fire_event( dropped_button, socket, UILetterButton.State.Solution, true );
        // Moving a button from one socket to another leaves the blank count unchanged; only
        // buttons coming from the tray fill a blank.
        if( !was_dropped_button_in_a_socket_already ) {
            m_num_blanks_in_solution_attempt--;
        }
        // send solution
        construct_and_send_off_solution_attempt();
    }


    private void letter_button_dropped_on_letter_button_event( UILetterButton dropped_button, UILetterButton button_dropped_onto ) {
        UILetterSocket socket_that_button_dropped_onto_is_on = find_socket_that_button_is_on( button_dropped_onto );
        UILetterSocket socket_the_dropped_button_is_on = find_socket_that_button_is_on( dropped_button );
        if( socket_that_button_dropped_onto_is_on != null ) {
            // scenario #1: both letter buttons are in letter sockets, so we swap them
            if( socket_the_dropped_button_is_on != null ) {
                // A swap keeps the number of filled sockets the same, so the blank count is left
                // alone.
                dropped_button.transform.position = socket_that_button_dropped_onto_is_on.PositionOnTopOfSocket;
                button_dropped_onto.transform.position = socket_the_dropped_button_is_on.PositionOnTopOfSocket;
                socket_the_dropped_button_is_on.ButtonInSocket = button_dropped_onto;
                socket_that_button_dropped_onto_is_on.ButtonInSocket = dropped_button;
                dropped_button.show_as_solution_letter( UILetterButton.State.Solution );
                SoundManager.play_sound_static( SoundItem.SoundEnum.LETTER_SELECT );
            }
            // scenario #2: we dropped a letter button onto a different letter socket's button (because we missed the letter socket)
            else {
                // A tray button dropped on a socket's button takes over that socket and bumps the
                // occupant back to the tray, so the number of filled sockets stays the same.
                set_button_into_socket( dropped_button, socket_that_button_dropped_onto_is_on, UILetterButton.State.Solution, true );
                button_dropped_onto.snap_back_to_original_grid_position();
            }
            construct_and_send_off_solution_attempt();
        }
        // scenario #3: we dropped a button from a letter socket into the jumbled area
        else if( socket_the_dropped_button_is_on != null ) {
            socket_the_dropped_button_is_on.ButtonInSocket = null;
            m_num_blanks_in_solution_attempt++;
            drop_button_in_jumbled_area( dropped_button, true );
        }
        // scenario #4: we are wasting our time by attempting to drop a jumbled letter button onto a jumbled letter button
        else {
            snap_button_back_to_original_position_and_play_sound( dropped_button );
        }
    }

    private void letter_button_dropped_on_jumbled_area_event( UILetterButton dropped_button ) {
        UILetterSocket socket_that_dropped_button_is_in = find_socket_that_button_is_on( dropped_button );
        if( socket_that_dropped_button_is_in != null ) {
            socket_that_dropped_button_is_in.ButtonInSocket = null;
            m_num_blanks_in_solution_attempt++;
        }
        drop_button_in_jumbled_area( dropped_button, true );
    }

    // in case we somehow miss a drop that would put a button into a socket, snap it back to the position it was solved at
    private void letter_button_dropped_somewhere_event( UILetterButton dropped_button ) {
        // if the button is on a letter socket, set the button into the socket appropriately
        UILetterSocket nearby_available_socket = find_socket_that_button_is_on( dropped_button );
        if( nearby_available_socket != null ) {
            set_button_into_socket( dropped_button, nearby_available_socket, UILetterButton.State.Solution, true );
        }
        else {
            snap_button_back_to_original_position_and_play_sound( dropped_button );
        }
    }
    #endregion

    #region Solution-Related Methods
	// creates the solution attempt, putting spaces back where the original solution has them
	private void construct_and_send_off_solution_attempt() {
		// Submits only when no blanks remain. Socket order follows the non-space chars of
		// m_solution_original, so for example "AB C" is rebuilt from sockets 0, 1 and 2 with the
		// space put back. This raises s_solution_inputted_event with no null check, so at least
		// one subscriber must exist.
		if( m_num_blanks_in_solution_attempt <= 0 ) {
            int index_of_letter_in_solution = 0;
            int index_in_letter_socket_pool = 0;
            for( ; index_of_letter_in_solution < m_solution_original.Length; index_of_letter_in_solution++ ) {
                if( m_solution_original[ index_of_letter_in_solution ] == ' ' ) {
                    m_solution_attempt_sb.Append( ' ' );
                }
                else {
                    if( m_letter_socket_pool[ index_in_letter_socket_pool ].ButtonInSocket != null ) {
                        m_solution_attempt_sb.Append( m_letter_socket_pool[ index_in_letter_socket_pool ].ButtonInSocket.LabelText );
                    }
                    else {
						Debug.LogError( "SolutionUIManager::button_in_socket[" + index_in_letter_socket_pool + "] is null while constructing solution attempt!", this );
                    }
                    index_in_letter_socket_pool++;
                }
            }
			m_solution_attempt = m_solution_attempt_sb.ToString();
			s_solution_inputted_event( m_solution_attempt );
			UnityHelper.clear_stringbuilder( m_solution_attempt_sb );
		}
	}

	// powerup method of removing letters from the solution area and putting them back into the jumbled area
	public void clear_solution_letters() {
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			UILetterButton button_in_socket = m_letter_socket_pool[ i ].ButtonInSocket;
			// Permanent letters stay in place; only letters the player placed go back to the tray.
			if( button_in_socket != null && !button_in_socket.is_letter_on_button_permanently_solved() ) {
                m_letter_socket_pool[ i ].ButtonInSocket = null;
				button_in_socket.snap_back_to_original_grid_position();
				m_num_blanks_in_solution_attempt++;
			}
		}
	}

	private void clear_buttons_from_all_sockets() {
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			UILetterButton button_in_socket = m_letter_socket_pool[ i ].ButtonInSocket;
			if( button_in_socket != null && !button_in_socket.is_letter_on_button_permanently_solved() ) {
                m_letter_socket_pool[ i ].ButtonInSocket = null;
			}
		}
	}

	// set_permanently_solved: if true, we will set the state for all letter buttons to UILetterButton.State.Solved
	private void update_button_states( bool set_permanently_solved ) {
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			if( set_permanently_solved ) {
				if( m_letter_socket_pool[ i ].ButtonInSocket != null ) {
					m_letter_socket_pool[ i ].ButtonInSocket.set_state( UILetterButton.State.Solved );
				}
			}
			else {
				UILetterButton actual_solution_letter_button = m_letter_socket_pool[ i ].ButtonInSocket;
				if( actual_solution_letter_button != null ) {
					if( !actual_solution_letter_button.is_letter_on_button_permanently_solved() ) {
						actual_solution_letter_button.set_state( UILetterButton.State.Solution );
					}
					else if( Puzzle.is_char_special( actual_solution_letter_button.LabelText ) ) {
						actual_solution_letter_button.set_state( UILetterButton.State.Solved );
					}
					else {
						actual_solution_letter_button.set_state( UILetterButton.State.Solved );
					}
				}
			}
		}
	}

	// error behavior #3: will show an X over all letters currently in the solution area
	public void incorrect_answer_display() {
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			UILetterButton button_in_socket = m_letter_socket_pool[ i ].ButtonInSocket;
			if( button_in_socket != null ) {
				button_in_socket.set_state( UILetterButton.State.Incorrect );
			}
		}
	}
	#endregion

	#region Gets and Sets
	private int find_first_empty_spot_in_solution_area() {
		// Sockets are checked in order, so a tapped tile fills the leftmost empty slot.
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			if( m_letter_socket_pool[ i ].ButtonInSocket == null ) {
				return i;
			}
		}
		return NO_EMPTY_SPOT_IN_SOLUTION_AREA;
	}

	private int find_index_of_letter_socket_that_button_is_on( UILetterButton letter_button ) {
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			if( m_letter_socket_pool[ i ].ButtonInSocket == letter_button ) {
				return i;
			}
		}
		return LETTER_BUTTON_NOT_IN_SOCKET;
	}

	private UILetterSocket find_socket_that_button_is_on( UILetterButton letter_button ) {
		int index_of_letter_socket_that_button_is_on = find_index_of_letter_socket_that_button_is_on( letter_button );
		if( index_of_letter_socket_that_button_is_on != LETTER_BUTTON_NOT_IN_SOCKET ) {
			return m_letter_socket_pool[ index_of_letter_socket_that_button_is_on ];
		}
		return null;
	}

	public bool are_there_letters_in_solution_area() {
		// The blank count starts at the solution length, so any value below it means some socket
		// holds a letter.
		return m_num_blanks_in_solution_attempt < m_solution_no_spaces.Length;
	}

	public bool are_there_non_permanent_letters_in_solution_area() {
		for( int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++ ) {
			UILetterButton button_in_socket = m_letter_socket_pool[ i ].ButtonInSocket;
			if( button_in_socket != null && !button_in_socket.is_letter_on_button_permanently_solved() ) {
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Timer Logic on Power Buttons
	/// <summary>
	/// The default parameters let this method match s_button_set_into_socket_event, so placing a
	/// letter resets the pulsing.
	/// </summary>
	public void reset_idle_timer( UILetterButton unused_button = null, int unused_int = 0 ) {
        for( int i = 0; i < m_power_buttons.Length; i++ ) {
            m_power_buttons[ i ].reset();
        }
	}

	void Update() {
		// for idle timer on power buttons
		if( !GameUIManager.Instance.is_a_sub_screen_showing() && TutorialManager.Instance.is_tutorial_showing() ) {
			for( int i = 0; i < m_power_buttons.Length; i++ ) {
				m_power_buttons[ i ].update_idle_time();
			}
		}

		if( HintManager.Instance != null ) {
			HintManager.Instance.update_manager();
		}
	}
	#endregion

	#region Misc Methods
    private void open_coin_shop() {
        GameUIManager.Instance.open_shop( ShopScreen.ShopPage.Coins );
    }

    private void open_shop_button() {
        GameUIManager.Instance.open_shop( ThemeManager.is_theme_available() ? ShopScreen.ShopPage.Themes : ShopScreen.ShopPage.Coins );
    }

    private void fetch_ads() {
        SongAdLogic.on_free_coins_button_click();
    }
	#endregion
}
