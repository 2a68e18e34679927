/*
 * Lays out one panel of the platinum summary popup. PopupPlatinumComplete calls init on each of
 * its three sub-layouts, passing show as true to just one of them. The shown layout fills its
 * labels and buttons for one of three cases: the end of a group, a first start with no records, or
 * a retry after records were earned. In the end-of-group case, and in the retry case while the
 * retry timer runs, it subscribes to PuzzleGroup's static retry-timer events. Their handlers match
 * the event's group against m_puzzle_group, refreshing the countdown label and hiding the timer
 * button when that group's timer ends.
 */
using UnityEngine;

/// <summary>
/// One of three layouts for PopupPlatinumComplete; init returns true only when it is shown for the
/// end of a group.
/// </summary>
public class PopupPlatinumCompleteSubLayout : MonoBehaviour
{
    private const  string INSUFFICIENT_COINS    = "You do not have enough coins.";
    private const  string START_GROUP           = "Race the clock to get Platinum Records!";
    private const  string RETRY_GROUP           = "Try again for {0} coins?";
    private const  string YOUR_TIME             = "Your Time: {0}";
    private const  string BEST_TIME             = "Best Time: {0}";
    private const  string EARNED                = "You have earned";
    private const  string PLATINUM_RECORDS      = "Platinum Records!";
    private const  string PLAY                  = "PLAY";
    private const  string RETRY                 = "RETRY";
    private const  string NEXT                  = "NEXT";
    private const  string OKAY                  = "OKAY";
    private const  string GROUP_LABEL_PREFIX    = "Group ";
    /// <summary>
    /// Used only by the record-count switches: two records show the double banner and three the
    /// triple.
    /// </summary>
    private const  string DOUBLE_PLATINUM       = "DOUBLE PLATINUM!";
    private const  string TRIPLE_PLATINUM       = "TRIPLE PLATINUM!";
    
    /// <summary>
    /// Every widget reference below, except the record array, is null-checked before use. A layout
    /// can leave out widgets it does not display.
    /// </summary>
    [SerializeField]
    private UILabel                     m_button_label          = null;
    [SerializeField]          
    private UILabel                     m_description_label     = null;
    [SerializeField]          
    private UILabel                     m_best_time_label       = null;
    [SerializeField]          
    private UILabel                     m_your_time_label       = null;
    [SerializeField]          
    private UILabel                     m_retry_timer_label     = null;
    [SerializeField]          
    private UILabel                     m_records_label         = null;
    [SerializeField]          
    private GameObject                  m_records_object        = null;

    [SerializeField]
    private GameObject                  m_default_button        = null;
    [SerializeField]          
    private GameObject                  m_retry_button          = null;
    [SerializeField]          
    private GameObject                  m_timer_button          = null;

    /// <summary>
    /// Not read here. get_record_array passes this array to the owning popup, which fills and
    /// animates the records.
    /// </summary>
    [SerializeField]
    private PopupPlatinumComplete.RecordDescription[]          m_platinum_records      = null;

    /// <summary>
    /// Assigned only when init shows the layout and compared by both event handlers. Until the
    /// layout is first shown it is null, and a hidden layout keeps the group from its last showing.
    /// </summary>
    private PuzzleGroup                 m_puzzle_group          = null;

