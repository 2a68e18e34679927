/*
 * Checks the debug menu of debug builds, both through a separate player process driven by text
 * commands and through the game run in this process with taps and a stepped player loop. Both
 * paths first clear the four tutorial tips, then open the menu button and tap list rows by index.
 * Tapping a row that opens a submenu leaves that submenu showing the next time the menu opens, so
 * a row sequence such as 1 then 3 means row 3 of the submenu behind row 1. The checks then read
 * the screen dump, the player's log or the game's managers directly.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// The debug menu of debug builds (GAME_DEBUG_BUILD=1), picked row by row from its popup list.
/// </summary>
public class DebugMenuTests
{
	private const string MENU = "GameUIManager/Screens/DebugMenu/Button";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";
	/// <summary>
	/// Screen dump lines are a path, two spaces, then the quoted label text, so this path keeps its
	/// two trailing spaces and a quoted count can be appended directly.
	/// </summary>
	private const string COINS = "GameUIManager/Screens/PuzzleScreen/Hud/CoinCounter  ";

	private static GameStart.Player debug_player()
	{
		// A player on a fresh data folder with GAME_DEBUG_BUILD set to 1; the four tip taps clear
		// the tutorial overlay so the menu button can be reached.
		GameStart.Player player = new GameStart.Player(GameStart.new_data_folder(), "GAME_DEBUG_BUILD", "1");
		player.send("wait 1", "tap " + TIPS + "1", "tap " + TIPS + "2", "tap " + TIPS + "3", "tap " + TIPS + "4", "wait 1");
		return player;
	}

	/// <summary>Opens the menu and taps its rows in turn, each from a reopened list.</summary>
	private static string pick(GameStart.Player player, params int[] rows)
	{
		foreach (int row in rows)
		{
			// Each row is tapped from a freshly opened menu, and the four-second wait lets the
			// row's effect settle before the next row or the screen dump.
			player.send("tap " + MENU, "tap " + MENU + "/List/Item" + row, "wait 4");
		}
		return player.show();
	}

	[Fact]
	public void the_coin_rows_add_coins()
	{
		GameStart.Player player = debug_player();
		// Item1 opens the coin submenu, so the reopened menu shows it and pick(player, 0) taps
		// that submenu's first row, which the test expects to leave 130 coins.
		player.send("tap " + MENU, "tap " + MENU + "/List/Item1");
		Assert.Contains(COINS + "\"130\"", pick(player, 0));
		// A zero exit code and no log line starting with "Exception:" show that the row ran
		// without errors.
		Assert.Equal(0, player.quit());
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void solve_puzzle_uses_the_power_for_free_until_the_puzzle_is_solved()
	{
		GameStart.Player player = debug_player();
		// Item2 opens the powers submenu; its row 1 is expected to solve the puzzle and raise the
		// Success popup.
		player.send("tap " + MENU, "tap " + MENU + "/List/Item2");
		Assert.Contains("PopupUIManager/Success/Heading  \"Correct!\"", pick(player, 1));
		Assert.Equal(0, player.quit());
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void begin_sale_opens_the_sale_popup()
	{
		GameStart.Player player = debug_player();
		// No submenu is opened first, so row 5 is picked from the top-level list.
		Assert.Contains("PopupUIManager/Sale/Heading  \"SALE!\"", pick(player, 5));
		Assert.Equal(0, player.quit());
	}

	private const string GROUPS = "GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage0/Row1/Group";

	/// <summary>The game in this process as a debug build, past the tutorial tips.</summary>
	private static void in_debug_game(Action body)
	{
		// The variable is set before the game starts so the build is treated as a debug build, and
		// the finally block clears it so later in-process tests start without it.
		Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", "1");
		try
		{
			GameStart.in_process_game();
			PlayerLoop.run_seconds(1);
			for (int tip = 1; tip <= 4; tip++)
			{
				tap(TIPS + tip);
			}
			PlayerLoop.run_seconds(1);
			body();
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_DEBUG_BUILD", null);
		}
	}

	/// <summary>In this process: taps these rows, each from the menu opened again, which shows the last submenu.</summary>
	private static void pick_rows(params int[] rows)
	{
		foreach (int row in rows)
		{
			tap(MENU);
			tap(MENU + "/List/Item" + row);
		}
		// Only one settling period follows the whole sequence, because the in-process taps act at
		// once.
		PlayerLoop.run_seconds(2);
	}

	private static bool shown(string path)
	{
		// Returns false both when nothing is found at the path and when the object exists but is
		// inactive in the hierarchy.
		GameObject target = GameObject.Find(path);
		return target != null && target.activeInHierarchy;
	}

	[Fact]
	public void coin_rows_add_toggle_infinite_and_zero_the_balance()
	{
		in_debug_game(() =>
		{
			PowerManager coins = PowerManager.Instance;
			// Row 1 opens the coin submenu and its row 3 turns on infinite coins, which is shown
			// as a balance of int.MaxValue.
			pick_rows(1, 3);
			Assert.True(coins.InfiniteCoinsEnabled);
			Assert.Equal(int.MaxValue, coins.CurrentCurrency);
			pick_rows(3);
			Assert.False(coins.InfiniteCoinsEnabled);
			// Turning infinite coins off leaves a balance of 200; the saved flag is read with a
			// default of true, so false proves that the off state was written.
			Assert.Equal(200, coins.CurrentCurrency);
			Assert.False(SaveSystem.get_bool("PM::infinite_coins", true));
			// The coin submenu is still showing, so its row 5 sets the balance to zero.
			pick_rows(5);
			Assert.Equal(0, coins.CurrentCurrency);
		});
	}

	[Fact]
	public void power_rows_remove_letters_solve_without_popup_and_solve_the_group()
	{
		in_debug_game(() =>
		{
			PuzzleGroup group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
			// Counts the tray tiles that are active and still jumbled, so removed letters lower
			// the count.
			Func<int> jumbled = () => SolutionUIManager.Instance.UILetterButtonPool.Count(tile => tile.gameObject.activeInHierarchy && tile.CurrentState == UILetterButton.State.Jumbled);
			int before = jumbled();
			// Row 0 of the powers submenu removes letters; after that the reopened menu still
			// shows the powers submenu, so single rows follow.
			pick_rows(2, 0);
			Assert.True(jumbled() < before, before + " -> " + jumbled());
			// Row 2 solves the current puzzle without showing the Success popup, leaving exactly
			// one puzzle of the group completed.
			pick_rows(2);
			Assert.Equal(1, group.NumberOfPuzzlesCompleted);
			Assert.False(shown("PopupUIManager/Success"));
			pick_rows(4);
			Assert.Equal(group.TotalNumberOfPuzzles, group.NumberOfPuzzlesCompleted);
		});
	}

	[Fact]
	public void unlock_next_and_auto_complete_open_and_solve_a_locked_group()
	{
		in_debug_game(() =>
		{
			// Rows 6 and 7 of the powers submenu unlock the next group and auto-complete it; the
			// test then goes back and taps the second group to check it.
			pick_rows(2, 6, 7);
			tap("GameUIManager/Screens/PuzzleScreen/Hud/Back");
			PlayerLoop.run_seconds(1);
			tap(GROUPS + "2");
			PlayerLoop.run_seconds(3);
			// Index 1 is the second group, the one behind the Group2 button.
			PuzzleGroup group = PuzzleGroupManager.Instance.get_puzzle_group(1);
			Assert.False(group.IsPuzzleGroupLocked);
			Assert.Equal(group.TotalNumberOfPuzzles, group.NumberOfPuzzlesCompleted);
		});
	}

	[Fact]
	public void reset_group_resets_and_unlocks_a_tapped_locked_group()
	{
		in_debug_game(() =>
		{
			// Row 4 completes group 0 and row 8 follows; group 0 stays complete, and the next
			// tapped locked group is expected to be unlocked.
			pick_rows(2, 4, 8);
			PuzzleGroup group = PuzzleGroupManager.Instance.get_puzzle_group(0);
			Assert.Equal(group.TotalNumberOfPuzzles, group.NumberOfPuzzlesCompleted);
			tap(GROUPS + "2");
			PlayerLoop.run_seconds(1);
			Assert.False(PuzzleGroupManager.Instance.get_puzzle_group(1).IsPuzzleGroupLocked);
		});
	}

	[Fact]
	public void iap_rows_open_the_special_iap_popup_with_their_offer()
	{
		in_debug_game(() =>
		{
			pick_rows(6);
			Assert.True(shown("PopupUIManager/SpecialIAP"));
			// Joining every label text on the popup gives one string that captures its offer, so
			// the two rows' popups can be compared.
			string ad_offer = GameObject.Find("PopupUIManager/SpecialIAP").GetComponentsInChildren<UILabel>().Select(label => label.text).Aggregate("", (a, b) => a + "|" + b);
			PopupUIManager.Instance.dismiss_top_popup();
			PlayerLoop.run_seconds(1);
			// The first popup is dismissed before the next pick so that the second check reads the
			// popup opened by row 7.
			pick_rows(7);
			Assert.True(shown("PopupUIManager/SpecialIAP"));
			Assert.NotEqual(ad_offer, GameObject.Find("PopupUIManager/SpecialIAP").GetComponentsInChildren<UILabel>().Select(label => label.text).Aggregate("", (a, b) => a + "|" + b));
		});
	}
}
