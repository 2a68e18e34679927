/*
 * Drives the automation scene's menu with taps and the touch keyboard, checking what its lists
 * show, what its choices write to PlayerPrefs and static settings, and how it hands over to the
 * game scene. start makes a fresh data folder, optionally seeded with save files that
 * save_progress produced in an earlier game run, registers both scenes and loads scene 0.
 * save_progress runs the game with the debug-build variable set, and its finally block always
 * clears it again.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// The QA automation scene (scene 0, example/AutomationScene.json) in this process: its lists, the
/// choices it stores and the game scene it starts.
/// </summary>
public class AutomationSceneTests
{
	private const string MENU = "AutomationMenu/";
	private const string DEBUG_MENU = "GameUIManager/Screens/DebugMenu/Button";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";

	/// <summary>
	/// A fresh start in the automation scene, with these files of another data folder copied in first.
	/// </summary>
	private static AutomationSetup start(string files_from = null)
	{
		string folder = GameStart.in_process();
		// Only Progression_Save_* files are copied, so the new folder gets the saves and no other
		// state from the earlier run.
		if (files_from != null)
		{
			foreach (string file in Directory.GetFiles(files_from, "Progression_Save_*"))
			{
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			}
		}
		// One empty loop file, so the Loops list holds exactly InputLoop_Tips.txt.
		File.WriteAllText(Path.Combine(folder, "InputLoop_Tips.txt"), "{}");
		// The value 1 selects the study's second case, which the lists show as hide.
		PlayerPrefs.SetInt("CS::MoreGamesButton", 1);
		PlayerLoop.register_scene(0, Path.Combine(AppContext.BaseDirectory, "AutomationScene.json"));
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(0);
		// One frame lets the menu build before its lists are read.
		PlayerLoop.run_frame();
		return AutomationSetup.Instance;
	}

	/// <summary>
	/// Starts the game from the automation scene, then saves progress (100 coins added first) under this
	/// name, this many times, through the debug menu's "Save Progress" and the touch keyboard; the data
	/// folder. The first save goes to _B, the second to _A.
	/// </summary>
	private static string save_progress(string name, int saves = 2)
	{
		try
		{
			// Set before start so the game starts as a debug build, which the debug-menu taps
			// below need.
			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
			start();
			tap(MENU + "Start");
			PlayerLoop.run_seconds(1);
			for (int tip = 1; tip <= 4; tip++)
			{
				tap(TIPS + tip);
			}
			// 100 coins on top of the 30 the game starts with, so a loaded save holds 130.
			PowerManager.Instance.change_currency_amount(100, false, false);
			for (int save = 0; save < saves; save++)
			{
				// Opens debug-menu rows 3 and then 2, in that order, before the name is typed; the
				// typed name names the save.
				foreach (int row in new[] { 3, 2 })
				{
					tap(DEBUG_MENU);
					tap(DEBUG_MENU + "/List/Item" + row);
					PlayerLoop.run_seconds(1);
				}
				TouchScreenKeyboard.type_text(name);
				PlayerLoop.run_frame();
			}
			return Application.persistentDataPath;
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null);
		}
	}

	private static string text(string path)
	{
		GameObject label = GameObject.Find(MENU + path);
		// Fails with the missing path instead of a null reference.
		Assert.True(label != null, "nothing at " + path);
		return label.GetComponent<UILabel>().text;
	}

	[Fact]
	public void the_scene_lists_case_studies_themes_input_loops_and_saves()
	{
		// Two saves write _B then _A for "qa", yet the Saves list shows one entry without a
		// suffix.
		start(save_progress("qa"));
		Assert.Equal("InputLoop_Tips.txt", text("AutomationPanel/Loops/Item0/Label"));
		Assert.Equal("0", text("AutomationPanel/Repeat/Value"));
		tap(MENU + "Tabs/CaseStudies");
		Assert.Null(GameObject.Find(MENU + "AutomationPanel"));
		Assert.Equal("MoreGamesButton", text("CaseStudiesPanel/Studies/Item1/Name"));
		Assert.Equal("hide", text("CaseStudiesPanel/Studies/Item1/Case"));
		Assert.Equal("show", text("CaseStudiesPanel/Studies/Item1/Cases/Item0/Label"));
		tap(MENU + "Tabs/GameOptions");
		// Item4 exists and Item6 does not, and no theme starts out selected.
		Assert.Equal("Sci-Fi", text("GameOptionsPanel/Themes/Item4/Label"));
		Assert.Null(GameObject.Find(MENU + "GameOptionsPanel/Themes/Item6"));
		Assert.Null(GameObject.Find(MENU + "GameOptionsPanel/Themes/Item0/Selected"));
		Assert.Equal("Progression_Save_qa", text("GameOptionsPanel/Saves/Item0/Label"));
		Assert.Null(GameObject.Find(MENU + "GameOptionsPanel/Saves/Item1"));
	}

	[Fact]
	public void the_start_button_starts_the_game_with_the_chosen_save_theme_and_case()
	{
		// Chooses the save, the Noir theme (Item2), hide for the first study and one auto-solve
		// second, then starts with automation; the same setup object survives the scene change and
		// holds a solver.
		AutomationSetup setup = start(save_progress("qa"));
		tap(MENU + "Tabs/GameOptions");
		tap(MENU + "GameOptionsPanel/Saves/Item0");
		tap(MENU + "GameOptionsPanel/Themes/Item2");
		Assert.NotNull(GameObject.Find(MENU + "GameOptionsPanel/Themes/Item2/Selected"));
		tap(MENU + "Tabs/CaseStudies");
		tap(MENU + "CaseStudiesPanel/Studies/Item0");
		tap(MENU + "CaseStudiesPanel/Studies/Item0/Cases/Item1");
		Assert.Equal("hide", text("CaseStudiesPanel/Studies/Item0/Case"));
		tap(MENU + "CaseStudiesPanel/Apply");
		tap(MENU + "Tabs/GameOptions");
		tap(MENU + "GameOptionsPanel/Use");
		tap(MENU + "Tabs/Automation");
		tap(MENU + "AutomationPanel/Seconds/Plus");
		Assert.Equal("1", text("AutomationPanel/Seconds/Value"));
		tap(MENU + "StartWithAutomation");
		PlayerLoop.run_seconds(1);

		Assert.Equal(1, PlayerPrefs.GetInt("CS::RemoveAdsButton"));
		Assert.Equal("hide", CaseStudyManager.get_current_case_study_case("RemoveAdsButton").m_parameter_name);
		Assert.Equal("Noir", ThemeManager.get_current_theme().Name);
		Assert.Equal(130, PowerManager.Instance.CurrentCurrency);
		Assert.Null(GameObject.Find(MENU + "Start"));
		Assert.Same(setup, AutomationSetup.Instance);
		Assert.NotNull(setup.PuzzleSolverInstance);
		Assert.True(File.Exists(AutomationSetup.MetricsFileName));
	}

	[Fact]
	public void a_save_in_its_b_file_is_listed_and_loaded_and_delete_save_removes_it()
	{
		// A single save writes only the _B file, which is still listed and loaded. Use comes
		// before Delete, so the loaded save still gives 130 coins after its entry is gone.
		string saved = save_progress("beta", 1);
		Assert.False(File.Exists(Path.Combine(saved, "Progression_Save_beta_A.sav")));
		start(saved);
		tap(MENU + "Tabs/GameOptions");
		Assert.Equal("Progression_Save_beta", text("GameOptionsPanel/Saves/Item0/Label"));
		tap(MENU + "GameOptionsPanel/Saves/Item0");
		tap(MENU + "GameOptionsPanel/Use");
		tap(MENU + "GameOptionsPanel/Delete");
		Assert.Null(GameObject.Find(MENU + "GameOptionsPanel/Saves/Item0"));
		tap(MENU + "Start");
		PlayerLoop.run_seconds(1);
		Assert.Equal(130, PowerManager.Instance.CurrentCurrency);

		// After a restart on the same folder no save is listed, so Delete removed the file.
		start(Application.persistentDataPath);
		tap(MENU + "Tabs/GameOptions");
		Assert.Null(GameObject.Find(MENU + "GameOptionsPanel/Saves/Item0"));
	}

	[Fact]
	public void the_plain_start_button_clears_the_automation_settings()
	{
		// Repeat and AutoSolve set ForceInput and AutoCompletePuzzle; the plain Start resets
		// repeats, input replay and the solver.
		AutomationSetup setup = start();
		tap(MENU + "AutomationPanel/Repeat/Plus");
		tap(MENU + "AutomationPanel/AutoSolve");
		Assert.True(setup.ForceInput);
		Assert.True(AutomationSetup.AutoCompletePuzzle);
		tap(MENU + "Start");
		PlayerLoop.run_seconds(1);
		Assert.False(InputLogger.AutomatedInputRunning);
		Assert.Equal(0, AutomationSetup.TimesToRepeat);
		Assert.Null(setup.PuzzleSolverInstance);
	}

	[Fact]
	public void the_game_scene_tells_the_load_test_handler_when_it_has_loaded()
	{
		GameStart.in_process_game();
		Assert.Contains(JavaCalls.recorded, call => call.StartsWith("com.dalratec.GCLoadTestHandler.finished_loading"));
	}

	[Fact]
	public void typed_repeat_counts_are_capped()
	{
		// 5000 is capped at 999; "-3" leaves the earlier 999 in place; Minus at 0 seconds stays at
		// 0 and turns auto-complete off.
		start();
		tap(MENU + "AutomationPanel/Repeat/Type");
		TouchScreenKeyboard.type_text("5000");
		PlayerLoop.run_frame();
		Assert.Equal(999, AutomationSetup.TimesToRepeat);
		tap(MENU + "AutomationPanel/Repeat/Type");
		TouchScreenKeyboard.type_text("-3");
		PlayerLoop.run_frame();
		Assert.Equal(999, AutomationSetup.TimesToRepeat);
		tap(MENU + "AutomationPanel/Seconds/Minus");
		Assert.Equal(0, AutomationSetup.SecondsToCompletePuzzle);
		Assert.False(AutomationSetup.AutoCompletePuzzle);
	}
}