    /// <summary>
    /// When hidden, the layout is deactivated and nothing else is set, so its earlier handler
    /// subscriptions stay.
    /// </summary>
    public bool init(bool show, PuzzleGroup puzzle_group, bool end_of_group)
    {
        if (!show)
        {
            // Returns before m_puzzle_group or any label is touched, so a hidden layout keeps the
            // state of its last showing.
            gameObject.SetActive(false);
            
            return false;
        }

        gameObject.SetActive(true);
        m_puzzle_group = puzzle_group;

        if (end_of_group)
        {
           if (m_description_label != null)
            {
                m_description_label.gameObject.SetActive(false);
            }

            if (m_your_time_label != null)
            {
                // Shows the time of the run just finished. The retry case below refreshes only the
                // best time and leaves this label's text unchanged.
                m_your_time_label.text = string.Format(YOUR_TIME, puzzle_group.CurrentPlatinumTime.format_time_without_hours());
            }

            if (m_best_time_label != null)
            {
                m_best_time_label.text  = string.Format(BEST_TIME, puzzle_group.BestPlatinumTime.format_time_without_hours());
            }

            if (m_records_label != null)
            {
                string platinum_records_string = PLATINUM_RECORDS;
                // One record keeps the default text; two and three get their own banners.
                switch(puzzle_group.CurrentPlatinumRecords)
                {
                    case 2: platinum_records_string = DOUBLE_PLATINUM;  break;
                    case 3: platinum_records_string = TRIPLE_PLATINUM;  break;
                    default:                                            break;
                }
                m_records_label.text    = platinum_records_string;
            }

            // Both earned-record cases hide the default button, while the first-start case leaves
            // it as it is.
            if (m_default_button != null)
            {
                m_default_button.SetActive(false);
            }

            if (m_timer_button != null)
            {
                // Shown without checking RetryTimerActive, unlike the retry case. It is hidden
                // again only when this group's retry timer finishes.
                m_timer_button.SetActive(true);
            }

            // These static events are removed before they are added, so repeated inits keep one
            // handler each.
            PuzzleGroup.s_update_retry_timer -= update_timer_text;
            PuzzleGroup.s_update_retry_timer += update_timer_text;
            PuzzleGroup.s_retry_timer_finish -= puzzle_retry_timer_finish;
            PuzzleGroup.s_retry_timer_finish += puzzle_retry_timer_finish;

            // The only path that returns true, which is how the owning popup's
            // ShowingCompletionPopup becomes true.
            return true;
        }
        else
        {
            // Zero records means a first start: hide the time and record widgets and offer PLAY.
            if (puzzle_group.CurrentPlatinumRecords == 0)
            {
                if (m_records_object != null)
                {
                    m_records_object.SetActive(false);
                }

                if (m_your_time_label != null)
                {
                    m_your_time_label.gameObject.SetActive(false);
                }

                if (m_best_time_label != null)
                {
                    m_best_time_label.gameObject.SetActive(false);
                }

                if (m_records_label != null)
                {
                    m_records_label.gameObject.SetActive(false);
                }

                if (m_description_label != null)
                {
                    // Only this branch writes the description and button label texts. The other
                    // cases keep whatever text those labels already hold.
                    m_description_label.text    = START_GROUP;
                }

                if (m_timer_button != null)
                {
                    m_timer_button.gameObject.SetActive(false);
                }

                if (m_retry_button != null)
                {
                    m_retry_button.SetActive(false);
                }

                if(m_button_label != null)
                {
                    m_button_label.text         = PLAY;
                }
            }
            else
            {
                // Retry case: the description is hidden and the best time and record banner are
                // shown. For example, three records set the label to TRIPLE PLATINUM!.
                if (m_description_label != null)
                {
                    m_description_label.gameObject.SetActive(false);
                }

                if (m_records_label != null)
                {
                    string platinum_records_string = PLATINUM_RECORDS;
                    switch(puzzle_group.CurrentPlatinumRecords)
                    {
                        case 2: platinum_records_string = DOUBLE_PLATINUM;  break;
                        case 3: platinum_records_string = TRIPLE_PLATINUM;  break;
                        default:                                            break;
                    }
                    m_records_label.text                = platinum_records_string;
                }

                if (m_best_time_label != null)
                {
                    m_best_time_label.text              = string.Format(BEST_TIME, puzzle_group.BestPlatinumTime.format_time_without_hours());
                }

                if (m_default_button != null)
                {
                    m_default_button.SetActive(false);
                }

                // The timer widgets are live only while the retry timer runs; otherwise the timer
                // button stays hidden.
                if (puzzle_group.RetryTimerActive)
                {
                    // Subscribed only while the timer runs. If it is not running, handlers from an
                    // earlier init are not removed here, and the group check in each handler
                    // filters their events.
                    PuzzleGroup.s_update_retry_timer    -= update_timer_text;
                    PuzzleGroup.s_update_retry_timer    += update_timer_text;
                    PuzzleGroup.s_retry_timer_finish    -= puzzle_retry_timer_finish;
                    PuzzleGroup.s_retry_timer_finish    += puzzle_retry_timer_finish;

                    if (m_timer_button != null)
                    {
                        m_timer_button.SetActive(true);
                    }
                }
                else
                {
                    if (m_timer_button != null)
                    {
                        m_timer_button.SetActive(false);
                    }
                }
            }

            // The start and retry layouts both report false even when shown, so the popup does not
            // treat them as a completion.
            return false;
        }
    }

    /// <summary>
    /// Static events fire for every group, so the group is checked before the button is hidden.
    /// </summary>
    private void puzzle_retry_timer_finish(PuzzleGroup puzzle_group)
    {
        // For example, if another group's retry timer finishes, the group check fails and this
        // layout's timer button stays visible.
        if (m_timer_button != null && puzzle_group == m_puzzle_group)
        {
            m_timer_button.SetActive(false);
        }
    }

    /// <summary>
    /// The remaining time is formatted without hours.
    /// </summary>
    public void update_timer_text(float time_remaining, PuzzleGroup puzzle_group)
    {
        // Receives the remaining time for every group's retry timer, but only writes the label
        // when the event's group is this layout's group.
        if (m_retry_timer_label != null && puzzle_group == m_puzzle_group)
        {
            string time_text            = time_remaining.format_time_without_hours();
            m_retry_timer_label.text    = time_text;
        }
    }
    /// <summary>
    /// Returns the serialized array itself, so changes the caller makes to its records apply to
    /// this layout's widgets.
    /// </summary>
    public PopupPlatinumComplete.RecordDescription[] get_record_array()
    {
        return m_platinum_records;
    }
}
