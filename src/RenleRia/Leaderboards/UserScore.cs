namespace RenleRia.Leaderboards
{
	/// <summary>
	/// One user's scores on a board, as get_score answers them; a value type, filled in place in
	/// arrays.
	/// </summary>
	public struct UserScore
	{
		public string user_id;
		public string user_type;
		public int score;
		public long lifetime_score;
		public int[] daily_scores;
	}
}
