/*
 * The platinum-mode popup for a puzzle group. It shows one of three sub-layouts: start, retry or
 * complete. It then reveals the earned platinum records with tweens and sounds, and handles
 * starting or retrying the group. show pauses the group's platinum timer and picks the layout from
 * end_of_group and the current record count. The record sprites come from the chosen layout.
 * dismiss_popup either begins the group directly, or charges PLATINUM_RETRY_COST coins (or nothing
 * for a free retry), raises s_platinum_retry_event and begins it. begin_puzzle waits for the
 * group's finished-initializing event, then switches to the puzzle screen.
 */
using System;
using UnityEngine;

public class PopupPlatinumComplete : PopupBase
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

    [System.Serializable]
    public class RecordDescription
    {
        /// <summary>
        /// Each record has an empty and a filled sprite. Only the filled sprite is toggled, and its
        /// TweenScale plays the reveal.
        /// </summary>
        public UISprite m_empty_record                              = null;
        public UISprite m_filled_record                             = null;
        public TweenScale m_tween                                   = null;
    }

    [SerializeField]
    private UILabel                                                 m_group_label                       = null;
    [SerializeField]
    private GameObject[]                                            m_social_gameobjects                = null;
    /// <summary>
    /// This field is not serialized. show fills it from the active sub-layout's get_record_array.
    /// </summary>
    private RecordDescription[]                                     m_platinum_records                  = null;

    [SerializeField]
    private GameObject                                              m_retry_purchase_popup              = null;

    [SerializeField]
    private PopupPlatinumCompleteSubLayout                          m_group_start_layout                = null;
    [SerializeField]
    private PopupPlatinumCompleteSubLayout                          m_group_complete_layout             = null;
    [SerializeField]
    private PopupPlatinumCompleteSubLayout                          m_group_retry_layout                = null;
    
    private int                                                     m_records_to_show                   = 0;
    private PuzzleGroup                                             m_current_puzzle_group              = null;

    /// <summary>
    /// Set from the active layout's init result in show, and cleared when a retry begins.
    /// </summary>
    public bool ShowingCompletionPopup                              { get; private set; }

    /// <summary>
    /// Raised on each retry with the group and the coins spent. The amount is 0 for a free retry.
    /// </summary>
    public static Action<PuzzleGroup, int>                          s_platinum_retry_event              = null;


    public void show(PuzzleGroup puzzle_group, bool end_of_group)
    {
        m_current_puzzle_group                                      = puzzle_group;

        if (puzzle_group != null)
        {
            show();
            // The platinum timer is stopped as soon as the popup shows.
            puzzle_group.stop_platinum_timer();
            
            // Social objects are switched on here. Only the start layout switches them off again
            // below.
            for (int i = 0; i < m_social_gameobjects.Length; ++i)
            {
                if (m_social_gameobjects[i] != null)
                {
                    NGUITools.SetActive(m_social_gameobjects[i], true);
                }
            }

            // Set up layout parts.
            if (end_of_group)
            {
                ShowingCompletionPopup                              = m_group_complete_layout.init(true, puzzle_group, end_of_group);
                m_platinum_records                                  = m_group_complete_layout.get_record_array();

                m_group_start_layout.init(false, puzzle_group, end_of_group);
                m_group_retry_layout.init(false, puzzle_group, end_of_group);
            }
            else
            {
                if (m_current_puzzle_group != null && m_current_puzzle_group.CurrentPlatinumRecords != 0)
                {
                    ShowingCompletionPopup                          = m_group_retry_layout.init(true, puzzle_group, end_of_group);
                    m_platinum_records                              = m_group_retry_layout.get_record_array();
                    // The retry-timer subscription is made only in the retry layout.
                    // puzzle_retry_timer_finish_listener removes it once the timer finishes.
                    PuzzleGroup.s_retry_timer_finish                += puzzle_retry_timer_finish_listener;

                    m_group_start_layout.init(false, puzzle_group, end_of_group);
                }
                else
                {
                    for (int i = 0; i < m_social_gameobjects.Length; ++i)
                    {
                        if (m_social_gameobjects[i] != null)
                        {
                            NGUITools.SetActive(m_social_gameobjects[i], false);
                        }
                    }

                    ShowingCompletionPopup                          = m_group_start_layout.init(true, puzzle_group, end_of_group);
                    m_group_retry_layout.init(false, puzzle_group, end_of_group);
                }

                m_group_complete_layout.init(false, puzzle_group, end_of_group);
            }
           
            m_group_label.text                                      = GROUP_LABEL_PREFIX + m_current_puzzle_group.GroupName;
            m_records_to_show                                       = m_current_puzzle_group.CurrentPlatinumRecords;

            float record_delay                                      = 0;
            if (m_platinum_records != null)
            {
                // Example: with 2 records and a 3-entry array, entries 0 and 1 are filled, their
                // tweens restart, and a sound is scheduled after each tween's delay; entry 2 stays
                // empty.
                for (int i = 0; i < m_platinum_records.Length; ++i)
                {
                    bool show                                       = i < m_records_to_show;
                    NGUITools.SetActive(m_platinum_records[i].m_filled_record.gameObject, show);

                    if (show)
                    {
                        // Reset before enabling, so the tween replays from its start each time the
                        // popup shows.
                        m_platinum_records[i].m_tween.Reset();  
                        m_platinum_records[i].m_tween.enabled       = true;
                        SoundManager.play_sound_static(SoundItem.SoundEnum.TUTORIAL_TIP_APPEAR, m_platinum_records[i].m_tween.delay);
                        record_delay                                += m_platinum_records[i].m_tween.delay;
                        if (i == m_platinum_records.Length - 1) // last one
                        {
                            record_delay                            += m_platinum_records[i].m_tween.duration;
                        }
                    }
                }
            }

            // The retry-now popup always starts hidden. attempt_free_retry can show it again.
            hide_retry_now_popup();  
        }
    }

    /// <summary>
    /// While the group's retry timer is active, this shows the retry-now popup instead of retrying.
    /// Otherwise it runs dismiss_popup as a free retry.
    /// </summary>
    private void attempt_free_retry()
    {
        if (m_current_puzzle_group != null && m_current_puzzle_group.RetryTimerActive)
        {
            show_retry_now_popup();
        }
        else
        {
            dismiss_popup(true);
        }
    }

    /// <summary>
    /// Used for a normal button press, so a retry is paid unless the group has no records.
    /// </summary>
    public void dismiss_popup()
    {
        dismiss_popup(false);
    }

    /// <summary>
    /// Zero records starts immediately; otherwise a retry costs PLATINUM_RETRY_COST coins unless free_retry is set.
    /// On too few coins, the error shows and the popup stays open.
    /// </summary>
    public void dismiss_popup(bool free_retry)
    {
        if (m_current_puzzle_group != null)
        {
            if (m_current_puzzle_group.CurrentPlatinumRecords == 0)
            {
                begin_puzzle();
            }
            else if (PowerManager.Instance.can_spend_currency_amount(PuzzleGroup.PLATINUM_RETRY_COST) || free_retry)
            {
                // The coin check comes before free_retry, so a free retry still calls
                // can_spend_currency_amount but goes ahead even when it returns false.
                SoundManager.play_sound_static(SoundItem.SoundEnum.IAP_SUCCESSFUL);

                if (!free_retry)
                {
                    // Only paid retries spend coins; the event below reports the coins spent, the
                    // retry cost or 0.
                    PowerManager.Instance.change_currency_amount(-PuzzleGroup.PLATINUM_RETRY_COST, false, false);
                }
                ShowingCompletionPopup                              = false;
                if (s_platinum_retry_event != null)
                {
                    s_platinum_retry_event(m_current_puzzle_group, free_retry ? 0 : PuzzleGroup.PLATINUM_RETRY_COST);
                }
                begin_puzzle();
            }
            else
            {
                GameUIManager.Instance.show_error_message(INSUFFICIENT_COINS);
                // Returning here skips dismiss, so the popup stays open after the error message.
                return;
            }
        }
        
        // dismiss also runs when there is no current group.
        dismiss();
    }

    /// <summary>
    /// The listener is subscribed before set_platinum_mode_active, so a finished-initializing event
    /// raised during that call is still caught. The retry timer is cleared first.
    /// </summary>
    private void begin_puzzle()
    {
        PuzzleGroup.s_finished_initializing_event               += finished_initializing_puzzle_group_listener;
        m_current_puzzle_group.RetryTimerActive                 = false;
        m_current_puzzle_group.set_platinum_mode_active();        
    }

    private void finished_initializing_puzzle_group_listener(PuzzleGroup puzzle_group)
    {
        // The listener removes itself first, so it handles one event only. An event for another
        // group still unsubscribes it and does nothing else.
        PuzzleGroup.s_finished_initializing_event               -= finished_initializing_puzzle_group_listener;

        if (puzzle_group == m_current_puzzle_group)
        {
            PuzzleGroupManager.Instance.switch_to_puzzle_group(m_current_puzzle_group.PuzzleGroupIdentifier);
            GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen, true);
            PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PlatinumMode);
        }
    }

    private void post_to_facebook()
    {
        SocialNetworkingManager.Instance.post_to_facebook(false);
    }

    private void post_to_twitter()
    {
        SocialNetworkingManager.Instance.post_to_twitter(false);
    }

    private void show_help()
    {
        TutorialManager.Instance.play_next_tutorial_tip_in_set(TutorialManager.TutorialTipCategories.PlatinumFeaturePopup);
    }

    /// <summary>
    /// Runs once per subscription: it unsubscribes itself and hides the retry-now popup when any
    /// group's retry timer finishes.
    /// </summary>
    public void puzzle_retry_timer_finish_listener(PuzzleGroup puzzle_group)
    {
        PuzzleGroup.s_retry_timer_finish                        -= puzzle_retry_timer_finish_listener;
        hide_retry_now_popup();
    }

    private void show_retry_now_popup()
    {
        m_retry_purchase_popup.SetActive(true);
    }

    private void hide_retry_now_popup()
    {
        m_retry_purchase_popup.SetActive(false);
    }
}
