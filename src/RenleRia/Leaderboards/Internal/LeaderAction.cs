/*
 * Builds and sends leaderboard requests to the "/game" route, either posting pending scores or
 * fetching scores for a list of users on one board. Callers set Action, then Users for PutScore,
 * or UsersScore and BoardType for GetScore. prep_action checks these and reports the first missing
 * one through notify_missing_argument_listeners; otherwise it wraps the action, a timestamp, the
 * active user and a score list in a "score" object in the body. The reply is unwrapped from its
 * own "score" object before being handed to the base class.
 */
using System;
using System.Collections;

namespace RenleRia.Leaderboards.Internal
{
	internal class LeaderAction : RenleRia.ApiActions.Internal.GCBaseApiRequestAction
	{		
		// Action tpes
		public enum ScoreAction
		{
			None,
			PutScore,
			GetScore,
		}

		/// <summary>
		/// Codes passed to notify_missing_argument_listeners when prep_action finds Action, Users
		/// or UsersScore unset for the chosen action.
		/// </summary>
		public const int MISSING_ACTION		= 1;
		public const int MISSING_USER		= 2;
		public const int MISSING_SCORES		= 3;
		
		// Keys for the request fields
		protected const string USER_ID_KEY			= "fb_id";
		protected const string USER_TYPE_KEY		= "user_type";
		protected const string ACTION_KEY			= "action";
		protected const string SCORES_KEY			= "scores";
		protected const string ROUTE_PATH			= "/game";
		
		// Actions
		protected const string ACTION_PUT_SCORE			= "putScore";
		protected const string ACTION_GET_SCORE			= "getScore";
		protected const string ACTION_NONE				= "none";
		
		// Score routes
		protected const string SCORE_KEY				= "score";
		protected const string SUCCESS_KEY				= "success";
		protected const string BOARD_TYPE_KEY			= "type";
		protected const string TIMESTAMP_KEY			= "timestamp";
		
		protected User[] m_users;
		protected RenleRia.Leaderboards.UserScore[] m_scores;
		
		protected ScoreAction m_action = ScoreAction.None;
		
		// Board is used when we only post the scores, for scores
		// we need to set this up
		protected int m_board_type;

		public LeaderAction ()
		{
		}

		public User[] Users
		{
			get
			{
				return m_users;
			}
			set
			{
				m_users = value;
			}
		}
		
		public RenleRia.Leaderboards.UserScore[] UsersScore
		{
			get
			{
				return m_scores;
			}
			set{
				m_scores = value;
			}
		}
		
		public ScoreAction Action
		{
			get{
				return m_action;
			}
			set{
				m_action = value;
			}
		}
		
		public int BoardType
		{
			get
			{
				return m_board_type;
			}
			set
			{
				m_board_type = value;
			}
		}
		
		protected string get_action_string()
		{
			// Maps the enum to the server's action name. None, and any other value, becomes
			// "none".
			switch(m_action)
			{
			case ScoreAction.GetScore:
				return ACTION_GET_SCORE;
			case ScoreAction.PutScore:
				return ACTION_PUT_SCORE;
			default:
				return ACTION_NONE;
			}
		}
		
		protected override void prep_action ()
		{
			// Checks run in this order and stop at the first failure, so a request with no action
			// reports MISSING_ACTION even when users and scores are also missing.
			if(m_action == ScoreAction.None)
			{
				notify_missing_argument_listeners(MISSING_ACTION);
				return;
			}

			if(m_users == null && m_action == ScoreAction.PutScore)
			{
				notify_missing_argument_listeners(MISSING_USER);
				return;
			}

			if(m_action == ScoreAction.GetScore && m_scores == null)
			{
				notify_missing_argument_listeners(MISSING_SCORES);
				return;
			}
			
			// In case the user forgets to set the route path
			m_server_url += ROUTE_PATH;
			
			// Start the root object
			Hashtable rootJson = new Hashtable();
			rootJson.Add(ACTION_KEY, get_action_string());
			rootJson.Add(TIMESTAMP_KEY, Utility.DateTimeUtils.get_epoch_utc_timestamp());
			
			// The active user comes from Leaderboards.Instance, not from the Users list.
			rootJson.Add(USER_ID_KEY, Leaderboards.Instance.ActiveUserId);
			rootJson.Add(USER_TYPE_KEY, Leaderboards.Instance.ActiveUserType);
			
			switch(m_action)
			{
			case ScoreAction.PutScore:
				// The body becomes { "score": { action, timestamp, fb_id, user_type, scores } }.
				// The board "type" is added only for GetScore.
				rootJson.Add(SCORES_KEY, build_user_put_scores());
				break;
			case ScoreAction.GetScore:
				rootJson.Add(SCORES_KEY, build_user_get_scores());
				rootJson.Add(BOARD_TYPE_KEY, m_board_type);
				break;
			}
			
			m_body.Add(SCORE_KEY, rootJson);
		}
		
		protected override void sub_callback_failure (object error, Net.GCHttpCall response)
		{
			base.sub_callback_failure(error, response);
		}

		protected override void sub_callback_success (object data, Net.GCHttpCall response)
		{
			Hashtable root = data as Hashtable;
			
			if(root == null)
			{
				// A reply that is not a Hashtable, or that lacks a "score" Hashtable, is reported
				// as a failure with a null error.
				base.sub_callback_failure(null, response);
				return;
			}
			
			// Any errors may invalide the whole request
			// Make sure that we have our scores in place before
			// calling the subclass
            if(!root.ContainsKey(SCORE_KEY))
			{
				base.sub_callback_failure(null, response);
				return;
			}
			
            root = root[SCORE_KEY] as Hashtable;
            if(root == null)
            {
				base.sub_callback_failure(null, response);
				return;
            }
			
			// Handlers further down receive only the inner "score" table.
			base.sub_callback_success(root, response);
		}
		
		/// <summary>
		/// This function builds a list of scores that may be attached to this request.
		/// This function will iterate the User list that you attached to this request
		/// and create each entry for each score (if any).
		/// 
		/// This configuration works for both board updates or score updates
		/// because the server only allow updating one board at a time.
		/// </summary>
		protected ArrayList	build_user_put_scores()
		{
			ArrayList scores = new ArrayList();
			
			if(m_users == null || m_users.Length == 0)
			{
				// A null or empty user array gives an empty list rather than an error.
				return scores;
			}
			
			for (int i = 0; i < m_users.Length; i++) 
			{
				// Null users are skipped. Each other user appends its own entries to the shared
				// list, so the result holds every user's entries in array order.
				if(m_users[i] == null)
				{
					continue;
				}
			
				m_users[i].build_server_scores(scores);
			}
			
			return scores;
		}

		/// <summary>
		/// This function builds the JSON object that will contain the list
		/// of users who the score will be retrieved.
		/// For get scores we only need to send one game board type per time.
		/// </summary>
		/// <returns>The user get scores.</returns>
		protected ArrayList	build_user_get_scores()
		{
			ArrayList scores = new ArrayList();
			
			// m_scores is non-null here because prep_action stops a GetScore without it. Each
			// UserScore yields one entry holding its user id, its user type and this request's
			// board type.
			for(int i=0;i < m_scores.Length; i++)
			{
				Hashtable score = new Hashtable();
				score.Add(USER_ID_KEY, m_scores[i].user_id);
				score.Add(USER_TYPE_KEY, m_scores[i].user_type);
				score.Add(BOARD_TYPE_KEY, m_board_type);

				scores.Add(score);
			}
		
			return scores;
		}
	}
}
