/*
 * Handles sharing to Twitter and Facebook through a singleton that creates itself on first access,
 * counts completed puzzles, and saves across launches only whether a Facebook login ever happened.
 * Each post first checks the internet and then the login state. When logged out, it attaches login
 * handlers to the plugins' static events and continues the post from the success handler, removing
 * those handlers on success or failure. Twitter text is previewed in a confirmation popup, and the
 * screenshot variant captures the frame, shrinks tall images and uploads them as PNG. Facebook
 * posts are built from the current puzzle or the last completed group, and a busy flag blocks
 * overlapping attempts until the login fails or the post dialog completes or fails.
 */
using System;
using System.Collections;

using UnityEngine;

using Prime31;

/// <summary>
/// Manager for the social networking aspect of the game.
/// </summary>
public class SocialNetworkingManager : MonoBehaviour
{
    public const string FACEBOOK_BASE_URL_SONGZ = "http://songz-images.example/";
    public const string FACEBOOK_BASE_URL_MOVIEZ = "http://moviez-images.example/";


    /// <summary>
    /// MarketPlaceLink picks from the Google Play and Amazon links by current game and platform.
    /// </summary>
    private const string GOOGLE_PLAY_LINK_SONGZ = "https://play.google.com/store/apps/details?id=com.example.songz";
    private const string AMAZON_LINK_SONGZ = "http://www.amazon.com/gp/mas/dl/android?p=com.example.songz";
    private const string ITUNES_LINK_SONGZ = "https://itunes.apple.com/us/app/4-pics-1-song/id633827057?mt=8";
    private const string GOOGLE_PLAY_LINK_MOVIEZ = "https://play.google.com/store/apps/details?id=com.example.moviez";
    private const string AMAZON_LINK_MOVIEZ = "http://www.amazon.com/gp/mas/dl/android?p=com.example.moviez";
    private const string ITUNES_LINK_MOVIEZ = "https://itunes.apple.com/us/app/4-pics-1-movie!/id695984727?ls=1&mt=8";
    private const string HASHTAG_SONGZ = "#4pics1song";
    private const string HASHTAG_MOVIEZ = "#4pics1movie";
    /// <summary>
    /// Placeholder {0} is the subject word, {1} the store link and {2} the hashtag. The preview
    /// passes empty strings for the last two, so it reads "... puzzle!  " with trailing spaces.
    /// </summary>
    private const string TWITTER_STRING = "Do you know {0}? Help me figure out this puzzle! {1} {2}";
    /// <summary>
    /// Placeholders are {0} the lowercased platinum record text, {1} the group name, {2} the best
    /// time, {3} the link and {4} the hashtag. The Facebook score description reuses this with an
    /// empty link and hashtag.
    /// </summary>
    private const string TWITTER_STRING_SOCIAL_BRAG = "I scored {0} platinum in group {1}! Can you beat my best time of {2}? {3} {4}";
    private const string TWITTER_USER_CANCELLED_STRING = "cancelled";
    private const string TWITTER_USER_CANCELED_STRING = "canceled";
    private const int TWITTER_RESIZE_HEIGHT_LIMIT = 500;

    /// <summary>
    /// These use &lt;type&gt; and &lt;stuff&gt; markers, which are filled with string.Replace
    /// rather than string.Format.
    /// </summary>
    private const string FACEBOOK_NAME = "Do you know this <type>?";
    private const string FACEBOOK_PLATINUM_NAME = "Can you beat my time?";
    private const string FACEBOOK_MESSAGE = "Think you know <stuff>? Play for free today!";
    private const string GAME_NAME_SONGZ = "4 Pics 1 Song";
    private const string GAME_NAME_MOVIEZ = "4 Pics 1 Movie!";

    /// <summary>
    /// Set just before a Facebook login or feed post starts. Cleared by
    /// unregister_facebook_login_events, facebook_post_complete or facebook_post_failed.
    /// </summary>
    private bool m_attempting_facebook_action = false;
    private bool m_facebook_take_screenshot = false;

