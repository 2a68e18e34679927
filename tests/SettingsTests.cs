/*
 * Plays the settings, the tutorial tips, the rate-us prompt and the exit screen from a fresh data
 * folder, mostly through GameStart.Player commands and screen dumps. past_tutorial_to_main_screen
 * taps through the four first-run tips and backs out of the first puzzle, and solve spells a title
 * and taps Next. Results are read from the files the game writes, Notifications.json for scheduled
 * notifications and PlayerPrefs.json for the next rate attempt. One test then reopens the same
 * folder in process, through the statically imported GameStart helpers, to check the toggles were
 * stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// Settings, the tutorial, the rate-us prompt and the exit screen, played from the start.
/// </summary>
public class SettingsTests
{
	private const string SCREENS = "GameUIManager/Screens/";
	private const string MAIN = SCREENS + "MainScreen";
	private const string SETTINGS = SCREENS + "SettingsScreen";
	private const string TIPS = SCREENS + "TutorialTips/";
	private const string EXIT = SCREENS + "ExitScreen/Default/";
	private const string PROMPT = "Etcetera stand-in: review prompt \"Rate Us\"";

	private static string[] past_tutorial_to_main_screen()
	{
		// The first run opens the tips over the puzzle screen; after the fourth tip, Back leaves
		// for the main screen.
		return new[] { "wait 1", "tap " + TIPS + "PuzzlesAndClues/Tip1", "tap " + TIPS + "PuzzlesAndClues/Tip2", "tap " + TIPS + "PuzzlesAndClues/Tip3",
			"tap " + TIPS + "PuzzlesAndClues/Tip4", "wait 1", "tap " + SCREENS + "PuzzleScreen/Hud/Back", "wait 1" };
	}

	private static int scheduled(string folder)
	{
		using (JsonDocument file = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "Notifications.json"))))
		{
			// Each array entry is one scheduled notification.
			return file.RootElement.GetArrayLength();
		}
	}

	private static int next_rate_attempt(string folder)
	{
		using (JsonDocument prefs = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "PlayerPrefs.json"))))
		{
			return prefs.RootElement.GetProperty("int").GetProperty("RateUs::NextAttempt").GetInt32();
		}
	}

	private static void solve(GameStart.Player player, int puzzle)
	{
		player.send(GameStart.taps_spelling(player.show(), PlayTests.title(1, puzzle)));
		player.send("wait 1", "tap PopupUIManager/Success/Next", "wait 1");
	}

	[Fact]
	public void settings_show_the_version_and_their_toggles_turn_off_notifications_and_auto_download_for_good()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player player = new GameStart.Player(folder);
		player.send(past_tutorial_to_main_screen());
		player.send("tap " + MAIN + "/Hud/Settings");
		string screen = player.show();
		// A fresh game schedules two notifications.
		Assert.Equal(2, scheduled(folder));
		Assert.Contains(SETTINGS + "/MoreGames/Version  \"V1.0\"", screen);
		Assert.Contains(SETTINGS + "/Notifications  [tap]", screen);

		player.send("tap " + SETTINGS + "/Notifications", "tap " + SETTINGS + "/AutoDownload", "tap " + SETTINGS + "/Close");
		screen = player.show();
		Assert.DoesNotContain(SETTINGS, screen);
		Assert.Contains(MAIN + "/Hud/Settings  [tap]", screen);
		// Turning notifications off cancels both at once, and quitting does not schedule them
		// again.
		Assert.Equal(0, scheduled(folder));
		Assert.Equal(0, player.quit());
		Assert.Equal(0, scheduled(folder));

		// The game reopened in process reads the stored toggles; in_process_game returns the
		// folder it runs on, which is where the rescheduled notifications are read afterwards.
		string copy = in_process_game(folder);
		PlayerLoop.run_seconds(1);
		Assert.False(NotificationsManager.Instance.NotificationsEnabled);
		Assert.False(PuzzleGroupManager.IsGroupAutoDLEnabled);
		tap(MAIN + "/Hud/Settings");
		Assert.False(GameObject.Find(SETTINGS + "/AutoDownload").GetComponent<UIToggle>().value);
		tap(SETTINGS + "/Notifications");
		tap(SETTINGS + "/AutoDownload");
		Assert.True(NotificationsManager.Instance.NotificationsEnabled);
		Assert.True(PuzzleGroupManager.IsGroupAutoDLEnabled);
		Assert.Equal(2, scheduled(copy));
	}

	[Fact]
	public void the_first_run_tips_show_one_at_a_time_and_stay_done_and_the_themes_tip_shows_at_each_tap()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player player = new GameStart.Player(folder);
		player.send("wait 1");
		for (int tip = 1; tip <= 4; tip++)
		{
			string screen = player.show();
			// Exactly one tappable tip line is on screen at each step, and the fourth tip is
			// closed with Escape instead of a tap.
			Assert.Single(Regex.Matches(screen, "^" + TIPS + "[^/]+/Tip\\d  \\[tap\\]$", RegexOptions.Multiline));
			Assert.Contains(TIPS + "PuzzlesAndClues/Tip" + tip + "  [tap]", screen);
			player.send(tip == 4 ? "key Escape" : "tap " + TIPS + "PuzzlesAndClues/Tip" + tip);
		}
		Assert.DoesNotContain(TIPS, player.show());
		Assert.Equal(0, player.quit());

		GameStart.Player again = new GameStart.Player(folder);
		again.send("wait 1");
		string main = again.show();
		Assert.Contains(MAIN + "/Hud/Themes  [tap]", main);
		Assert.DoesNotContain(TIPS, main);
		for (int time = 0; time < 2; time++)
		{
			again.send("tap " + MAIN + "/Hud/Themes");
			// The themes tip is not one of the first-run tips, so it shows again at every tap.
			Assert.Contains(TIPS + "PlatinumNotUnlocked/Tip1/Text  \"Themes unlock with Platinum Mode.", again.show());
			again.send("tap " + TIPS + "PlatinumNotUnlocked/Tip1");
			Assert.DoesNotContain(TIPS, again.show());
		}
		Assert.Equal(0, again.quit());
	}

	[Fact]
	public void the_fifth_solved_puzzle_asks_for_a_review_once_and_moves_the_next_attempt_10_on()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player player = PlayTests.start_past_tutorial(folder);
		for (int puzzle = 1; puzzle <= 5; puzzle++)
		{
			solve(player, puzzle);
		}
		Assert.Equal(0, player.quit());
		Assert.Single(Regex.Matches(player.Log, Regex.Escape(PROMPT)));
		// The fifth solve reaches the first attempt and prompts once, and the next attempt moves
		// 10 on, to 15.
		Assert.Equal(15, next_rate_attempt(folder));
	}

	[Fact]
	public void a_saved_rate_attempt_is_kept_at_start_and_prompts_when_reached()
	{
		string folder = GameStart.new_data_folder();
		File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), "{\"int\":{\"RateUs::NextAttempt\":1},\"float\":{},\"string\":{}}");
		GameStart.Player player = PlayTests.start_past_tutorial(folder);
		solve(player, 1);
		Assert.Equal(0, player.quit());
		Assert.Contains(PROMPT, player.Log);
		// A stored attempt of 1 is kept instead of being reset at start, so the first solve
		// prompts and the next attempt becomes 11.
		Assert.Equal(11, next_rate_attempt(folder));
	}

	[Fact]
	public void the_back_key_on_the_main_screen_toggles_the_exit_screen_whose_quit_ends_the_program()
	{
		string[] commands = { "key Escape", "wait 0.5", "show", "tap " + EXIT + "Cancel", "show", "key Escape", "key Escape", "show",
			"key Escape", "tap " + EXIT + "Quit", "wait 6", "show" };
		GameStart.Run run = GameStart.example(GameStart.new_data_folder(), past_tutorial_to_main_screen().Concat(commands).ToArray());
		// Four show commands run, but the last comes after Quit has ended the program, so three
		// dumps plus the text after the last marker give four pieces.
		string[] screens = run.Screen.Split("-- end of screen --");
		Assert.Equal(4, screens.Length);
		Assert.Contains(EXIT + "Message  \"Are you sure you want to quit?\"", screens[0]);
		Assert.Contains(EXIT + "Quit  [tap]", screens[0]);
		// The exit screen is gone both after Cancel and after Escape twice (open, then close).
		for (int closed = 1; closed <= 2; closed++)
		{
			Assert.DoesNotContain("ExitScreen", screens[closed]);
			Assert.Contains(MAIN + "/Hud/Settings  [tap]", screens[closed]);
		}
		Assert.Equal(0, run.ExitCode);
		Assert.DoesNotMatch("(?m)^Exception:", run.Log);
	}
}
