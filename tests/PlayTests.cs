using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

/// <summary>
/// The game's core loop, played from the start as a player does.
/// </summary>
public class PlayTests
{
	private const string PUZZLE_SCREEN = "GameUIManager/Screens/PuzzleScreen";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";

	/// <summary>
	/// The title of a packaged puzzle, as its group's view holds it.
	/// </summary>
	public static string title(int group, int puzzle)
	{
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", "MoviePuzzlePrefabs", "Puzzles" + group.ToString("00") + ".json");
		using (JsonDocument view = JsonDocument.Parse(File.ReadAllText(path)))
		{
			return view.RootElement.GetProperty("children")[puzzle - 1].GetProperty("components")[0].GetProperty("m_solution").GetString();
		}
	}

	/// <summary>
	/// A first start, with the tutorial's tips tapped away.
	/// </summary>
	internal static GameStart.Player start_past_tutorial(string folder)
	{
		GameStart.Player player = new GameStart.Player(folder);
		player.send("wait 1", "tap " + TIPS + "1", "tap " + TIPS + "2", "tap " + TIPS + "3", "tap " + TIPS + "4", "wait 1");
		return player;
	}

	[Fact]
	public void the_first_run_opens_group_1_with_the_tutorial_pictures_and_letters()
	{
		GameStart.Player player = new GameStart.Player(GameStart.new_data_folder());
		player.send("wait 1");
		string screen = player.show();
		Assert.Contains(TIPS + "1  [tap]", screen);
		Assert.Contains(PUZZLE_SCREEN + "/Hud/PuzzleCounter  \"1/16\"", screen);
		Assert.Contains(PUZZLE_SCREEN + "/Hud/CoinCounter  \"30\"", screen);
		for (int picture = 1; picture <= 4; picture++)
		{
			Assert.Contains("texture=Puzzle01_" + picture, screen);
		}
		Assert.Equal(14, GameStart.tray(screen).Count);
		Assert.Equal(0, player.quit());
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void a_wrong_answer_shows_try_again_and_keeps_the_puzzle()
	{
		GameStart.Player player = start_past_tutorial(GameStart.new_data_folder());
		string solution = title(1, 1);
		string letters = new string(solution.ToUpper().Where(char.IsLetter).ToArray());
		string[] right = GameStart.taps_spelling(player.show(), solution);

		// The right letters with the first one swapped for the next different one.
		string[] wrong = (string[])right.Clone();
		int other = letters.IndexOf(letters.First(letter => letter != letters[0]));
		wrong[0] = right[other];
		wrong[other] = right[0];
		player.send(wrong);
		player.send("wait 1");
		string screen = player.show();
		Assert.Contains("TryAgain", screen);
		Assert.Contains(PUZZLE_SCREEN + "/Hud/PuzzleCounter  \"1/16\"", screen);
		Assert.Equal(0, player.quit());
	}
}
