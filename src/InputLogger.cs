/*
 * Records the positions and targets of UI releases with timestamps, stores them as a JSON settings
 * file, and replays them by time to drive the game unattended. Recording runs between
 * begin_logging and end_logging: the first subscribes to UICamera input and the second saves the
 * list. load_input_data fills the same list for playback. update must be called each frame and
 * does nothing until init has run. It fires at most one step per call, appends a metrics block
 * before each step, and loops the list until AutomationSetup.TimesToRepeat passes are done. While
 * an auto-solved puzzle is open, s_pause_loop_for_auto_solver halts both playback and recording.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public static class InputLogger {
	#region private_members

	/// <summary>
	/// Replay time given to the first recorded step. Later steps keep their real spacing from it,
	/// so playback of a pass begins about ten seconds after the pass starts.
	/// </summary>
	private const float FIRST_STEP_START_TIME = 10.0f;

	/// <summary>
	/// One recorded step: the seconds from pass start at which to replay it, the screen position of
	/// the release, and the text of the pressed object or tracked action.
	/// </summary>
	private class InputData {
		public float time = 0;
		public Vector2 position = Vector2.zero;
		public string target;

		public InputData() {
			target = string.Empty;
		}
	}

	/// <summary>
	/// Shared by recording and playback. begin_logging clears it, but load_input_data only appends
	/// to it.
	/// </summary>
	private static List<InputData> s_input_data = new List<InputData>();
	private static bool s_scene_ready_to_start = false;
	/// <summary>
	/// Set while an auto-solved puzzle is on screen. It blocks update, add_input_step,
	/// begin_logging and end_logging.
	/// </summary>
	private static bool s_pause_loop_for_auto_solver = false;
	private static string s_input_loop_file_name = "inputData";
	private static bool s_automated_input_running = false;
	private static bool s_has_inited = false;

	/// <summary>
	/// Realtime offset subtracted from every recorded step so that the first one lands at
	/// FIRST_STEP_START_TIME.
	/// </summary>
	private static float s_time_reduction = 0;
	/// <summary>
	/// Seconds of playback since the current pass started. s_data_index is the next step to send,
	/// and s_times_repeated counts completed passes.
	/// </summary>
	private static float s_send_input_timer = 0;
	private static int s_data_index = 0;
	private static int s_times_repeated = 0;
	private static bool s_logging_input = false;

	#endregion // private_members

	#region public_members

	public static string InputLoopFileName {
		get {
			return s_input_loop_file_name;
		}
		set {
			s_input_loop_file_name = value;
		}
	}

	public static bool AutomatedInputRunning {
		get {
			return s_automated_input_running;
		}
		set {
			s_automated_input_running = value;
		}
	}

	public static bool IsLoggingInput {
		get { return s_logging_input; }
	}

	/// <summary>
	/// Writes nothing when the list is empty. Each step becomes three keys prefixed with its time's
	/// text; a step at 12.5 gives "12.5:x", "12.5:y" and "12.5:target". The name is kept in
	/// InputLoopFileName and expanded to InputLoop_&lt;name&gt;.txt under persistentDataPath, and
	/// an existing file there is deleted first.
	/// </summary>
	public static void save_input_data(string file_name) {
		if(s_input_data.Count <= 0)
			return;

		InputLoopFileName = file_name;
		file_name = Application.persistentDataPath + "/InputLoop_" + file_name + ".txt";

		if(File.Exists(file_name))
			File.Delete(file_name);

		RenleRia.File.GCJsonFile file_access = new RenleRia.File.GCJsonFile();
		file_access.create_file(file_name);

		foreach(InputData event_info in s_input_data) {
			file_access.set_setting(event_info.time.ToString() + ":x", event_info.position.x);
			file_access.set_setting(event_info.time.ToString() + ":y", event_info.position.y);
			file_access.set_setting(event_info.time.ToString() + ":target", event_info.target);
		}

		if(! file_access.save_file()) {
		}
	}

	/// <summary>
	/// Must run before update does anything. It also marks the scene ready, and only when
	/// auto-completion is on it hooks puzzle display and completion so playback pauses and resumes
	/// around each puzzle.
	/// </summary>
	public static void init() {
		s_has_inited = true;
		scene_is_ready();

		if(AutomationSetup.AutoCompletePuzzle) {
			SolutionUIManager.s_puzzle_display_created_event += puzzle_loaded;
			PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed;
		}
	}

	public static void scene_is_ready() {
		s_scene_ready_to_start = true;
	}

	/// <summary>
	/// Unlike save_input_data, this takes the name as is under persistentDataPath, with no prefix
	/// or extension added. Returns false if the file fails to load. Otherwise it returns true when
	/// the list holds any step, including steps loaded earlier.
	/// </summary>
	public static bool load_input_data(string file_name) {
		RenleRia.File.GCJsonFile file_access = new RenleRia.File.GCJsonFile();

		file_name = Application.persistentDataPath + "/" + file_name;
		if(! file_access.load_file(file_name))
			return false;

		// The keys are sorted by their step's time as a number, so all three keys of one step stay
		// together and the steps keep their order, with target last, after the x and y it takes.
		ArrayList sorted_keys = new ArrayList(file_access.keys);
		sorted_keys.Sort(Comparer<string>.Create((a, b) => a.Split(':')[0] != b.Split(':')[0] ? float.Parse(a.Split(':')[0]).CompareTo(float.Parse(b.Split(':')[0])) : b.CompareTo(a)));

		// x and y carry over between keys. A step whose x or y value is null reuses the previous
		// value, while a value that fails to parse becomes 0 because TryParse writes its out
		// argument.
		float x = 0, y = 0;
		string target = string.Empty;
		string time = string.Empty;
		foreach(string key in sorted_keys) {
			// The key text "target" contains neither x nor y, so target keys reach only the last
			// branch.
			if(key.Contains("x")) {
				time = key.Split(new char[] {':'})[0];

				object value = file_access.get_setting(key);
				if(value != null)
					float.TryParse(value.ToString(), out x);
			}
			else if(key.Contains("y")) {
				time = key.Split(new char[] {':'})[0];

				object value = file_access.get_setting(key);
				if(value != null)
					float.TryParse(value.ToString(), out y);
			}
			else if(key.Contains("target")) {
				// The target key closes a step, which is built from the time in its own key and
				// the x and y read just before it.
				time = key.Split(new char[] {':'})[0];
				object value = file_access.get_setting(key);
				target = value.ToString();

				float time_result = float.Parse(time);
				InputData data = new InputData();
				data.time = time_result;
				data.position.x = x;
				data.position.y = y;
				data.target = target;
				s_input_data.Add(data);
			}
		}

		return s_input_data.Count > 0;
	}


	/// <summary>
	/// Ignored during playback or an auto-solver pause. Each call subscribes the listener again, so
	/// pair every call with end_logging.
	/// </summary>
	public static void begin_logging() {
		if(AutomatedInputRunning || s_pause_loop_for_auto_solver)
			return;

		s_input_data.Clear();
		UICamera.s_input_receieved_event += input_received_listener;
		s_logging_input = true;
	}

	public static void end_logging() {
		if(AutomatedInputRunning || s_pause_loop_for_auto_solver)
			return;

		s_logging_input = false;
		UICamera.s_input_receieved_event -= input_received_listener;
		save_input_data(InputLoopFileName);
	}

	public static void input_received_listener(UICamera.MouseOrTouch input_data, bool unpressed) {
		if(! IsLoggingInput)
			return;

		// we only want to record the mouse up, since we are concerned with button presses for the most part.
		if(unpressed) {
			// Releases over no object are recorded with an empty target.
			string target_string = string.Empty;
			if(input_data.pressed != null)
				target_string = input_data.pressed.ToString();
			add_input_step(input_data.pos, target_string);
		}
	}

	/// <summary>
	/// Calls to this are compiled out unless DEBUG is defined. While recording, the action name is
	/// stored as the target at position zero.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public static void track_input_action(string action) {
		if(! IsLoggingInput)
			return;
		add_input_step(Vector2.zero, action);
	}

	/// <summary>
	/// Example: a first input at realtime 25 s sets the reduction to 15 and stores 10. A second
	/// input at 27 s stores 12, which keeps the 2 s gap. Max keeps the reduction at 0 when the
	/// first input comes before 10 s.
	/// </summary>
	private static void add_input_step(Vector2 position, string target) {
		if(s_pause_loop_for_auto_solver)
			return;

		InputData data = new InputData();

		if(s_input_data.Count < 1) {
			s_time_reduction = Mathf.Max(Time.realtimeSinceStartup - FIRST_STEP_START_TIME, 0);
			data.time = FIRST_STEP_START_TIME;
		}
		else {
			data.time = Time.realtimeSinceStartup - s_time_reduction;
		}
		data.position = position;
		data.target = target;
		s_input_data.Add(data);
	}

	// Update is called once per frame
	public static void update(float deltaTime, bool save_screenshots) {
		if(! s_has_inited) {
			return;
		}

		if(! s_scene_ready_to_start)
			return;

		if(s_pause_loop_for_auto_solver)
			return;

		// Stops when all passes are done or there are no steps. With ExitWhenFinished the app
		// quits; otherwise update keeps returning here.
		if(s_times_repeated >= AutomationSetup.TimesToRepeat || s_data_index >= s_input_data.Count) {
			if(AutomationSetup.ExitWhenFinished) {
				Application.Quit();
				return;
			} else {
				return;
			}
		}

		s_send_input_timer += deltaTime;

		// Step times are absolute from pass start, so the timer is compared with them directly
		// rather than with the gap since the previous step.
		if(s_send_input_timer >= s_input_data[s_data_index].time) {
			InputData touch = s_input_data[s_data_index];

			// Logged before s_data_index advances, so the block describes the step being sent.
			log_metric_data_to_file(AutomationSetup.MetricsFileName);

			if(touch.target == "Escape") {
			}
			else if(touch.target == "Menu") {
			}
			else {
				send_input_command(touch.position);
			}

			s_data_index++;

			// Take a screenshot
			if(save_screenshots)
				Application.CaptureScreenshot("Screenshot_" + Time.time.ToString() + "_" + (s_data_index + 1) + ".png");

			// Restart the loop when we have hit the end of our input data.
			if(s_data_index >= s_input_data.Count) {
				// Wrapping also resets the timer, so the next pass replays with the same timing.
				s_times_repeated++;
				s_data_index = 0;
				s_send_input_timer = 0.0f;

				if(AutomationSetup.ShouldResetUIBetweenLoops) {
				}
			}
		}
	}

	/// <summary>
	/// Sends nothing when no UICamera serves the Interface layer.
	/// </summary>
	public static void send_input_command(Vector2 input_position) {
		// Called with the saved position data
		UICamera camera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("Interface"));

		if(camera) {
			camera.force_input(input_position);
		}
	}

	/// <summary>
	/// The name is used as given, so a relative name resolves against the working directory. The
	/// repeat number counts completed passes, so the first pass prints 0/N.
	/// </summary>
	private static void log_metric_data_to_file(string file_name) {
		StreamWriter sw = File.AppendText(file_name);
		if(sw == null)
			return;

		System.Text.StringBuilder output = new System.Text.StringBuilder();

		output.Append("========================================\n");
		output.Append("Repeat number " + s_times_repeated + "/" + AutomationSetup.TimesToRepeat + ". Step " + (s_data_index + 1) + ".\n");
		output.Append("Touch event position " + s_input_data[s_data_index].position + ".\n");
		output.Append("Touched Object " + s_input_data[s_data_index].target + ".\n");

		output.Append(GCProfilerScript.get_metrics_data());

		sw.WriteLine(output);
		sw.Close();
	}

	/// <summary>
	/// Subscribed in init only when auto-completion is on, and the flag is checked again here.
	/// </summary>
	public static void puzzle_loaded() {
		if(AutomationSetup.AutoCompletePuzzle)
			s_pause_loop_for_auto_solver = true;
	}

	public static void puzzle_completed(PuzzleGroup puzzle) {
		if(AutomationSetup.AutoCompletePuzzle)
			s_pause_loop_for_auto_solver = false;
	}

	/// <summary>
	/// Uses the text after the last underscore of the loop name. For example, "loop_Forest" at step
	/// index 4 saves as Automated_Progression_Save_Forest_5.
	/// </summary>
	private static void save_progress() {
		string[] loop_name = InputLoopFileName.Split('_');
		string level_name = loop_name[loop_name.Length - 1];

		level_name = "Automated_Progression_Save_" + level_name + "_" + (s_data_index + 1);
		SaveSystem.save_game_state(level_name);
	}

	#endregion // public_members
}
