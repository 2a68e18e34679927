using Xunit;

public class StartTests
{
	[Fact]
	public void the_example_runs_frames_shows_the_screen_and_quits()
	{
		GameStart.Run run = GameStart.example(GameStart.new_data_folder(), "show", "wait 1", "quit");
		Assert.Equal(0, run.ExitCode);
		Assert.Contains("-- screen at ", run.Screen);
		Assert.DoesNotContain("Exception", run.Log);
	}
}
