/*
 * Holds the settings of an automation menu and carries them into the game scene. The first
 * instance becomes a shared singleton that survives scene loads. On Awake it builds menu lists of
 * case studies, themes, recorded input loops and save files, resets the options and starts a fresh
 * metrics file. Menu buttons and list items call its public methods to toggle options and to pick
 * cases, themes and saves, and it saves those choices to PlayerPrefs or SaveSystem. When scene 1
 * loads it may attach a PuzzleSolver, and each frame it drives input replay and polls a touch
 * keyboard whose text goes to one-shot listeners.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;


/// <summary>
/// One study as set in the Inspector: its display name, the PlayerPrefs key its choice is saved
/// under, and the case names that can be chosen. chosen_case is an index into cases, and -1 means
/// no choice, which apply_player_pref_changes skips.
/// </summary>
[System.Serializable]
public class CaseStudyData
{
    public string name = string.Empty;

    public string player_pref    = string.Empty;
    /// <summary>
    /// A new entry therefore has one case at index 0, which is the index setup_case_studies stores
    /// when the study's key is missing.
    /// </summary>
    public string[] cases        = new string[] { string.Empty };

    [HideInInspector]
    public int chosen_case = -1; 
}

public class AutomationSetup : MonoBehaviour 
{
    /// <summary>
    /// Key under which SaveSystem keeps the index of the chosen theme in ThemeList.
    /// </summary>
    private const string THEME_PLAYER_PREF = "THEME::Current";
    /// <summary>
    /// Index into CaseStudiesList of the study last opened; deselecting a study keeps the old
    /// value, and setup_case_studies uses it to reread that study's saved case.
    /// </summary>
    private int m_current_case_study;
    /// <summary>
    /// True while scene index 1 is loaded; it gates input replay in Update and solver setup in
    /// OnLevelWasLoaded.
    /// </summary>
    private bool m_in_main_scene;
    /// <summary>
    /// Only the length of this array is read here: change_panel rejects indices at or past it.
    /// </summary>
    [SerializeField] private UIPanel[] m_option_panels_in_the_scene;
    [SerializeField] private PuzzleMain.CurrentGameType m_game_type;

    private bool m_force_case;
    /// <summary>
    /// ForceInput makes Update feed InputLogger each frame in scene 1, and the start button copies
    /// it to InputLogger.AutomatedInputRunning.
    /// </summary>
    private bool m_force_input;

    [SerializeField]
    private CaseStudyData[] m_songz_case_studies;
    [SerializeField]
    private CaseStudyData[] m_moviez_case_studies;

    /// <summary>
    /// The study array in use; Awake points it at the Moviez studies before building the list, and
    /// CaseStudies reads and writes this same field.
    /// </summary>
    private CaseStudyData[] m_chosen_case_studies;
    private bool m_is_songz;
    [SerializeField] private Theme[] m_songz_themes;
    [SerializeField] private Theme[] m_moviez_themes;
    /// <summary>
    /// Assigned in OnLevelWasLoaded when auto-solving is on.
    /// </summary>
    private PuzzleSolver m_puzzle_solver;

    /// <summary>
    /// Base name of a chosen save, as listed in SaveFileList; an empty string means none, which
    /// makes save_game_specific_options skip loading and delete_game_file return at once.
    /// </summary>
    private string m_alternate_file_name = string.Empty;
    /// <summary>
    /// The first AutomationSetup to wake; later instances leave it unchanged.
    /// </summary>
    private static AutomationSetup s_instance = null;
    /// <summary>
    /// The touch keyboard currently open, or null; open_keyboard opens a new one only while this is
    /// null.
    /// </summary>
    public static TouchScreenKeyboard s_keyboard_input = null;


    //properties
    public PuzzleMain.CurrentGameType GameType
    {
        get { return m_game_type; }
        set { m_game_type = value; }
    }
    public bool ForceCase
    {
        get { return m_force_case; }
        set { m_force_case = value; }
    }
    public bool ForceInput
    {
        get { return m_force_input; }
        set { m_force_input = value; }
    }
    public string AlternateFileName
    {
        get { return m_alternate_file_name; }
        set { m_alternate_file_name = value; }
    }
    /// <summary>
    /// Set once in Awake to MetricsData.txt under persistentDataPath.
    /// </summary>
    public static string MetricsFileName
    {
        get { return s_metrics_file_name; }
        private set { s_metrics_file_name = value; }
    }
    public CaseStudyData[] SongzCaseStudies
    {
        get { return m_songz_case_studies; }
    }
    public CaseStudyData[] MoviezCaseStudies
    {
        get { return m_moviez_case_studies; }
    }
    public CaseStudyData[] CaseStudies
    {
        get { return m_chosen_case_studies; }
        set { m_chosen_case_studies = value; }
    }
    public bool IsSongz
    {
        get { return m_is_songz; }
        set { m_is_songz = value; }
    }
    public Theme[] SongzThemes
    {
        get { return m_songz_themes; }
    }
    public Theme[] MoviezThemes
    {
        get { return m_moviez_themes; }
    }
    public PuzzleSolver PuzzleSolverInstance
    {
        get { return m_puzzle_solver; }
        set { m_puzzle_solver = value; }
    }


    //datapairs
    private static readonly EZData.Property<int> _privateNumCasesInStudyProperty = new EZData.Property<int>();
    /// <summary>
    /// Each setting below keeps an EZData property in a readonly field, with a typed accessor that
    /// goes through GetValue and SetValue. The static ones are shared by all instances, and a
    /// private setter means only this class changes the value.
    /// </summary>
    public static EZData.Property<int> NumCasesInStudyProperty
    {
        get
        {
            return _privateNumCasesInStudyProperty;
        }
    }
    public static int NumCasesInStudy
    {
        get
        {
            return NumCasesInStudyProperty.GetValue();
        }
        private set
        {
            NumCasesInStudyProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Index of the options panel to show; change_panel is the only writer, and it skips
    /// out-of-range values.
    /// </summary>
    private static readonly EZData.Property<int> _privatePanelIndexProperty = new EZData.Property<int>();
    public static EZData.Property<int> PanelIndexProperty
    {
        get
        {
            return _privatePanelIndexProperty;
        }
    }
    public static int PanelIndex
    {
        get
        {
            return PanelIndexProperty.GetValue();
        }
        private set
        {
            PanelIndexProperty.SetValue(value);
        }
    }

    /// <summary>
    /// An instance property, unlike most flags here; toggle_screenshots flips it, and Update passes
    /// it to InputLogger.update during replay.
    /// </summary>
    private readonly EZData.Property<bool> _privateSaveScreenshotsProperty = new EZData.Property<bool>();
    public EZData.Property<bool> SaveScreenshotsProperty
    {
        get
        {
            return _privateSaveScreenshotsProperty;
        }
    }
    public bool SaveScreenshots
    {
        get
        {
            return SaveScreenshotsProperty.GetValue();
        }
        private set
        {
            SaveScreenshotsProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Result of the last InputLogger.load_input_data call made in setup_input_automation_options.
    /// </summary>
    private static readonly EZData.Property<bool> _privateInputDataFoundProperty = new EZData.Property<bool>();
    public static EZData.Property<bool> InputDataFoundProperty
    {
        get
        {
            return _privateInputDataFoundProperty;
        }
    }
    public static bool InputDataFound
    {
        get
        {
            return InputDataFoundProperty.GetValue();
        }
        private set
        {
            InputDataFoundProperty.SetValue(value);
        }
    }

    private static readonly EZData.Property<bool> _privateExitWhenFinishedProperty = new EZData.Property<bool>();
    public static EZData.Property<bool> ExitWhenFinishedProperty
    {
        get
        {
            return _privateExitWhenFinishedProperty;
        }
    }
    public static bool ExitWhenFinished
    {
        get
        {
            return ExitWhenFinishedProperty.GetValue();
        }
        set
        {
            ExitWhenFinishedProperty.SetValue(value);
        }
    }

    private static readonly EZData.Property<bool> _privateShouldResetUIBetweenLoopsProperty = new EZData.Property<bool>();
    public static EZData.Property<bool> ShouldResetUIBetweenLoopsProperty
    {
        get
        {
            return _privateShouldResetUIBetweenLoopsProperty;
        }
    }
    public static bool ShouldResetUIBetweenLoops
    {
        get
        {
            return ShouldResetUIBetweenLoopsProperty.GetValue();
        }
        private set
        {
            ShouldResetUIBetweenLoopsProperty.SetValue(value);
        }
    }

    private static readonly EZData.Property<bool> _privateAutoCloseInterstitialProperty = new EZData.Property<bool>();
    public static EZData.Property<bool> AutoCloseInterstitialProperty
    {
        get
        {
            return _privateAutoCloseInterstitialProperty;
        }
    }
    public static bool AutoCloseInterstitial
    {
        get
        {
            return AutoCloseInterstitialProperty.GetValue();
        }
        set
        {
            AutoCloseInterstitialProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Recorded input loop files, filled by load_input_loops_file_info from persistentDataPath.
    /// </summary>
    private static readonly EZData.Collection<InputLoopOption> _privateInputLoopListProperty = new EZData.Collection<InputLoopOption>(false);
    public static EZData.Collection<InputLoopOption> InputLoopListProperty
    {
        get
        {
            return _privateInputLoopListProperty;
        }
    }
    /// <summary>
    /// One CaseStudyItem for each non-null study in CaseStudies; reset_unsaved_case_selections
    /// rebuilds it.
    /// </summary>
    private readonly EZData.Collection<CaseStudyItem> _privateCaseStudiesList = new EZData.Collection<CaseStudyItem>(false);
    public EZData.Collection<CaseStudyItem> CaseStudiesList
    {
        get
        {
            return _privateCaseStudiesList;
        }
    }

    private readonly EZData.Collection<ThemeItem> _privateThemeList = new EZData.Collection<ThemeItem>(false);
    public EZData.Collection<ThemeItem> ThemeList
    {
        get
        {
            return _privateThemeList;
        }
    }
    /// <summary>
    /// One entry for each save base name, filled by load_save_file_info; delete_game_file removes
    /// entries from it.
    /// </summary>
    private readonly EZData.Collection<SaveFileOption> _privateSaveFileList = new EZData.Collection<SaveFileOption>(false);
    public EZData.Collection<SaveFileOption> SaveFileList
    {
        get
        {
            return _privateSaveFileList;
        }
    }

    private readonly EZData.Property<int> _privateStudySelectedProperty = new EZData.Property<int>();
    public EZData.Property<int> StudySelectedProperty
    {
        get
        {
            return _privateStudySelectedProperty;
        }
    }
    public int StudySelected
    {
        get
        {
            return StudySelectedProperty.GetValue();
        }
        set
        {
            StudySelectedProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Number of replay loops; setup_input_automation_options raises any value below 1 to 1.
    /// </summary>
    private static readonly EZData.Property<int> _privateTimesToRepeatProperty = new EZData.Property<int>();
    public static EZData.Property<int> TimesToRepeatProperty
    {
        get
        {
            return _privateTimesToRepeatProperty;
        }
    }
    public static int TimesToRepeat
    {
        get
        {
            return TimesToRepeatProperty.GetValue();
        }
        set
        {
            TimesToRepeatProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Passed to PuzzleSolver.enable_auto_puzzle_solving when scene 1 loads with AutoCompletePuzzle
    /// on.
    /// </summary>
    private static readonly EZData.Property<int> _privateSecondsToCompletePuzzleProperty = new EZData.Property<int>();
    public static EZData.Property<int> SecondsToCompletePuzzleProperty
    {
        get
        {
            return _privateSecondsToCompletePuzzleProperty;
        }
    }
    public static int SecondsToCompletePuzzle
    {
        get
        {
            return SecondsToCompletePuzzleProperty.GetValue();
        }
        set
        {
            SecondsToCompletePuzzleProperty.SetValue(value);
        }
    }

    private static readonly EZData.Property<bool> _privateAutoCompletePuzzleProperty = new EZData.Property<bool>();
    public static EZData.Property<bool> AutoCompletePuzzleProperty
    {
        get
        {
            return _privateAutoCompletePuzzleProperty;
        }
    }
    public static bool AutoCompletePuzzle
    {
        get
        {
            return AutoCompletePuzzleProperty.GetValue();
        }
        set
        {
            AutoCompletePuzzleProperty.SetValue(value);
        }
    }

    /// <summary>
    /// Listeners waiting for the text of the open keyboard; Update calls them once and then clears
    /// the event.
    /// </summary>
    public static event System.Action<string> keyboard_input_complete_event = null;
    private static string s_metrics_file_name = string.Empty;

    //-------------------------------------------------


    private void Awake()
    {
        // Only the first instance to wake registers itself and runs the setup; a later instance
        // does none of it.
        if (s_instance == null)
        {
            s_instance = this;
            // Must be set before setup_case_studies, which iterates CaseStudies and indexes
            // m_chosen_case_studies.
            CaseStudies = MoviezCaseStudies;
            setup_case_studies();
            setup_themes();
            // Takes effect only if the scene has at least three option panels and PanelIndex is
            // not already 2.
            change_panel(2);
            load_input_loops_file_info();
            load_save_file_info();
            // Every option starts off, with the repeat count and the solve time at 0.
            clear_all_settings();

            MetricsFileName = Application.persistentDataPath + "/MetricsData.txt";
            // File.CreateText replaces any earlier file, so each run starts the metrics log anew
            // with a header line.
            initialize_metrics_file(MetricsFileName);

            // Scene index 1 is treated as the main game scene, both here and in OnLevelWasLoaded.
            m_in_main_scene = Application.loadedLevel == 1;
            // Keeps the object and its settings alive when the start button loads scene 1.
            DontDestroyOnLoad(this);
        }
    }


    private void OnLevelWasLoaded(int level)
    {
        // Recomputed on every load, so leaving scene 1 stops replay in Update.
        m_in_main_scene = Application.loadedLevel == 1;

        if (m_in_main_scene)
        {
            if (AutoCompletePuzzle)
            {
                // Each load of scene 1 with AutoCompletePuzzle on adds a PuzzleSolver component
                // and keeps a reference to the newest one.
                PuzzleSolverInstance = gameObject.AddComponent<PuzzleSolver>();
                PuzzleSolverInstance.enable_auto_puzzle_solving(SecondsToCompletePuzzle);
            }
        }
    }


    public static AutomationSetup Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Turns every option off. Awake calls it, and so does the start button when it starts without
    /// automation settings; it does not touch selections, themes or AlternateFileName.
    /// </summary>
    public void clear_all_settings()
    {
        ExitWhenFinished = false;
        SaveScreenshots = false;
        AutoCloseInterstitial = false;
        ForceCase = false;
        ForceInput = false;
        SaveScreenshots = false;
        TimesToRepeat = 0;
        SecondsToCompletePuzzle = 0;
        AutoCompletePuzzle = false;
    }

    public void change_case_study(CaseStudyItem case_study)
    {
        // Clicking the study that is already selected deselects it by selecting -1, and
        // m_current_case_study keeps its old value.
        if (CaseStudiesList.SelectedItem == case_study)
        {
            CaseStudiesList.SelectItem(-1);
        }
        else
        {
            // Searches the list by reference; an item that is not in the list leaves the selection
            // unchanged.
            for (int i = 0; i < CaseStudiesList.Count; ++i)
            {
                if (CaseStudiesList.GetItem(i) == case_study)
                {
                    CaseStudiesList.SelectItem(i);
                    m_current_case_study = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Selects theme_item by reference; the choice is stored only when save_game_specific_options
    /// runs.
    /// </summary>
    public void select_theme(ThemeItem theme_item)
    {
        for (int i = 0; i < ThemeList.Count; ++i)
        {
            if (ThemeList.GetItem(i) == theme_item)
            {
                ThemeList.SelectItem(i);
                break;
            }
        }
    }
    /// <summary>
    /// Writes each study's chosen index to its PlayerPrefs key, skipping studies at -1.
    /// CaseStudyItem.set_selected_case changes chosen_case on these same CaseStudyData objects, so
    /// this saves the menu's choices; until it runs, reset_unsaved_case_selections restores the
    /// saved ones.
    /// </summary>
    public void apply_player_pref_changes()
    {
        foreach (CaseStudyData data in m_chosen_case_studies)
        {
            if (data.chosen_case != -1) { PlayerPrefs.SetInt(data.player_pref, data.chosen_case); }
        }
    }

    public void change_panel(int panel_index)
    {
        // Ignores negative indices, the current panel and indices past the last panel.
        if (panel_index < 0 || panel_index == PanelIndex || panel_index >= m_option_panels_in_the_scene.Length)
        {
            return;
        }
        
        // Only the shared PanelIndex changes here; nothing in this method shows or hides a panel.
        PanelIndex = panel_index;
    }

    private void load_input_loops_file_info()
    {
        // Lists every file in persistentDataPath whose name contains "InputLoop_" and keeps the
        // full name with its extension.
        DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath);
        foreach (FileInfo file in info.GetFiles())
        {
            if (file.Name.Contains("InputLoop_"))
            {
                InputLoopOption option = new InputLoopOption();
                option.FileName = file.Name;
                InputLoopListProperty.Add(option);
            }
        }
    }

    private void load_save_file_info()
    {
        DirectoryInfo info = new DirectoryInfo(SaveStateExporter.get_save_file_directory());
        List<string> listed_names = new List<string>();
        foreach (FileInfo file in info.GetFiles())
        {
            // A save shows once by its part before "_A" or "_B", whichever of its two files exists;
            // e.g. "Progression_Save_3_B.sav" is listed as "Progression_Save_3".
            string name = Path.GetFileNameWithoutExtension(file.Name);
            if (file.Name.Contains("Progression_Save_") && (name.EndsWith("_A") || name.EndsWith("_B")))
            {
                name = name.Substring(0, name.Length - 2);
                if (listed_names.Contains(name))
                {
                    continue;
                }
                listed_names.Add(name);
                SaveFileOption option = new SaveFileOption();
                option.FileName = name;
                SaveFileList.Add(option);
            }
        }
    }

    /// <summary>
    /// Flips ExitWhenFinished; clear_all_settings leaves it off, so an odd number of calls turns it
    /// on.
    /// </summary>
    public void toggle_auto_exit()
    {
        ExitWhenFinished = !ExitWhenFinished;
    }
    public void toggle_screenshots()
    {
        SaveScreenshots = !SaveScreenshots;
    }
    public void toggle_auto_close_interstitials()
    {
        AutoCloseInterstitial = !AutoCloseInterstitial;
    }
    public void toggle_auto_solve_puzzle()
    {
        AutoCompletePuzzle = !AutoCompletePuzzle;
    }

    /// <summary>
    /// Builds one CaseStudyItem for each non-null study, first loading its saved case from
    /// PlayerPrefs. GetInt returns 0 for a missing key, so a study that was never saved shows its
    /// first case. A saved index past the end of cases makes the CaseStudyItem constructor throw.
    /// The array needs at least one study, because the last step indexes it with
    /// m_current_case_study.
    /// </summary>
    private void setup_case_studies()
    {
        foreach (CaseStudyData data in CaseStudies)
        {
            if (data != null)
            {
                data.chosen_case = PlayerPrefs.GetInt(data.player_pref);
                CaseStudyItem study = new CaseStudyItem(data);
                CaseStudiesList.Add(study);
            }
        }

        if (PlayerPrefs.HasKey(m_chosen_case_studies[m_current_case_study].player_pref))
        {
            m_chosen_case_studies[m_current_case_study].chosen_case = PlayerPrefs.GetInt(m_chosen_case_studies[m_current_case_study].player_pref);
        }
    }

    private void setup_themes()
    {
        // Chooses the themes by PuzzleMain.CurrentGame, not by GameType or IsSongz.
        Theme[] songz_or_moviez = PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz ? SongzThemes : MoviezThemes;
        foreach (Theme theme in songz_or_moviez)
        {
            if (theme != null)
            {
                ThemeItem theme_item = new ThemeItem(theme);
                ThemeList.Add(theme_item);
            }
        }

        // A saved index that MathHelper.within rejects for the range 0 to ThemeList.Count leaves
        // the selection as it is; with no saved key, nothing is selected (-1).
        if (SaveSystem.has_key(THEME_PLAYER_PREF))
        {
            int saved_theme_index = SaveSystem.get_int(THEME_PLAYER_PREF, -1);
            if (MathHelper.within(saved_theme_index, 0, ThemeList.Count))
            {
                ThemeList.SelectItem(saved_theme_index);
            }
        }
        else
        {
            ThemeList.SelectItem(-1);
        }       
    }

    public void reset_unsaved_case_selections()
    {
        // Discards case choices that were not applied: clearing and rebuilding rereads each
        // chosen_case from PlayerPrefs.
        CaseStudiesList.Clear();
        setup_case_studies();
    }

    public void setup_input_automation_options(string file_name)
    {
        // Loads the named recording through InputLogger and stores whether it loaded.
        InputDataFound = InputLogger.load_input_data(file_name);
        // A repeat count below 1 becomes 1 and turns replay on. For example, 0 becomes 1 with
        // ForceInput true, while a count of 3 is kept and ForceInput is left as it was.
        if (TimesToRepeat < 1)
        {
            TimesToRepeat = 1;
            ForceInput = true;
        }
    }

    private void Update()
    {
        // Replay runs only in scene 1 with ForceInput on, passing the frame time and the
        // screenshot flag to InputLogger.
        if (ForceInput && m_in_main_scene)
        {
            InputLogger.update(Time.deltaTime, SaveScreenshots);
        }

        if (s_keyboard_input != null)
        {
            // Once the user finishes, each listener gets the text once; clearing the event and the
            // keyboard lets open_keyboard start a new session.
            if (s_keyboard_input.done)
            {
                if (keyboard_input_complete_event != null)
                {
                    keyboard_input_complete_event(s_keyboard_input.text);
                }
                keyboard_input_complete_event = null;


                s_keyboard_input = null;
            }
        }
    }

    private void initialize_metrics_file(string file_name)
    {
        StreamWriter writer = File.CreateText(file_name);
        if (writer == null) return;

        string write_text = string.Empty;
        // A header line with the current local time marks the start of a run.
        write_text += "-------------------------- New Run " + System.DateTime.Now.ToString() + " --------------------------";
        writer.WriteLine(write_text);

        writer.Close();
    }


    /// <summary>
    /// Opens a keyboard only when none is open; otherwise the call is ignored and keyboard_listener
    /// is never registered. Update delivers the finished text.
    /// </summary>
    public static void open_keyboard(System.Action<string> keyboard_listener, string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool auto_correct = false, bool multiline = false, bool secure = false, bool alert = false, string placeholder = null)
    {
        if (s_keyboard_input == null)
        {
            s_keyboard_input = TouchScreenKeyboard.Open(text, type, auto_correct, multiline, secure, alert, placeholder);
            keyboard_input_complete_event += keyboard_listener;
        }
    }

    public static bool is_keyboard_open()
    {
        return s_keyboard_input != null;
    }

    /// <summary>
    /// Uses the typed text as the input loop file name, then starts recording.
    /// </summary>
    public void keyboard_input_listener(string text)
    {
        InputLogger.InputLoopFileName = text;
        InputLogger.begin_logging();
    }

    /// <summary>
    /// Asks for a file name on the touch keyboard; recording starts only after the user finishes
    /// typing.
    /// </summary>
    public void start_input_logging()
    {
        open_keyboard(keyboard_input_listener, string.Empty, TouchScreenKeyboardType.Default, false, false, false, false, null);
    }
    /// <summary>
    /// Loads the chosen save, if there is one, then stores the selected theme index under
    /// THEME_PLAYER_PREF when that index falls within ThemeList.
    /// </summary>
    public void save_game_specific_options()
    {
        if (!string.IsNullOrEmpty(AlternateFileName))
        {
            SaveSystem.Instance.load_game_state(AlternateFileName);
        }

        if (MathHelper.within(ThemeList.SelectedIndex, 0, ThemeList.Count))
        {
            SaveSystem.set_int(THEME_PLAYER_PREF, ThemeList.SelectedIndex);
        }
    }
    /// <summary>
    /// Removes the chosen save from the menu list, deletes its files where SaveStateExporter keeps
    /// them and clears the choice.
    /// </summary>
    public void delete_game_file()
    {
        if (string.IsNullOrEmpty(AlternateFileName))
        {
            return;
        }

        // Removes only the first entry with a matching name; the files are deleted even if no
        // entry matched.
        for (int i = 0; i < SaveFileList.Count; ++i)
        {
            SaveFileOption option = SaveFileList.GetItem(i);
            if (option.FileName == AlternateFileName)
            {
                SaveFileList.Remove(option);
                break;
            }
        }
        SaveStateExporter.delete_save_files(AlternateFileName);
        AlternateFileName = string.Empty;
    }
}
