using System.IO;
using Xunit;

public class StartTests
{
	[Fact]
	public void the_start_loads_the_save_counts_the_run_and_creates_the_packaged_groups()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Run first = GameStart.example(folder, "wait 1", "quit");
		Assert.Equal(0, first.ExitCode);
		Assert.Contains("PuzzleGroup::load_puzzle_group() IsLoadedInMemory: False", first.Log);
		Assert.Contains("Metrics: initialized, first run: True", first.Log);
		Assert.True(File.Exists(Path.Combine(folder, "MovieSave_C.sav")));

		GameStart.Run second = GameStart.example(folder, "quit");
		Assert.Equal(0, second.ExitCode);
		Assert.Contains("Metrics: initialized, first run: False", second.Log);
	}
}
