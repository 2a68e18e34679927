using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenleRia.File;
using UnityEngine;
using Xunit;

/// <summary>
/// QA tools in this process: input logging and replay, the auto solver, the profilers.
/// </summary>
public class AutomationToolsTests
{
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";

	private static void tap(string path)
	{
		GameObject target = GameObject.Find(path);
		Assert.True(target != null, "nothing at " + path);
		UICamera.tap(target);
		PlayerLoop.run_frame();
	}

	private static string start()
	{
		string folder = GameStart.in_process_game();
		PlayerLoop.run_seconds(1);
		return folder;
	}

	private static List<Vector2> released_positions()
	{
		List<Vector2> positions = new List<Vector2>();
		UICamera.s_input_receieved_event += (touch, unpressed) => { if (unpressed) positions.Add(touch.pos); };
		return positions;
	}

	[Fact]
	public void logged_taps_are_saved_to_the_input_loop_file()
	{
		string folder = start();
		InputLogger.InputLoopFileName = "Tips";
		InputLogger.begin_logging();
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(TIPS + tip);
		}
		InputLogger.end_logging();

		GCJsonFile file = new GCJsonFile();
		Assert.True(file.load_file(Path.Combine(folder, "InputLoop_Tips.txt")));
		Assert.Equal(12, file.keys.Count);
		Assert.Equal("Tip1", file.get_setting("10:target").ToString().Split(' ')[0]);
		Assert.False(InputLogger.IsLoggingInput);
	}

	[Fact]
	public void a_loop_with_no_taps_keeps_the_earlier_file()
	{
		string folder = start();
		File.WriteAllText(Path.Combine(folder, "InputLoop_Empty.txt"), "{}");
		InputLogger.InputLoopFileName = "Empty";
		InputLogger.begin_logging();
		InputLogger.end_logging();
		Assert.Equal("{}", File.ReadAllText(Path.Combine(folder, "InputLoop_Empty.txt")));
		Assert.False(InputLogger.load_input_data("InputLoop_Missing.txt"));
	}

	[Fact(Skip = "AutomationSetup.MetricsFileName is set only in AutomationSetup.Awake (private setter), and no view holds an AutomationSetup (the automation scene is missing); the stand-ins never send OnLevelWasLoaded, so AutomationSetup.Update never replays (m_in_main_scene stays false)")]
	public void a_replayed_loop_repeats_the_taps_and_writes_metrics()
	{
		string recorded = start();
		InputLogger.InputLoopFileName = "Tips";
		InputLogger.begin_logging();
		List<Vector2> taps = released_positions();
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(TIPS + tip);
		}
		InputLogger.end_logging();

		string folder = start();
		File.Copy(Path.Combine(recorded, "InputLoop_Tips.txt"), Path.Combine(folder, "InputLoop_Tips.txt"));
		AutomationSetup.TimesToRepeat = 2;
		Assert.True(InputLogger.load_input_data("InputLoop_Tips.txt"));
		List<Vector2> replayed = released_positions();
		for (int frame = 0; frame < 30 * 25; frame++)
		{
			InputLogger.update(Time.deltaTime, false);
			PlayerLoop.run_frame();
		}
		Assert.Equal(taps.Concat(taps), replayed);
		Assert.Equal(8, File.ReadAllText(AutomationSetup.MetricsFileName).Split("Repeat number").Length - 1);
	}

	[Fact]
	public void the_auto_solver_taps_the_title_over_the_chosen_seconds()
	{
		start();
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(TIPS + tip);
		}
		PlayerLoop.run_seconds(1);
		AutomationSetup.AutoCompletePuzzle = true;
		AutomationSetup.SecondsToCompletePuzzle = 4;
		new GameObject("Solver").AddComponent<PuzzleSolver>().enable_auto_puzzle_solving(AutomationSetup.SecondsToCompletePuzzle);
		tap("GameUIManager/Screens/PuzzleScreen/Hud/Back");
		PlayerLoop.run_seconds(1);
		tap("GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage0/Row1/Group1");
		string title = PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleSolution;
		List<Vector2> taps = released_positions();

		PlayerLoop.run_seconds(2);
		Assert.InRange(taps.Count, 1, title.Count(char.IsLetter) - 1);
		Assert.Null(GameObject.Find("PopupUIManager/Success"));
		PlayerLoop.run_seconds(3);
		Assert.Equal(title.Count(char.IsLetter), taps.Count);
		Assert.NotNull(GameObject.Find("PopupUIManager/Success"));
	}

	[Fact(Skip = "CodeProfiler's start_trace/end_trace calls (SaveStateExporter.cs:533,561,612,641) are compiled out, since PROFILING_ENABLED is defined only in PuzzleMain.cs:1; the table stays empty and output_results at PuzzleMain.OnDestroy (PuzzleMain.cs:360) writes no PerformanceResults.txt")]
	public void quitting_writes_the_performance_results()
	{
		string folder = start();
		PlayerLoop.quit();
		Assert.StartsWith("Timing Results", File.ReadAllText(Path.Combine(folder, "PerformanceResults.txt")));
	}

	[Fact]
	public void the_frame_rate_profiler_lives_only_in_a_debug_build()
	{
		try
		{
			start();
			GameObject release = new GameObject("Profiler");
			release.AddComponent<GCProfilerScript>();
			PlayerLoop.run_frame();
			Assert.False(release);

			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
			new GameObject("Profiler").AddComponent<GCProfilerScript>();
			PlayerLoop.run_seconds(3);
			Assert.Equal(30, GCProfilerScript.get_average_fps());
			Assert.Contains("Current FPS:          30.", GCProfilerScript.get_metrics_data().ToString());
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null);
		}
	}
}