    private static SocialNetworkingManager s_instance = null;
    public static event Action s_facebook_button_pressed_event;
    public static event Action s_facebook_login_successful_event;
	public static event Action s_facebook_post_successful_event;

    /// <summary>
    /// Neither counter is saved. The login counter is zeroed in facebook_login_successful_logic,
    /// and the asking-a-friend counter is zeroed in facebook_post_complete.
    /// </summary>
    public static int NumPuzzlesWithoutLoggingIntoFacebook { get; private set; }
    public static int NumPuzzlesWithoutAskingAFriend { get; private set; }
    public static bool HasEverLoggedIntoFacebook { get; private set; }

    /// <summary>
    /// Lazily creates its own GameObject, hooks puzzle completion and loads saved data on first
    /// access.
    /// </summary>
    public static SocialNetworkingManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject manager_object = new GameObject("SocialNetworkingManager");
                s_instance = manager_object.AddComponent<SocialNetworkingManager>();

                // s_instance is assigned before init and load run, so an Instance read made during
                // them returns this object instead of creating a second one.
                s_instance.init();
                s_instance.load_instance_data();
            }
            return s_instance;
        }
    }

    private void init()
    {
        PuzzleGroupManager.s_puzzle_completed_event += on_puzzle_completed;
    }

    private string MarketPlaceLink
    {
        get
        {
            // Any value other than Songz gets the Moviez links. Because CurrentGame pins an unset
            // game to Moviez, reading the link early also fixes the session's game.
            if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz) {
                return Platforms.IsAmazon ? AMAZON_LINK_SONGZ : GOOGLE_PLAY_LINK_SONGZ;
            } else { // Moviez
                return Platforms.IsAmazon ? AMAZON_LINK_MOVIEZ : GOOGLE_PLAY_LINK_MOVIEZ;
            }
        }
    }

    /// <summary>
    /// Both counters count up across the session and are reset by a Facebook login or a finished
    /// post.
    /// </summary>
    private void on_puzzle_completed(PuzzleGroup unused = null)
    {
        NumPuzzlesWithoutLoggingIntoFacebook++;
        NumPuzzlesWithoutAskingAFriend++;
    }

    #region TWITTER

    /// <summary>
    /// Logged out, the matching login handlers are attached and the post continues after login. A
    /// score post with no completed group returns, logged in or not.
    /// </summary>
    public void post_to_twitter(bool take_screenshot = true)
    {
        // The connection is checked before any login attempt, so offline taps attach no handlers.
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            return;
        }

        // Logged out, exactly one handler pair is attached, chosen by take_screenshot. A score
        // post with no completed group returns before login is even started.
        if (!GCTwitter.is_logged_in())
        {
            if (take_screenshot)
            {
                // Each handler pair removes both members on either outcome, so one login attempt
                // never leaves a stale handler behind.
                GCTwitter.s_twitter_login_successful += twitter_login_with_screenshot;
                GCTwitter.s_twitter_login_failed += twitter_login_failed_with_screenshot;
            }
            else if (PuzzleGroupManager.Instance.LastPuzzleGroupCompleted != null)
            {
                GCTwitter.s_twitter_login_successful += twitter_login_without_screenshot;
                GCTwitter.s_twitter_login_failed += twitter_login_failed_without_screenshot;
            }
            else
            {
                return;
            }
            // The result arrives later through the success or failure event attached above.
            GCTwitter.login();
        }
        else if (take_screenshot || PuzzleGroupManager.Instance.LastPuzzleGroupCompleted != null)
        {
            // Logged in, the confirmation popup is shown at once under the same score-post
            // condition used for login.
            twitter_login_successful(take_screenshot);
        }
    }

    private void twitter_login_with_screenshot()
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_with_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_with_screenshot;

        twitter_login_successful(true);
    }

    private void twitter_login_without_screenshot()
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_without_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_without_screenshot;

        twitter_login_successful(false);
    }

    private void twitter_login_successful(bool take_screenshot)
    {
        // A missing popup, or one that is not a PopupSocialNetworking, makes the as-cast yield
        // null, and nothing is shown.
        PopupSocialNetworking twitter_confirmation = PopupUIManager.Instance.get_popup(PopupBase.PopupType.TwitterConfirmation) as PopupSocialNetworking;

        if (twitter_confirmation != null)
        {
            string text;
            if (take_screenshot)
            {
                text = string.Format(TWITTER_STRING,
                                     UnityHelper.game_dependent_value<string>("music", "film"), string.Empty, string.Empty);
            }
            else
            {
                // The platinum record count is used as a key into the string mapping, and the text
                // is lowercased before formatting.
                PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.LastPuzzleGroupCompleted;
                
                // Preview text leaves link and hashtag empty; they are added only when the post is
                // actually sent.
                text = string.Format(TWITTER_STRING_SOCIAL_BRAG, PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[puzzle_group.CurrentPlatinumRecords].ToLower(),
                                         puzzle_group.GroupName, TimeHelper.format_time_without_hours(puzzle_group.BestPlatinumTime),
                                         string.Empty, string.Empty);
            }
            twitter_confirmation.show(text, take_screenshot);
        }
    }

    private void twitter_login_failed_with_screenshot(string error)
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_with_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_with_screenshot;

        twitter_login_failed(error);
    }

    private void twitter_login_failed_without_screenshot(string error)
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_without_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_without_screenshot;

        twitter_login_failed(error);
    }

    private void twitter_login_failed(string error)
    {
        // A cancel reported with either spelling is silent; any other error shows a message.
        if (!error.Contains(TWITTER_USER_CANCELLED_STRING) && !error.Contains(TWITTER_USER_CANCELED_STRING))
        {
            GameUIManager.Instance.show_error_message("We're sorry. Twitter has had an error logging in.");
        }
    }

    /// <summary>
    /// Entry point for the screenshot post. The capture and upload finish in later frames through
    /// the coroutine.
    /// </summary>
    public void screen_shot_then_post_to_twitter()
    {
        StartCoroutine(screenshot_then_callback_coroutine(twitter_texture_done_scaling));
    }
    
    /// <summary>
    /// The callback receives the final texture and takes charge of destroying it.
    /// </summary>
    private IEnumerator screenshot_then_callback_coroutine(Action<Texture2D> done_scaling_callback)
    {
        // ReadPixels must run after rendering finishes, or it captures an incomplete frame.
        yield return new WaitForEndOfFrame();
        
        int width = Screen.width;
        int height = Screen.height;
        
        // The texture matches the screen size, uses RGB24 with no alpha, and has no mipmaps.
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        // Apply(false) uploads the read pixels without building mipmaps.
        texture.Apply(false);
        // Screens taller than 500 pixels are halved before upload, for example 720x1280 becomes
        // 360x640.
        if (height > TWITTER_RESIZE_HEIGHT_LIMIT)
        {
            // Integer division rounds down, so a 721-pixel height becomes 360.
            TextureScale.Point(texture, width/2, height/2, done_scaling_callback);
        }
        else
        {
            // A screen at or under the limit is passed on unscaled.
            done_scaling_callback(texture);
        }
    }

    private void twitter_texture_done_scaling(Texture2D texture)
    {
        // The texture is encoded first and then destroyed so its memory is not kept after the
        // post.
        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);

        // Unlike the preview, the sent text fills the store link and hashtag.
        string text = string.Format(TWITTER_STRING, 
                                    UnityHelper.game_dependent_value<string>("music", "film"), MarketPlaceLink,
                                    UnityHelper.game_dependent_value<string>(HASHTAG_SONGZ, HASHTAG_MOVIEZ));

        GCTwitter.post_to_twitter_with_image(text, bytes);
    }

    public void post_to_twitter_without_screenshot()
    {
        // Builds the same brag text as the preview, now with the link and hashtag filled in.
        PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.LastPuzzleGroupCompleted;
        string text = string.Format(TWITTER_STRING_SOCIAL_BRAG, PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[puzzle_group.CurrentPlatinumRecords].ToLower(),
                                         puzzle_group.GroupName, TimeHelper.format_time_without_hours(puzzle_group.BestPlatinumTime),
                                         MarketPlaceLink, UnityHelper.game_dependent_value<string>(HASHTAG_SONGZ, HASHTAG_MOVIEZ));

        GCTwitter.post_to_twitter(text);
    }

    public void log_out_twitter()
    {
        // Logout is called only when a session exists.
        if (GCTwitter.is_logged_in())
        {
            GCTwitter.logout();
        }
    }

    #endregion
    #region FACEBOOK

    /// <summary>
    /// Posts to the facebook.
    /// if help_request is true, we ask for a friend to help
    /// else if false, then this means we're asking them to beat our time
    /// </summary>
    public void post_to_facebook(bool help_request = true)
    {
        // The pressed event fires before the internet and busy checks, so listeners see every tap,
        // even one that posts nothing.
        if (s_facebook_button_pressed_event != null)
        {
            s_facebook_button_pressed_event();
        }

        // m_attempting_facebook_action blocks a second login or post until the current one ends.
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
        }
        else if (!m_attempting_facebook_action)
        {
            // Without a valid session, a login is started and the post resumes from the matching
            // success handler.
            if (!GCFacebook.is_session_valid())
            {
                if (help_request)
                {
                    // Only one success handler is attached per attempt. Unregistering removes
                    // both, which is harmless for the one that was never added.
                    FacebookManager.sessionOpenedEvent += facebook_login_successful_help_request;
                }
                else
                {
                    FacebookManager.sessionOpenedEvent += facebook_login_successful_score_post;
                }
                // A failed login removes both success handlers and clears the busy flag.
                FacebookManager.loginFailedEvent += facebook_login_failed;

                // The flag is set before login() so a second tap during the login flow reaches the
                // busy branch.
                m_attempting_facebook_action = true;
                GCFacebook.login();
            }
            else // If we're already logged in.
            {
                // With a valid session, the post is built and sent with no login step.
                create_and_send_facebook_post(help_request);
            }
        }
        else
        {
            Debug.Log("SocialNetworkingManager::m_attempting_facebook_action");
        }
    }

    /// <summary>
    /// Shared cleanup for both login outcomes. Clearing the busy flag here is what lets a later
    /// post start.
    /// </summary>
    private void unregister_facebook_login_events()
    {
        FacebookManager.sessionOpenedEvent -= facebook_login_successful_help_request;
        FacebookManager.sessionOpenedEvent -= facebook_login_successful_score_post;
        FacebookManager.loginFailedEvent -= facebook_login_failed;
        m_attempting_facebook_action = false;
    }

    private void facebook_login_successful_help_request()
    {
        // Flags, counters and handler removal happen before the session is checked, so they apply
        // even if the post is skipped.
        facebook_login_successful_logic();

        // The session is checked again since the opened event alone does not prove it is usable.
        if (GCFacebook.is_session_valid())
        {
            create_and_send_facebook_post(true);
        }
    }

    private void facebook_login_successful_score_post()
    {
        facebook_login_successful_logic();

        if (GCFacebook.is_session_valid())
        {
            create_and_send_facebook_post(false);
        }
    }

    private void facebook_login_successful_logic()
    {
        if (s_facebook_login_successful_event != null)
        {
            s_facebook_login_successful_event();
        }

        // Recorded in memory here and written to storage only when save_instance_data runs.
        HasEverLoggedIntoFacebook = true;
        NumPuzzlesWithoutLoggingIntoFacebook = 0;

        // Handlers are removed before posting so the post below starts from a clean state.
        unregister_facebook_login_events();
    }

    private void facebook_login_failed(P31Error error)
    {
        Debug.Log("SocialNetworkingManager::facebook_login_failed: " + error.message);
        unregister_facebook_login_events();
    }

    private void create_and_send_facebook_post(bool help_request)
    {
        // Common fields are filled first, and the branch below adds name, description and picture.
        GCFacebook.FacebookFeedPost post = new GCFacebook.FacebookFeedPost();

        // The help request uses the current puzzle; a score post uses the last completed group.
        Puzzle puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;

        // The store link and game-dependent caption are the same for both kinds of post.
        post.link = MarketPlaceLink;
        post.caption = UnityHelper.game_dependent_value<string>(GAME_NAME_SONGZ, GAME_NAME_MOVIEZ);

        if (help_request)
        {
            // For a help request, the description combines the blank solution, the jumbled letters
            // and the promo line, and the picture is the puzzle's image.
            post.name = FACEBOOK_NAME.Replace("<type>", UnityHelper.game_dependent_value<string>("song", "movie"));
            post.description = string.Format("{0}. Possible letters: {1}. {2}", puzzle.PuzzleBlankSolutionDisplay,
                                                                 puzzle.PuzzleJumbledSolutionDisplay,
                                                                 FACEBOOK_MESSAGE.Replace("<stuff>", UnityHelper.game_dependent_value<string>("music", "film")));
            post.picture = puzzle.PuzzleFacebookImageURL;
        }
        else // send score
        {
            PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.LastPuzzleGroupCompleted;
            // Returning here comes before the dialog handlers are attached and the busy flag is
            // set. After a login, the flag is already cleared, so no busy state is left behind.
            if (puzzle_group == null)
            {
                return;
            }

            post.name = FACEBOOK_PLATINUM_NAME;
            post.description = string.Format(TWITTER_STRING_SOCIAL_BRAG, PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[puzzle_group.CurrentPlatinumRecords].ToLower(),
                                         puzzle_group.GroupName, TimeHelper.format_time_without_hours(puzzle_group.BestPlatinumTime),
                                         string.Empty, string.Empty);
            post.picture = puzzle_group.PlatinumFacebookImageURL;
        }

        // These handlers are removed and the busy flag cleared in facebook_post_complete, or in
        // facebook_post_failed when the dialog fails.
        FacebookManager.dialogCompletedWithUrlEvent += facebook_post_complete;
        FacebookManager.dialogFailedEvent += facebook_post_failed;

        // The busy flag is set again for the dialog, since login cleanup cleared it.
        m_attempting_facebook_action = true;
        GCFacebook.post_to_feed(post);
    }

    /// <summary>
    /// The post id is not read. Completion alone zeroes the asking-a-friend counter and releases
    /// the busy flag.
    /// </summary>
    private void facebook_post_complete(string post_id)
    {
        if (s_facebook_post_successful_event != null)
        {
            s_facebook_post_successful_event();
        }

        NumPuzzlesWithoutAskingAFriend = 0;
        FacebookManager.dialogCompletedWithUrlEvent -= facebook_post_complete;
        FacebookManager.dialogFailedEvent -= facebook_post_failed;

        m_attempting_facebook_action = false;
    }

    /// <summary>
    /// Removes the same handler pair as completion, so either outcome leaves no handlers attached.
    /// </summary>
    private void facebook_post_failed(P31Error error)
    {
        Debug.Log("SocialNetworkingManager::facebook_post_failed: " + error.message);
        FacebookManager.dialogCompletedWithUrlEvent -= facebook_post_complete;
        FacebookManager.dialogFailedEvent -= facebook_post_failed;

        m_attempting_facebook_action = false;
    }

    public void log_out_facebook()
    {
        // Logging out does not reset HasEverLoggedIntoFacebook.
        GCFacebook.logout();
    }

    #endregion


    #region load/save

    /// <summary>
    /// PuzzleMain calls this with the other managers on pause and quit, before
    /// SaveSystem.save_game_state writes everything.
    /// </summary>
    public void save_instance_data()
    {
        // This key is the only Facebook state kept across launches; the puzzle counters start at
        // zero each session.
        SaveSystem.set_bool("PGM::m_has_ever_logged_into_facebook", HasEverLoggedIntoFacebook);
    }

    public void load_instance_data()
    {
        // Runs once, when Instance first creates the manager. A missing key reads as false.
        HasEverLoggedIntoFacebook
                = SaveSystem.get_bool("PGM::m_has_ever_logged_into_facebook", false);
    }
    #endregion
}
