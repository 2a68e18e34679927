/*
 * Tests the QA tools inside the game. InputLogger records taps to InputLoop_<name>.txt, the
 * automation scene replays them, PuzzleSolver enters a title over a set time, and both profilers
 * report. start boots the game scene directly and returns its data folder. released_taps
 * subscribes to UICamera's input event so replayed taps can be compared with recorded ones. The
 * profiling test builds the example project in a child dotnet process and runs it as a separate
 * player.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RenleRia.File;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// QA tools in this process: input logging and replay, the auto solver, the profilers.
/// </summary>
public class AutomationToolsTests
{
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";

	private static string start()
	{
		string folder = GameStart.in_process_game();
		PlayerLoop.run_seconds(1);
		return folder;
	}

	private static void dismiss_tips()
	{
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(TIPS + tip);
		}
	}

	/// <summary>
	/// From now on, the object and the point of each released touch.
	/// </summary>
	private static List<KeyValuePair<string, Vector2>> released_taps()
	{
		List<KeyValuePair<string, Vector2>> taps = new List<KeyValuePair<string, Vector2>>();
		// The handler stays subscribed and keeps adding to the returned list; only releases, where
		// unpressed is true, are kept.
		UICamera.s_input_receieved_event += (touch, unpressed) => { if (unpressed) taps.Add(new KeyValuePair<string, Vector2>(touch.pressed.name, touch.pos)); };
		return taps;
	}

	[Fact]
	public void logged_taps_are_saved_to_the_input_loop_file()
	{
		string folder = start();
		InputLogger.InputLoopFileName = "Tips";
		InputLogger.begin_logging();
		dismiss_tips();
		InputLogger.end_logging();

		GCJsonFile file = new GCJsonFile();
		Assert.True(file.load_file(Path.Combine(folder, "InputLoop_Tips.txt")));
		// The four tip taps give 12 keys, and key "10:target" starts with the name Tip1.
		Assert.Equal(12, file.keys.Count);
		Assert.Equal("Tip1", file.get_setting("10:target").ToString().Split(' ')[0]);
		Assert.False(InputLogger.IsLoggingInput);
	}

	[Fact]
	public void a_loop_with_no_taps_keeps_the_earlier_file()
	{
		string folder = start();
		// The earlier "{}" content must survive ending a loop that logged no taps.
		File.WriteAllText(Path.Combine(folder, "InputLoop_Empty.txt"), "{}");
		InputLogger.InputLoopFileName = "Empty";
		InputLogger.begin_logging();
		InputLogger.end_logging();
		Assert.Equal("{}", File.ReadAllText(Path.Combine(folder, "InputLoop_Empty.txt")));
		// Loading a loop file that does not exist returns false.
		Assert.False(InputLogger.load_input_data("InputLoop_Missing.txt"));
	}

	[Fact]
	public void a_replayed_loop_repeats_the_taps_and_writes_metrics()
	{
		string recorded = start();
		dismiss_tips();
		PlayerLoop.run_seconds(10);
		InputLogger.InputLoopFileName = "Shop";
		InputLogger.begin_logging();
		List<KeyValuePair<string, Vector2>> taps = released_taps();
		tap("GameUIManager/Screens/PuzzleScreen/Hud/Shop");
		PlayerLoop.run_seconds(1);
		tap("GameUIManager/Screens/ShopScreen/Close");
		InputLogger.end_logging();

		// The replay runs in a fresh folder holding only the recorded loop, so the loop is Loops
		// Item0. One Repeat Plus gives two runs, so the replayed taps equal the recorded pair
		// twice, positions included.
		string folder = GameStart.in_process();
		File.Copy(Path.Combine(recorded, "InputLoop_Shop.txt"), Path.Combine(folder, "InputLoop_Shop.txt"));
		PlayerLoop.register_scene(0, Path.Combine(AppContext.BaseDirectory, "AutomationScene.json"));
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(0);
		PlayerLoop.run_frame();
		tap("AutomationMenu/AutomationPanel/Loops/Item0");
		tap("AutomationMenu/AutomationPanel/Repeat/Plus");
		tap("AutomationMenu/StartWithAutomation");
		PlayerLoop.run_seconds(1);
		dismiss_tips();
		List<KeyValuePair<string, Vector2>> replayed = released_taps();
		PlayerLoop.run_seconds(25);

		Assert.Equal(new[] { "Shop", "Close" }, taps.Select(step => step.Key));
		Assert.Equal(taps.Concat(taps), replayed);
		// Each replayed touch is also written to the metrics file as a "Touched Object" line, with
		// the object name as the third word.
		string[] touched = File.ReadAllLines(AutomationSetup.MetricsFileName).Where(line => line.StartsWith("Touched Object ")).ToArray();
		Assert.Equal(new[] { "Shop", "Close", "Shop", "Close" }, touched.Select(line => line.Split(' ')[2]));
	}

	[Fact]
	public void the_auto_solver_taps_the_title_over_the_chosen_seconds()
	{
		start();
		dismiss_tips();
		PlayerLoop.run_seconds(1);
		AutomationSetup.AutoCompletePuzzle = true;
		AutomationSetup.SecondsToCompletePuzzle = 4;
		// With a 4-second solver, at 2 seconds at least one letter but not all have been tapped
		// and there is no success popup; by 5 seconds every letter is in and the popup is up.
		new GameObject("Solver").AddComponent<PuzzleSolver>().enable_auto_puzzle_solving(AutomationSetup.SecondsToCompletePuzzle);
		tap("GameUIManager/Screens/PuzzleScreen/Hud/Back");
		PlayerLoop.run_seconds(1);
		tap("GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage0/Row1/Group1");
		string title = PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleSolution;
		List<KeyValuePair<string, Vector2>> taps = released_taps();

		PlayerLoop.run_seconds(2);
		Assert.InRange(taps.Count, 1, title.Count(char.IsLetter) - 1);
		Assert.Null(GameObject.Find("PopupUIManager/Success"));
		PlayerLoop.run_seconds(3);
		Assert.Equal(title.Count(char.IsLetter), taps.Count);
		Assert.NotNull(GameObject.Find("PopupUIManager/Success"));
	}

	[Fact]
	public void a_profiling_build_writes_the_code_profiler_results_at_quit()
	{
		string build = GameStart.new_data_folder();
		// Builds the example project with the Profiling property into its own artifacts folder;
		// the build output becomes the failure message.
		ProcessStartInfo compile = new ProcessStartInfo("dotnet", new[] { "build", Path.Combine(AppContext.BaseDirectory, "../../../../example/Example.csproj"), "--property:Profiling=true", "--artifacts-path", build });
		compile.RedirectStandardOutput = true;
		using (Process process = Process.Start(compile))
		{
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Assert.True(process.ExitCode == 0, output);
		}

		string folder = GameStart.new_data_folder();
		// Runs the built player as a separate process on a fresh data folder; it must exit with 0
		// and write a timing report when it quits.
		GameStart.Player player = new GameStart.Player(Path.Combine(build, "bin/Example/debug/Example.dll"), folder, new string[0]);
		player.send("wait 1");
		Assert.Equal(0, player.quit());
		string results = File.ReadAllText(Path.Combine(folder, "PerformanceResults.txt"));
		Assert.StartsWith("Timing Results (avg | min | max):", results);
		Assert.Contains("SaveSystem::save_game_state\n", results);
		// Requires at least one time starting with a nonzero digit, followed by a unit word ending
		// in "econds".
		Assert.Matches(@"\n[1-9][0-9.]* \w*econds\n", results);
	}

	[Fact]
	public void the_frame_rate_profiler_lives_only_in_a_debug_build()
	{
		try
		{
			start();
			// Without the debug flag the profiler's object is destroyed within a frame, so the
			// Unity object compares as false.
			GameObject release = new GameObject("Profiler");
			release.AddComponent<GCProfilerScript>();
			PlayerLoop.run_frame();
			Assert.False(release);

			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
			new GameObject("Profiler").AddComponent<GCProfilerScript>();
			PlayerLoop.run_seconds(3);
			// Three simulated seconds average 30 frames per second, and the metrics text reports
			// the current rate.
			Assert.Equal(30, GCProfilerScript.get_average_fps());
			Assert.Contains("Current FPS:          30.", GCProfilerScript.get_metrics_data().ToString());
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null);
		}
	}
}
