/*
 * Keeps a leaderboard's pending scores, each tagged with a local id and a UTC timestamp, along
 * with running aggregate and lifetime totals. add_score queues a score and adds it to the
 * aggregate. send_score_list copies every pending score into a caller's request list without
 * removing any, and remove_score drops one by id, restarting the id counter once none remain.
 * save_board and load_board turn the totals and pending scores into a Hashtable and back, while
 * set_aggregate_score and set_lifetime_score take a base value and by default add the pending
 * scores on top. One lock object guards the pending-score dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace RenleRia.Leaderboards.Internal
{
	/// <summary>
	/// Boards are the internal container of all the scores and it is also
	/// in charge of sending and updating the scores, computing the aggregate
	/// (total of scores not yet confirmed by the server) and transforming it
	/// into a loadable and savable Hashtable object (NGUI).
	/// </summary>
	public class Board
	{
		/// <summary>
		/// One pending score: its value, the id handed out by add_score, and the epoch UTC time it
		/// was added.
		/// </summary>
		private struct score_object
		{
			public int score;
			public int score_id;
			public double score_ts;
		}

		// JSON keys
		private const string SCORE_KEY					= "score";
		private const string SCORE_ID_KEY				= "score_id";
		private const string USER_ID_KEY				= "fb_id";
		private const string USER_TYPE_KEY				= "user_type";
		private const string BOARD_TYPE_KEY				= "type";
		
		/// <summary>
		/// Returned by add_score in place of an id when a score is rejected. Real ids start at 0,
		/// so -1 never collides with one.
		/// </summary>
		private const int INVALID_SCORE					= -1;
		
		private const string LIFETIME_SCORE_KEY			= "lifetime";
		private const string AGGREGATE_SCORE_KEY		= "aggregate";
		private const string NEXT_SCORE_ID_KEY			= "next_score_id";
		private const string SCORES_KEY					= "scores";
		private const string SCORE_TIMESTAMP_KEY		= "score_ts";
		
		/// <summary>
		/// Changed only by load_board and set_lifetime_score; add_score does not add to it.
		/// </summary>
		private long m_lifetime_score;
		private int m_aggregate_score;
		/// <summary>
		/// The next id add_score hands out. It rises by one per score and returns to 0 when
		/// remove_score empties the table.
		/// </summary>
		private int m_next_score_id;
		
		private double m_last_score_update;
		
		// This table holds the map between the score ids and the scores
		// It is assigned by the server back when we request the uploading of
		// the score.
		private Dictionary<int, score_object> m_scores = new Dictionary<int, score_object>();
		
		// Thread safety lock for the dictionary
		private object m_scores_lock = new object();
		
		// We also keep the list to how the boards are separtated and initialized
		private int m_board_type = 1;
		/// <summary>
		/// No method here fills this list. DailyScores hands out this same instance, so callers'
		/// changes show in the board.
		/// </summary>
		private List<int> m_daily_scores = new List<int>();
		
		public Board (int board_type)
		{
			m_board_type = board_type;
		}

		public long LifetimeScore
		{
			get
			{
				return m_lifetime_score;
			}
		}
		
		/// <summary>
		/// This property will return the current total in the score container
		/// it should be a total of how many points this board executed since last
		/// server confirmation.
		/// </summary>
		/// <value>The score aggregate.</value>
		public int ScoreAggregate
		{
			get
			{
				return m_aggregate_score;
			}
		}
		
		/// <summary>
		/// The board type is a int value defined by the leaderboard enum.
		/// </summary>
		/// <value>The type of the board.</value>
		public int BoardType
		{
			get
			{
				return m_board_type;
			}
		}
		
		/// <summary>
		/// When dealing with the last update of the board, if this value is 0 we
		/// do not have permission to post this score. Otherwise we have a valid
		/// value and we are allowed to post the score. This value can also be used
		/// to determin the latest time stamp of the server.
		/// This value is updated with each request that we place.
		/// </summary>
		/// <value>The last update.</value>
		public double LastUpdate{
			get
			{
				return m_last_score_update;
			}
			set{
				m_last_score_update = value;
			}
		}
		
		public List<int> DailyScores
		{
			get
			{
				return m_daily_scores;
			}
		}

		public bool HasScoreToPost
		{
			get
			{
				// True while any score added by add_score has not yet been removed by
				// remove_score.
				return m_scores.Count != 0;
			}
		}
		
		public int add_score(int in_score)
		{
			// The server only keeps scores, negative scores are always
			// discared
			if(in_score < 0)
			{
				// Negative input returns -1 and leaves the pending table and aggregate untouched.
				// Zero is accepted.
				return Board.INVALID_SCORE;
			}
			
			double score_ts = Utility.DateTimeUtils.get_epoch_utc_timestamp_double();
			
			score_object object_to_add = new score_object();
			object_to_add.score = in_score;
			object_to_add.score_ts = score_ts;

			lock(m_scores_lock)
			{
				// Id assignment, insertion and the aggregate update happen under one lock, so
				// concurrent callers get distinct ids. For example, three calls on an empty board
				// yield ids 0, 1 and 2, and the aggregate grows by their three scores.
				object_to_add.score_id = m_next_score_id++;
				m_scores.Add(object_to_add.score_id, object_to_add);
				
				// Add the new score to the aggregate
				m_aggregate_score += in_score;
			}
			
			return object_to_add.score_id;
		}
		
		/// <summary>
		/// Removes the score object from the list of confirmed scores.
		/// The function also resets the score id if the container is
		/// clear, preventing the scores to increase and create an eventual
		/// overflow.
		/// </summary>
		/// <param name="score_id">Score identifier.</param>
		public void remove_score(int score_id)
		{
			lock(m_scores_lock)
			{
				// Removing an unknown id does nothing. The aggregate is never reduced here.
				m_scores.Remove(score_id);
				
				// Reset the score id, but only for safety
				// in case we have score ids being added while this runs
				// this prolly will never happens.
				if(m_scores.Count == 0)
				{
					// With the table empty no id is in use, so restarting at 0 cannot collide with
					// a pending score.
					m_next_score_id = 0;
				}
			}
		}
		
		/// <summary>
		/// This functinoality is only for saving the board itself,
		/// the idea is when you quit the game and reopen it, the leaderboards
		/// is already loaded.
		/// </summary>
		/// <returns>The board.</returns>
		public Hashtable save_board()
		{
			Hashtable board = new Hashtable();
			
			// Create scores
			Hashtable scores = new Hashtable();
			// Scores are stored under sequential indexes 0, 1, 2 in enumeration order, not under
			// their ids. Each entry carries its own score_id instead.
			int idx = 0;
			
			// Save the static stuff
			// Save the score objects
			// Iterate the conainer
			lock(m_scores_lock)
			{
				foreach(KeyValuePair<int, score_object> score_item in m_scores)
				{
					Hashtable score = new Hashtable();
					
                    score.Add(SCORE_KEY, score_item.Value.score);
                    score.Add(SCORE_ID_KEY, score_item.Value.score_id);
                    score.Add(SCORE_TIMESTAMP_KEY, score_item.Value.score_ts);
					
                    scores.Add(idx++, score);
				}
			}
			
            // These field names are exactly the ones load_board requires, so the output loads
            // back.
            board.Add(BOARD_TYPE_KEY, m_board_type);
			
            board.Add(AGGREGATE_SCORE_KEY, m_aggregate_score);
            board.Add(LIFETIME_SCORE_KEY, m_lifetime_score);
            board.Add(NEXT_SCORE_ID_KEY, m_next_score_id);
			
            board.Add(SCORES_KEY, scores);
			
			
			return board;
		}
		
		/// <summary>
		/// This function assumes it will receive a valid HashTable, if any of the R
		/// required keys are not found, the operation fails and the function will return
		/// False. 
		/// 
		/// Because this board does not allow to save players id, the user will have to set it after
		/// the loenboard is loaded.
		/// </summary>
		/// <returns><c>true</c>, if board was loaded, <c>false</c> otherwise.</returns>
		/// <param name="board">The table, Must be a Hashtable, any other object will fail.</param>
		public bool load_board(Hashtable board)
		{
			
			// All four totals must be present. The "scores" table is optional.
			if(board == null 
               || !board.ContainsKey(BOARD_TYPE_KEY)
               || !board.ContainsKey(AGGREGATE_SCORE_KEY)
               || !board.ContainsKey(LIFETIME_SCORE_KEY)
               || !board.ContainsKey(NEXT_SCORE_ID_KEY))
			{
				return false;
			}

			// Try to parse out the main values
			// If any of the try parse fails the method will return
			// to prevent invalid operations.
			try
			{
                // Values go through ToString and then Parse, so both numbers and numeric strings
                // are accepted, such as 1500 or "1500". A parse failure returns false, but fields
                // parsed before it keep their new values.
                m_lifetime_score = long.Parse(board[LIFETIME_SCORE_KEY].ToString());
                m_board_type = int.Parse(board[BOARD_TYPE_KEY].ToString());
                m_aggregate_score = int.Parse(board[AGGREGATE_SCORE_KEY].ToString());
                m_next_score_id = int.Parse(board[NEXT_SCORE_ID_KEY].ToString());
			}catch(Exception){
				return false;
			}

			// Scores are optionals, so we don't do any type fo strict check on allowing
			// the operation to continue.
            if(board.ContainsKey(SCORES_KEY))
			{
                Hashtable scores = board[SCORES_KEY] as Hashtable;
				
				foreach(DictionaryEntry scrs in scores)
				{
					// Malformed entries are skipped one at a time rather than failing the whole
					// load. The index keys written by save_board are ignored in favour of each
					// entry's stored score_id.
					Hashtable member = scrs.Value as Hashtable;
					if(member == null)
					{
						continue;
					}

                    if(!member.ContainsKey(SCORE_KEY) || !member.ContainsKey(SCORE_ID_KEY) || !member.ContainsKey(SCORE_TIMESTAMP_KEY))
					{
						continue;
					}

					score_object new_score = new score_object();
					try
					{
                        new_score.score = int.Parse(member[SCORE_KEY].ToString());
                        new_score.score_id = int.Parse(member[SCORE_ID_KEY].ToString());
                        new_score.score_ts = double.Parse(member[SCORE_TIMESTAMP_KEY].ToString());
					}catch(Exception){
						continue;
					}
					
					// Loaded scores join any that are already pending.
					m_scores.Add(new_score.score_id, new_score);
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// This function will add a hashtable object per score entry, so we can so a batch request
		/// and not a per entry request (this will cause a ^2 server load in the worst case).
		/// </summary>
		/// <param name="user_id">The user id object in which this scores will be attached to when the request goes out.</param>
		/// <param name="user_type">The type of the user id, this must be the same for all scores in this user.</param>
		/// <param name="scores">Scores to attached too.</param>
		public void send_score_list(string user_id, string user_type, ArrayList scores)
		{
			lock(m_scores_lock)
			{
				// Every pending score becomes one entry tagged with the same user id, user type
				// and board type, so two pending scores add two Hashtables to the caller's list.
				// The scores stay pending afterwards.
				foreach(KeyValuePair<int, score_object> score_item in m_scores)
				{
					Hashtable score = new Hashtable();
					
                    score.Add(USER_ID_KEY, user_id);
                    score.Add(USER_TYPE_KEY, user_type);
                    score.Add(BOARD_TYPE_KEY, m_board_type);
                    score.Add(SCORE_KEY, score_item.Value.score);
                    score.Add(SCORE_ID_KEY, score_item.Value.score_id);
                    score.Add(SCORE_TIMESTAMP_KEY, score_item.Value.score_ts);
					
					scores.Add(score);
				}
			}
		}
		
		public bool set_aggregate_score(int in_score, bool add_scores = true)
		{
			if(in_score < 0)
			{
				return false;
			}
			
			// The base value replaces the current aggregate, and with add_scores the pending
			// scores are added on top; for example, 100 with pending 5 and 7 gives 112. A negative
			// base returns false and changes nothing.
			m_aggregate_score = in_score;
			
			if(add_scores)
			{
				lock(m_scores_lock)
				{
					foreach(KeyValuePair<int, score_object> score_item in m_scores)
					{
						m_aggregate_score += score_item.Value.score;
					}
				}
			}
			
			return true;
		}
		
		
		public bool set_lifetime_score(long in_score, bool add_scores = true)
		{
			if(in_score < 0)
			{
				return false;
			}
			
			// Applies the same rule as set_aggregate_score to the lifetime total.
			m_lifetime_score = in_score;
			
			if(add_scores)
			{
				lock(m_scores_lock)
				{
					foreach(KeyValuePair<int, score_object> score_item in m_scores)
					{
						m_lifetime_score += score_item.Value.score;
					}
				}
			}
			
			return true;
		}
	}

}
