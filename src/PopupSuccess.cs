using UnityEngine;


/// <summary>
/// Handles hooking up the progress bar and track information for 
/// the completed puzzle info.
/// </summary>
public class PopupSuccess : PopupBase {
	private const string STAR_CHILD_STRING_PREFIX = "Star_";
		
	/// <summary>
	/// The GO used to hold the track artist.
	/// </summary>
	[SerializeField]
	private UILabel m_song_artist_label = null;
	/// <summary>
	/// The GO used to hold the track title.
	/// </summary>
	[SerializeField]
	private UILabel m_song_title_label = null;
	
	/// <summary>
	/// Label for showing the % filled in.
	/// </summary>
	[SerializeField]
	private UILabel m_progress_bar_label = null;
	
	/// <summary>
	/// The GO used to hold the progress bar.
	/// </summary>
	[SerializeField]
	private UISprite m_progress_bar = null;
	
	[SerializeField]
	private GameObject m_finished_gameobject = null;
	
	[SerializeField]
	private GameObject m_next_button_gameobject = null;

	[SerializeField]
	private GameObject m_background_anchor = null;
	
	/// <summary>
	/// A single particle effect that will play when the completed popup shows.
	/// </summary>
	[SerializeField]
	private ParticleSystem m_group_completed_particle_effect = null;

	/// <summary>
	/// The label showing the description of the artist.
	/// </summary>
	[SerializeField]
	private UILabel m_artist_description_label = null;

	/// <summary>
	/// The parent game object that holds the explosion animation.
	/// </summary>
	[SerializeField]
	private GameObject m_puzzle_completed_animation = null;

	/// <summary>
	/// The parent game object that holds the platinum explosion animation.
	/// </summary>
	[SerializeField]
	private GameObject m_platinum_puzzle_completed_animation = null;

	/// <summary>
	/// Flag for if the group completion particle effect should be played.
	/// </summary>
	private bool m_show_group_complete_particle_effect = false;

	private bool m_is_platinum_mode = false;
	
	protected override void on_show_start() {
		PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
		// This is stored for on_dismiss_start, so the effect is cleared only if it was played.
		m_show_group_complete_particle_effect = puzzle_group.IsPuzzleGroupComplete;
		
		// Fill in to infomation.
		float album_number_complete = ((float)puzzle_group.NumberOfPuzzlesCompleted) / 
			((float)puzzle_group.TotalNumberOfPuzzles);
		
		// Fill in track artist
		if (this.m_song_artist_label) {
			this.m_song_artist_label.text = puzzle_group.CurrentPuzzle.SongArtist;
		}
		// Fill in track title
		if (this.m_song_title_label) {
			this.m_song_title_label.text = puzzle_group.CurrentPuzzle.PuzzleSolution;
		}
		// Fill in the percentage complete label
		if (this.m_progress_bar_label) {
			// The "00" format pads to two digits, so 5% shows as "05%" and 100% shows as "100%".
			this.m_progress_bar_label.text = (album_number_complete * 100).ToString("00") + "%";
		}
		// Fill in progress bar
		if (this.m_progress_bar) {
			this.m_progress_bar.fillAmount = album_number_complete;
		}

		if (m_artist_description_label) {
			m_artist_description_label.text = puzzle_group.ArtistDescription;
		}

		m_is_platinum_mode = puzzle_group.IsPlatinumMode;
	}
	
	protected override void on_show_end() {
		// Show the next button while there are puzzles left, otherwise the finished state
		if (PuzzleGroupManager.Instance.AreThereUnfinishedPuzzles || m_is_platinum_mode) {
			if (m_finished_gameobject) {
				m_finished_gameobject.SetActive(false);
			}
			if (m_next_button_gameobject) {
				m_next_button_gameobject.SetActive(true);
			}
		} else {
			if (m_finished_gameobject) {
				m_finished_gameobject.SetActive(true);
			}
			if (m_next_button_gameobject) {
				m_next_button_gameobject.SetActive(false);
			}
		}
				
		if (m_show_group_complete_particle_effect && m_group_completed_particle_effect != null) {
			// Emits a fixed burst of 30 particles.
			m_group_completed_particle_effect.Emit(30);
		}	
		
		// Set up show gameobject states
		if (m_is_platinum_mode) {
			if (m_puzzle_completed_animation != null) {
				NGUITools.SetActive(m_puzzle_completed_animation, false);
			}
		} else {
			if (m_platinum_puzzle_completed_animation != null) {
				NGUITools.SetActive(m_platinum_puzzle_completed_animation, false);
			}
		}
	}
	
	protected override void on_dismiss_start() {
		SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLICK);
		
		if (m_show_group_complete_particle_effect && m_group_completed_particle_effect) {
			m_group_completed_particle_effect.Clear();
		}
	}

	void Awake() {
		ThemeManager.register_background_anchor(m_background_anchor);
	}
}
