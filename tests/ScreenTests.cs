/*
 * Plays the puzzle screen through GameStart.Player, sending taps, drags, key presses and waits as
 * text commands and reading back the screen dump from show. Each line of the dump is a path
 * followed by two spaces and then either quoted text or a tag such as [tap], and the path
 * constants and regexes match that form. The save tests compare the MovieSave files byte for byte
 * before and after a step to find which ones were written. Every test ends with ends_cleanly,
 * which needs a zero exit code and no log line starting with "Exception:".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The puzzle screen played as a player does: answers, pictures, saving and the back key.
/// </summary>
public class ScreenTests
{
	private const string PUZZLE = "GameUIManager/Screens/PuzzleScreen";
	private const string MAIN = "GameUIManager/Screens/MainScreen";
	/// <summary>
	/// The trailing two spaces and quote match the start of the counter's text on its dump line.
	/// </summary>
	private const string COINS = PUZZLE + "/Hud/CoinCounter  \"";
	private const string COUNTER = PUZZLE + "/Hud/PuzzleCounter  \"";
	private const string CREDIT = PUZZLE + "/DisplayRoot/CreditBackground/Credit";
	private const string SUCCESS = "PopupUIManager/Success";

	private static string credit(int group, int puzzle, int picture)
	{
		// Reads the picture credit from the group's prefab JSON beside the test binary: child
		// number puzzle - 1, its first component, and credit number picture.
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", "MoviePuzzlePrefabs", "Puzzles" + group.ToString("00") + ".json");
		using (JsonDocument view = JsonDocument.Parse(File.ReadAllText(path)))
		{
			return view.RootElement.GetProperty("children")[puzzle - 1].GetProperty("components")[0].GetProperty("m_texture_credits")[picture].GetString();
		}
	}

	private static int coins(string screen)
	{
		// Takes the digits between the quotes on the coin counter's line.
		return int.Parse(Regex.Match(screen, Regex.Escape(COINS) + "(\\d+)\"").Groups[1].Value);
	}

	/// <summary>
	/// Spells the first puzzle's title, with a little time for the answer to be checked.
	/// </summary>
	private static string[] solve_first(GameStart.Player player)
	{
		string[] taps = GameStart.taps_spelling(player.show(), PlayTests.title(1, 1));
		player.send(taps);
		player.send("wait 0.2");
		return taps;
	}

	private static Dictionary<string, string> saves(string folder)
	{
		// File contents are kept as base64 strings so that they compare by value.
		return Directory.GetFiles(folder, "MovieSave_*.sav").ToDictionary(Path.GetFileName, file => Convert.ToBase64String(File.ReadAllBytes(file)));
	}

	private static string[] written(Dictionary<string, string> before, Dictionary<string, string> after)
	{
		// Names the files that are new in after or changed since before, sorted so the assertions
		// see a fixed order.
		return after.Where(save => !before.ContainsKey(save.Key) || before[save.Key] != save.Value).Select(save => save.Key).OrderBy(name => name).ToArray();
	}

	private static void ends_cleanly(GameStart.Player player)
	{
		Assert.Equal(0, player.quit());
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void the_right_answer_fills_the_sockets_shows_success_counts_up_5_coins_and_next_opens_puzzle_2()
	{
		GameStart.Player player = PlayTests.start_past_tutorial(GameStart.new_data_folder());
		string[] taps = solve_first(player);
		string screen = player.show();
		foreach (string tap in taps)
		{
			// Each tapped tray tile now shows as a Solution letter.
			Assert.Contains(tap.Substring("tap ".Length) + "/Solution  \"", screen);
		}
		Assert.Contains(SUCCESS + "/Title  \"" + PlayTests.title(1, 1) + "\"", screen);
		Assert.Matches(SUCCESS + "/Artist  \"Dir\\. ", screen);
		// Right after the solve the counter still shows the old 30; the 5-coin reward counts up
		// over the next seconds, to between 31 and 34 after 1.5 s and to 35 after 3.5 s.
		Assert.Equal(30, coins(screen));

		player.send("wait 1.5");
		int counting = coins(player.show());
		Assert.InRange(counting, 31, 34);
		player.send("wait 2");
		Assert.Equal(35, coins(player.show()));

		player.send("tap " + SUCCESS + "/Next", "wait 0.5");
		screen = player.show();
		Assert.DoesNotContain(SUCCESS, screen);
		Assert.Contains(COUNTER + "2/16\"", screen);
		Assert.Contains("texture=Puzzle02_1", screen);
		ends_cleanly(player);
	}

	[Fact]
	public void a_tapped_socket_letter_goes_back_to_the_tray_and_a_dragged_tray_letter_fills_a_socket()
	{
		GameStart.Player player = PlayTests.start_past_tutorial(GameStart.new_data_folder());
		string tile = GameStart.tray(player.show())[0].Key;
		player.send("tap " + tile);
		Assert.Contains(tile + "/Solution  \"", player.show());
		player.send("tap " + tile);
		Assert.Contains(tile + "/Jumbled  \"", player.show());
		// The drag targets the fourth socket by its clone index.
		player.send("drag " + tile + " " + PUZZLE + "/SolutionLetterArea/LetterSocket(Clone)[3]");
		Assert.Contains(tile + "/Solution  \"", player.show());
		ends_cleanly(player);
	}

	[Fact]
	public void tapping_a_picture_enlarges_it_with_its_credit_and_tapping_again_shrinks_it_without()
	{
		GameStart.Player player = PlayTests.start_past_tutorial(GameStart.new_data_folder());
		Assert.DoesNotContain(CREDIT, player.show());
		player.send("tap " + PUZZLE + "/DisplayRoot/Picture2", "wait 0.5");
		// Picture2 shows entry 2 of puzzle 1's credit list in the group's prefab.
		Assert.Contains(CREDIT + "  \"" + credit(1, 1, 2) + "\"", player.show());
		player.send("tap " + PUZZLE + "/DisplayRoot/Picture2", "wait 0.5");
		Assert.DoesNotContain(CREDIT, player.show());
		ends_cleanly(player);
	}

	[Fact]
	public void progress_coins_and_the_tutorial_survive_a_restart_and_saves_alternate_a_and_b_with_c_on_quit()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player first = PlayTests.start_past_tutorial(folder);
		first.show();
		Dictionary<string, string> before = saves(folder);
		solve_first(first);
		first.send("wait 3");
		first.show();
		Dictionary<string, string> solved = saves(folder);
		string[] on_solve = written(before, solved);
		// Solving writes exactly one of A and B, and quitting then writes the other one plus C.
		Assert.Single(on_solve);
		Assert.Contains(on_solve[0], new[] { "MovieSave_A.sav", "MovieSave_B.sav" });
		string other = on_solve[0] == "MovieSave_A.sav" ? "MovieSave_B.sav" : "MovieSave_A.sav";
		ends_cleanly(first);
		Assert.Equal(new[] { other, "MovieSave_C.sav" }, written(solved, saves(folder)));

		GameStart.Player second = new GameStart.Player(folder);
		second.send("wait 1");
		string screen = second.show();
		// The second run starts on the main screen with the tutorial done and 35 coins, and group
		// 1 reopens at puzzle 2.
		Assert.DoesNotContain("TutorialTips/PuzzlesAndClues/Tip", screen);
		Assert.Contains(MAIN + "/Hud/Coins/Amount  \"35\"", screen);
		second.send("tap " + MAIN + "/Groups/UIPuzzlePage0/Row1/Group1", "wait 1");
		screen = second.show();
		Assert.Contains(COUNTER + "2/16\"", screen);
		Assert.Contains(COINS + "35\"", screen);
		ends_cleanly(second);
	}

	[Fact]
	public void the_back_key_closes_the_popup_first_then_leaves_the_puzzle_screen_then_asks_to_exit_on_the_main_screen()
	{
		GameStart.Player player = PlayTests.start_past_tutorial(GameStart.new_data_folder());
		solve_first(player);
		Assert.Contains(SUCCESS + "/Next", player.show());
		// Escape with the success popup open closes it and moves on to puzzle 2, as Next does.
		player.send("key Escape", "wait 0.5");
		string screen = player.show();
		Assert.DoesNotContain(SUCCESS, screen);
		Assert.Contains(COUNTER + "2/16\"", screen);

		player.send("key Escape", "wait 0.5");
		screen = player.show();
		Assert.Contains(MAIN + "/Groups/UIPuzzlePage0/Row1/Group1", screen);
		Assert.DoesNotContain(PUZZLE, screen);

		// The exit screen has no view yet (UIPrefabReferences.m_exit_screen is not set), so only the
		// absence of errors is checked here.
		player.send("key Escape", "wait 0.5");
		Assert.Contains(MAIN + "/Groups/UIPuzzlePage0/Row1/Group1", player.show());
		ends_cleanly(player);
	}
}
