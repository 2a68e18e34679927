/// <summary>
/// Game ids compared with PuzzleMain.CurrentGame.
/// </summary>
public static class GameId
{
	public const PuzzleMain.CurrentGameType SONG = PuzzleMain.CurrentGameType.Songz;
}
