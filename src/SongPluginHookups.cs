using UnityEngine;

/// <summary>
/// Shows the store review prompt once a saved puzzle count is reached, then pushes the target
/// forward each time.
/// </summary>
public class SongPluginHookups : MonoBehaviour
{
	public static SongPluginHookups s_instance = null;
	
    // Rate Us variables
    private const string RATE_US_PLAYER_PREF = "RateUs::NextAttempt";
    private const string RATE_US_STRING = "RateUs";
    private const int PUZZLES_BEFORE_FIRST_RATE_ATTEMPT = 5;

    private int m_next_rate_us_attempt;

    [SerializeField]
    private string m_rate_us_title = "Rate Us";
    [SerializeField]
    private string m_rate_us_message = "Please rate our app?";
    [SerializeField]
    private int m_puzzles_between_rate_attempts = 10;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
		// The latest Awake sets the static reference, so a second instance replaces the first.
		s_instance = this;
        init();
    }

    void init()
    {
        // Check if we have saved any data on when to ask for a review
        m_next_rate_us_attempt = PlayerPrefs.GetInt(RATE_US_PLAYER_PREF, 0);

        PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_event;

        // If we have reached 0 though then set the initial puzzle to ask for review
        if (m_next_rate_us_attempt == 0)
        {
            // A stored value of 0 means no target has been saved yet, so the first prompt comes 5
            // puzzles from now: 12 solved gives a target of 17.
            m_next_rate_us_attempt = PuzzleGroupManager.PuzzlesCompleted + PUZZLES_BEFORE_FIRST_RATE_ATTEMPT;
            PlayerPrefs.SetInt(RATE_US_PLAYER_PREF, m_next_rate_us_attempt);
        }
    }

    void OnDestroy()
    {
        PuzzleGroupManager.s_puzzle_completed_event -= puzzle_completed_event;
    }

    void puzzle_completed_event(PuzzleGroup puzzle_group)
    {
        // Only exact equality triggers, so a count that jumps past the target never prompts and
        // the target is not moved.
        if (PuzzleGroupManager.PuzzlesCompleted == m_next_rate_us_attempt)
        {
            // only android and amazon at the moment
            EtceteraAndroid.askForReviewNow(m_rate_us_title, m_rate_us_message, Platforms.IsAmazon);

            // Update our players prefs to the next X puzzles
            m_next_rate_us_attempt = PuzzleGroupManager.PuzzlesCompleted + m_puzzles_between_rate_attempts;
            // Saved at once so the next target survives a restart: prompting at 17 with the
            // default gap of 10 stores 27.
            PlayerPrefs.SetInt(RATE_US_PLAYER_PREF, m_next_rate_us_attempt);
        }
    }
}
