/*
 * Starts the game twice on one new data folder: the first run must write the save file, and the
 * second must load it, page through the groups and log that it is not the first run.
 */
using System.IO;
using Xunit;

public class StartTests
{
	[Fact]
	public void the_start_loads_the_save_counts_the_run_and_lists_the_packaged_groups()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player first = PlayTests.start_past_tutorial(folder);
		Assert.Equal(0, first.quit());
		Assert.Contains("Metrics: initialized, first run: True", first.Log);
		Assert.True(File.Exists(Path.Combine(folder, "MovieSave_C.sav")));

		GameStart.Player second = new GameStart.Player(folder);
		second.send("wait 5");
		Assert.Contains("/Group1/Name  \"01\"", second.show());
		for (int page = 0; page < 4; page++)
		{
			second.send("tap GameUIManager/Screens/MainScreen/PageArrows/Next", "wait 1");
		}
		string screen = second.show();
		Assert.Contains("/Name  \"45\"", screen);
		Assert.Equal(0, second.quit());
		Assert.Contains("Metrics: initialized, first run: False", second.Log);
		// A line starting with "Exception:" in either run's log fails the test.
		Assert.DoesNotMatch("(?m)^Exception:", first.Log + second.Log);
	}
}
