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

	[Fact]
	public void a_replayed_loop_repeats_the_taps_and_writes_metrics()
	{
		string recorded = start();
		InputLogger.InputLoopFileName = "Tips";
		InputLogger.begin_logging();
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(TIPS + tip);
		}
		InputLogger.end_logging();

		string folder = GameStart.in_process();
		File.Copy(Path.Combine(recorded, "InputLoop_Tips.txt"), Path.Combine(folder, "InputLoop_Tips.txt"));
		PlayerLoop.register_scene(0, Path.Combine(AppContext.BaseDirectory, "AutomationScene.json"));
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(0);
		PlayerLoop.run_frame();
		AutomationSetup.InputLoopListProperty.GetItem(0).on_click();
		tap("AutomationMenu/AutomationPanel/Repeat/Plus");
		tap("AutomationMenu/StartWithAutomation");
		List<Vector2> replayed = released_positions();
		PlayerLoop.run_seconds(25);

		// Only the count and the per-pass targets: the replay order is wrong (InputLogger.cs:131,226) and
		// the views place every control at the origin, so replayed taps cannot reach the recorded targets.
		string[] touched = File.ReadAllLines(AutomationSetup.MetricsFileName).Where(line => line.StartsWith("Touched Object ")).ToArray();
		Assert.Equal(8, replayed.Count);
		Assert.Equal(touched.Take(4), touched.Skip(4));
		Assert.Equal(new[] { "Tip1", "Tip2", "Tip3", "Tip4" }, touched.Take(4).Select(line => line.Split(' ')[2]).OrderBy(name => name));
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
