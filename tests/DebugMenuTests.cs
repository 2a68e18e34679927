using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The debug menu of debug builds (GAME_DEBUG_BUILD=1), picked row by row from its popup list.
/// </summary>
public class DebugMenuTests
{
	private const string MENU = "GameUIManager/Screens/DebugMenu/Button";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";
	private const string COINS = "GameUIManager/Screens/PuzzleScreen/Hud/CoinCounter  ";

	private static GameStart.Player debug_player()
	{
		GameStart.Player player = new GameStart.Player(GameStart.new_data_folder(), "GAME_DEBUG_BUILD", "1");
		player.send("wait 1", "tap " + TIPS + "1", "tap " + TIPS + "2", "tap " + TIPS + "3", "tap " + TIPS + "4", "wait 1");
		return player;
	}

	/// <summary>Opens the menu and taps its rows in turn, each from a reopened list.</summary>
	private static string pick(GameStart.Player player, params int[] rows)
	{
		foreach (int row in rows)
		{
			player.send("tap " + MENU, "tap " + MENU + "/List/Item" + row, "wait 4");
		}
		return player.show();
	}

	[Fact]
	public void the_coin_rows_add_coins()
	{
		GameStart.Player player = debug_player();
		player.send("tap " + MENU, "tap " + MENU + "/List/Item1");
		Assert.Contains(COINS + "\"130\"", pick(player, 0));
		Assert.Equal(0, player.quit());
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void solve_puzzle_uses_the_power_for_free_until_the_puzzle_is_solved()
	{
		GameStart.Player player = debug_player();
		player.send("tap " + MENU, "tap " + MENU + "/List/Item2");
		Assert.Contains("PopupUIManager/Success/Heading  \"Correct!\"", pick(player, 1));
		Assert.Equal(0, player.quit());
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void begin_sale_opens_the_sale_popup()
	{
		GameStart.Player player = debug_player();
		Assert.Contains("PopupUIManager/Sale/Heading  \"SALE!\"", pick(player, 5));
		Assert.Equal(0, player.quit());
	}
}
