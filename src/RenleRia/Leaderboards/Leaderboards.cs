using UnityEngine;
using System;
using System.Collections.Generic;
using RenleRia.Leaderboards.Internal;
using RenleRia.Utility;
using RenleRia.File;
using RenleRia.Errors;
using RenleRia.ApiActions.Internal;

namespace RenleRia.Leaderboards
{
    //*********************************************************************
    //*********************************************************************
    public sealed class Leaderboards
    {
        /// <summary>
        /// Key of the top-level table in the saved file that holds the users table and the active
        /// user.
        /// </summary>
        private const string LEADERBOARD_KEY = "leaderboard_key";
        private const string USERS_KEY = "users";
        private const string ACTIVE_USER_KEY = "active_user";
        private const string ACTION_GET = "getScore";
        private const string ACTION_POST = "putScore";

        private const string ACTION_KEY = "action";
        private const string TIMESTAMP_KEY = "timestamp";
        
        private const string USER_ID_KEY = "fb_id";
        private const string USER_TYPE_KEY = "user_type";
        private const string GAME_PATH = "/game";
        private const string SCORES_KEY = "scores";
        private const string SCORE_KEY = "score";
        private const string SCORE_DATA_KEY = "score_data";
        private const string SCORE_ROLLING_KEY = "rolling";
        private const string SCORE_LIFETIME_KEY = "lifetime";
        private const string SCORE_DAILY_KEY = "daily";
        private const string SUCCESS_KEY = "success";
        private const string BOARD_TYPE_KEY = "type";

        private const string DEFAULT_USER_TYPE = "fb";

        private const string SCORE_ID_KEY = "score_id";
        private const string SCORE_TYPE_KEY = "score_type";
        private const string POST_SCORE_INTERVAL = "Leader.PostScoreInterval";
        private const string UPDATE_BOARD_INTERVAL = "Leader.BoardUpdateInterval";
        private const string SUCCESS_TRUE = "1";
        private const string SUCCESS_FALSE = "0";

        private const string SUCCESS_TRUE_BUT_REMOVE = "-1";
        public const string SCORES_UPDATED = "Leader.ScoresUpdate";

        ///
        /// \enum ScoreTypes
        /// Takes the four different score types:  All, Rolling, Lifetime, and Daily
        private enum ScoreTypes
        {
            All = 0,
            Rolling,
            Lifetime,
            Daily
        };

        /// <summary>
        /// Null until set_active_user or load_leaderboards picks a user; post_score refuses scores
        /// while it is null.
        /// </summary>
        private User m_active_user = null;

        /// <summary>
        /// True while a putScore request is in flight, so run_update never starts a second post
        /// before the first one's listener clears it.
        /// </summary>
        private bool m_running_post = false;
        /// <summary>
        /// Epoch seconds of the last post or fetch. Both start at construction time, so the first
        /// post waits a full interval rather than firing on the first update.
        /// </summary>
        private double m_last_posted = 0;
        private double m_last_fetched = 0;
        /// <summary>
        /// Set whenever local scores or fetched boards change; save_leaderboards writes only while
        /// this is true.
        /// </summary>
        private bool m_dirty = false;
        private string m_leaderboard_file = "renleria_leaderboards.json";

        private Dictionary<string, User> m_users_list = new Dictionary<string, User>();
        /// <summary>
        /// Defaults in seconds, replaced by server settings when those parse as integers.
        /// </summary>
        private int m_posting_interval_sec = 60;
        private int m_getting_interval_sec = 90;

        public Leaderboards()
        {
            m_last_posted = DateTimeUtils.get_epoch_utc_timestamp_double();
            m_last_fetched = DateTimeUtils.get_epoch_utc_timestamp_double();
        }

        //*********************************************************************
        // Singleton setup
        // Access the board only through this public static variable
        static private Leaderboards s_instance = null;
        // used to lock down our singleton access
        static private object s_instance_lock = new object();
        /// 
        /// \brief Singleton Implementation
        /// Access all leaderboards routines through this singleton.
        static public Leaderboards Instance
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each building an instance.
            get
            {
                if (s_instance == null)
                {
                    lock (s_instance_lock)
                    {
                        if (s_instance == null)
                            s_instance = new Leaderboards();
                    }
                }
                return s_instance;
            }
        }

        //*********************************************************************
        public string ActiveUserId
        {
            get
            {
                if (m_active_user != null)
                    return m_active_user.UserId;
                return string.Empty;
            }
        }

        //*********************************************************************
        public string ActiveUserType
        {
            get
            {
                if (m_active_user != null)
                    return m_active_user.UserType;
                return DEFAULT_USER_TYPE;
            }
        }

        //*********************************************************************
        /// \property LeaderboardFile
        /// \brief specify the filename where leaderboard information is 
        /// to be saved or read from.
        /// The file is saved or read using the save_leaderboards() or load_leaderboards()
        /// method.  The filename is relative to the persistentDataPath as provided
        /// by Unity.
        /// \sa load_leaderboards(), save_leaderboards()
        public string LeaderboardFile
        {
            get
            {
                return m_leaderboard_file;
            }
            set
            {
                // A null or empty name is ignored, so the file name is never blank.
                if (string.IsNullOrEmpty(value) == true)
                    return;
                m_leaderboard_file = value;
            }
        }


        //*********************************************************************
        /// 
        /// \brief Load leaderboard settings from the Aurora server.  Called by the Manager
        /// and does not need to be called by anyone else. 
        /// Going to create two keys that we're going to watch for.  We'll get the
        /// intervals from the server's settings and if the settings change, we'll 
        /// be notified here automatically.  We only use the server settings to
        /// limit the numbers of calls, and no other purpose.  The Aurora server
        /// should not be used for any other purpose for the Leaderboards services.
        public void load_server_settings()
        {
            // The initial values are read once here, and the observers below keep them current
            // when the server settings change later.
            ServerSettings settings = Manager.Instance.ServerSettings;
            object value = settings.get_setting(POST_SCORE_INTERVAL);
            int result = 0;

            if (value != null && Int32.TryParse(value.ToString(),out result) == true)
                m_posting_interval_sec = result;
            
            value = settings.get_setting(UPDATE_BOARD_INTERVAL);
            if (value != null && Int32.TryParse(value.ToString(),out result) == true)
                m_getting_interval_sec = result;

            KVOCentral.add_observer(settings, POST_SCORE_INTERVAL, KVOCentral.NotificationTypes.DidChange, settings_changed);
            KVOCentral.add_observer(settings, UPDATE_BOARD_INTERVAL, KVOCentral.NotificationTypes.DidChange, settings_changed);
        }

        //*********************************************************************
        /// 
        /// \brief Notification that the setting values have changed.
        private void settings_changed(string key, object value)
        {
            int result = 0;

            // A null value, or one that does not parse, leaves the interval as it was.
            if (value == null || Int32.TryParse(value.ToString(),out result) == false)
                return;

            if (key == POST_SCORE_INTERVAL)
                m_posting_interval_sec = result;

            if (key == UPDATE_BOARD_INTERVAL)
                m_getting_interval_sec = result;
        }

        //*********************************************************************
        /// 
        /// \brief Locate a user in our list of users
        private User find_user(string user_id, string user_type)
        {
            // Users are keyed as "id:type", the same form UserHashKey and save_leaderboards
            // produce. For example, id "123" and type "fb" give "123:fb".
            string user_key = user_id + ":" + user_type;
            User result = null;
            
            foreach(KeyValuePair<string,User> entry in m_users_list)
            {
                if (entry.Key.ToString() == user_key)
                {
                    result = entry.Value;
                    break;
                }
            }
            return result;
        }

        //*********************************************************************
        /// 
        /// \brief Sets the active user, and if necessary, creates a new user in
        /// our list.
        public void set_active_user(string user_id, string user_type = DEFAULT_USER_TYPE)
        {
            // check if user exists in our list
            m_active_user = find_user(user_id, user_type);
            
            if (m_active_user == null)
            {
                string user_key = user_id + ":" + user_type;

                m_active_user = new User();
                m_active_user.UserId = user_id;
                m_active_user.UserType = user_type;
                m_users_list.Add(user_key, m_active_user);
            }
        }

        //*********************************************************************
        public void clear_active_user()
        {
            m_active_user = null;
        }

        //*********************************************************************
        /// 
        /// \brief How many users do we have to return that have scores to post.
        private int num_users_to_put()
        {
            int count = 0;

            // do we actually have any scores to post?
            foreach (KeyValuePair<string,User> user in m_users_list)
            {
                if (user.Value.HasScoreToPost == true)
                    count++;
            }
            return count;
        }

        //*********************************************************************
        /// 
        /// \brief Fill the user list with the users that have scores to post.
        private int fill_user_list_for_post(User[] users)
        {
            int index = 0;
            int length = users.Length;

            // do we actually have any scores to post?
            foreach (KeyValuePair<string,User> user in m_users_list)
            {
                if (user.Value.HasScoreToPost == true)
                {
                    users[index] = user.Value;
                    index++;
                }
                // Stops once the array is full, so a user list that grew after sizing cannot write
                // past the end.
                if (length == index)
                    return index;
            }
            return index;
        }

        //*********************************************************************
        /// 
        /// \brief Run an update on our timers.
        /// \details This is an internal method.  It's invoked by the RenleRia.Manager
        /// and is designed to notify the leaderboards to save scores and get scores
        /// at regular intervals.  There is no need to write this code into your
        /// game.
        public void run_update()
        {
            // Both timers compare against the same sample of the clock, taken once per call.
            double current = DateTimeUtils.get_epoch_utc_timestamp_double();
            
            // Is it time to post scores?
            if (m_posting_interval_sec + m_last_posted < current && m_running_post == false)
            {
                // The stamp is taken before sending, so a post that fails still waits a full
                // interval before the next try.
                m_last_posted = DateTimeUtils.get_epoch_utc_timestamp_double();
                send_post_scores();
            }

            // Is it time to get scores?
            if (m_getting_interval_sec + m_last_fetched < current && m_users_list.Count != 0)
            {
                m_last_fetched = DateTimeUtils.get_epoch_utc_timestamp_double();

                // UserScore is assigned field by field on array elements, which only works in
                // place when it is a value type. The array must hold exactly one element per user.
                UserScore[] users = new UserScore[m_users_list.Count];
                int index = 0;
                foreach (KeyValuePair<string,Internal.User> user in m_users_list)
                {
                    users[index].user_id = user.Value.UserId;
                    users[index].user_type = user.Value.UserType;
                    index++;
                }

                // go get the scores for the boards
                send_get_scores(users, 0, null);
            }
        }

        //*********************************************************************
        public bool post_score(int score, int board_type)
        {
            // check if we have an active user
            if (m_active_user == null)
                return false;

            // disable the main board since it is a tallying board, and
            // only has rolling and lifetime boards.
            if (board_type == (int)ScoreTypes.All)
                return false;
            
            
            Internal.Board board = m_active_user.get_board(board_type);
            board.add_score(score);
            // The score stays only in memory until save_leaderboards runs, and it is sent on the
            // next post cycle.
            m_dirty = true;
            
            return true;
        }

        //*********************************************************************
        /// 
        /// \brief This method is invoked to get the current score
        /// from the server.  
        /// 
        /// \param callback A callback to invoke when the information has returned
        /// information corresponding to the ScoreStruct contained within the leaderboards.
        /// Please use C# Delegates for the callback function. Size of the result struct will 
        /// be the same size as the request struct.
        ///
        /// \param board_type The board whose scores are requested.
        ///
        /// \param request The user ids you wish to retrieve.
        ///
        /// \param skip_cache Use cache or ask server.
		public void get_score(
            System.Action<UserScore[], GCErrorCodes> callback, 
            int board_type,
            UserScore[] users,
			bool skip_cache = false)
        {
            // The callback is invoked with a null users array if users is null, so it must accept
            // null.
            if (users == null || users.Length == 0)
            {
                callback(users, GCErrorCodes.NullOrEmptyParameter);
                return;
            }

			bool makeCall = false;
			
			// do we need to ask the server?
			if (skip_cache == false)
			{
				// Cached values are filled in place. A user with no local record gets -1 and
				// forces a server call for the whole request.
				for (int index = 0; index < users.Length; index++)
	            {
					User user = find_user(users[index].user_id, users[index].user_type);
					if (user != null)
					{
						Internal.Board board = user.get_board(board_type);
						users [index].score = board.ScoreAggregate;
					}
					else
					{
						users[index].score = -1;
						makeCall = true;
					}
				}

				if (makeCall == false)
				{
		            callback(users, GCErrorCodes.NoErr);
					return;
				}
			}

            // The callback runs later from the action's listeners, not during this call.
            send_get_scores(users, board_type, callback);
        }

        //*********************************************************************
        /// 
        /// \brief Internal method to load the leaderboard json from disk.
        /// Please see property:  LeaderboardFile
        public void load_leaderboards()
        {
            GCJsonFile loader = new GCJsonFile();
            
            // A missing or unreadable file sets m_dirty, so the next save writes a fresh file.
            if (loader.load_file(UnityEngine.Application.persistentDataPath + Manager.system_dir_seperator() + m_leaderboard_file, true, Manager.Instance.EKey) == false)
            {
                m_dirty = true;
                return;
            }

            System.Collections.Hashtable root = loader.get_setting(LEADERBOARD_KEY, null) as System.Collections.Hashtable;
            
            if (root == null)
                return;

            if (root.ContainsKey(USERS_KEY))
            {
                System.Collections.Hashtable users = root[USERS_KEY] as System.Collections.Hashtable;

                if (users != null)
                {
                    // iterate thru the list of users
                    foreach (System.Collections.DictionaryEntry entry in users)
                    {
                        Internal.User user = new Internal.User();
                        // The entry key is the "id:type" string, which load_user splits back into
                        // id and type.
                        user.load_user(entry.Key.ToString(), entry.Value as System.Collections.Hashtable);
                        // Add throws on a key that is already present, so loading twice without
                        // clearing the list throws.
                        m_users_list.Add(user.UserHashKey, user);
                    }
                }
            }
            
            // check for an active user
            if (root.ContainsKey(ACTIVE_USER_KEY))
            {
                string active_user_key = root[ACTIVE_USER_KEY] as string;
                if (active_user_key == null)
                    return;
                // The saved active user is restored only when that user was also saved in the
                // users table.
                if (m_users_list.ContainsKey(active_user_key))
                    m_active_user = m_users_list[active_user_key];
                
            }
        }

        //*********************************************************************
        /// 
        /// \brief Internal method to save the leaderboard json to disk
        /// Please see the property:  LeaderboardFile
        public bool save_leaderboards()
        {
            if (m_dirty == false)
                return true;

            System.Collections.Hashtable leaderboard = new System.Collections.Hashtable();

            // Save the active user
            if (m_active_user != null)
                leaderboard.Add(ACTIVE_USER_KEY, m_active_user.UserId + ":" + m_active_user.UserType);
            
            // Save the users into the user hashtable
            System.Collections.Hashtable users = new System.Collections.Hashtable();

            foreach(KeyValuePair<string,Internal.User> user in m_users_list)
                user.Value.save_user(users);
            
            // check to see if we have any users
            if (users.Count != 0)
                // store the users now
                leaderboard.Add(USERS_KEY, users);

            GCJsonFile saver = new GCJsonFile();
            saver.set_setting(LEADERBOARD_KEY, leaderboard);
            
            // m_dirty stays true on failure, so the next call tries the save again.
            if (saver.save_file_as(UnityEngine.Application.persistentDataPath + Manager.system_dir_seperator() + m_leaderboard_file, true, Manager.Instance.EKey, true) == false)
                return false;
            
            m_dirty = false;
            return true;
        }

        //*********************************************************************
        /// 
        /// \brief Invoke the getScore API call from the server.
        /// This will allow the boards to get all information as well as
        /// update out friends lists with their own scores.
        private void send_get_scores(
            UserScore[] users, 
            int in_board_type,
            System.Action<UserScore[], GCErrorCodes> callback)
        {
            LeaderAction action = new LeaderAction();
            action.Action = LeaderAction.ScoreAction.GetScore;
            action.UsersScore = users;
            action.BoardType = in_board_type;
            action.add_success_listener ((GCBaseAction obj, System.Object data) =>
            {
                // A successful fetch resets the fetch timer even when the caller requested it
                // directly.
                m_last_fetched = DateTimeUtils.get_epoch_utc_timestamp_double();
                System.Collections.Hashtable root = data as System.Collections.Hashtable;
                int board_type = 0;
                if (root == null)
                {
                    if (callback != null)
                        callback(users, GCErrorCodes.ObjectNotHashtable);
                    return;
                }
                
                if (root.ContainsKey(SCORES_KEY) == false)
                {
                    if (callback != null)
                        callback(users, GCErrorCodes.MalformedJSON);
                    return;
                }
                
                if (root.ContainsKey(BOARD_TYPE_KEY) == false)
                {
                    if (callback != null)
                        callback(users, GCErrorCodes.MalformedJSON);
                    return;
                }
                
                try
                {
                    // An unparsable board type is reported to the caller as malformed JSON.
                    board_type = Int32.Parse(root[BOARD_TYPE_KEY].ToString());
                }
                catch(Exception)
                {
                    if (callback != null)
                        callback(users, GCErrorCodes.MalformedJSON);
                    return;
                }
                
                System.Collections.ArrayList scores = root[SCORES_KEY] as System.Collections.ArrayList;
                
                if (scores == null)
                {
                    if (callback != null)
                        callback(users, GCErrorCodes.MalformedJSON);
                    return;
                }
                
                for (int i = 0; i < scores.Count; i++)
                {
                    System.Collections.Hashtable r = scores[i] as System.Collections.Hashtable;
                    
                    if  (r == null)
                        continue;
                    
                    if (r.ContainsKey(USER_ID_KEY) == false || r.ContainsKey(USER_TYPE_KEY) == false || r.ContainsKey(SCORE_DATA_KEY) == false )
                        continue;
                    
                    System.Collections.ArrayList score_list = r[SCORE_DATA_KEY] as System.Collections.ArrayList;
                    if (score_list == null)
                        continue;
                    
                    // Lets grab the user we care about
                    string inner_user_id = r[USER_ID_KEY] as string;
                    string inner_user_type = r[USER_TYPE_KEY] as string;
                    
                    // check if we had an error
                    if (r.ContainsKey(SUCCESS_KEY) == false)
                        continue;
                    
                    // we had an error, so skip it
                    string success = r[SUCCESS_KEY].ToString().ToLower();
                    // A missing success flag or a value of "false" or "0" skips that entry, while
                    // other values count as success.
                    if (success == "false" || success == "0")
                        continue;
                    
                    User inner_user = find_user(inner_user_id, inner_user_type);
                    if (inner_user == null)
                    {
                        // Users seen in a response but not known locally are added, so later
                        // fetches include them too.
                        inner_user = new Internal.User();
                        inner_user.UserId = inner_user_id;
                        inner_user.UserType = inner_user_type;
                        m_users_list.Add(inner_user_id + ":" + inner_user_type, inner_user);
                    }
                    
                    // we got a score back, so update and store it
                    foreach (System.Collections.Hashtable score_entry in score_list)
                    {
                        if (score_entry.ContainsKey(SCORE_TYPE_KEY) == false)
                            continue;
                        
                        int type = 0;
                        if (Int32.TryParse(score_entry[SCORE_TYPE_KEY] as string, out type) == false)
                            continue;
                        
                        try
                        {
                            Internal.Board board = inner_user.get_board(type);
                            
                            if (score_entry.ContainsKey(SCORE_ROLLING_KEY))
                                board.set_aggregate_score(Int32.Parse(score_entry[SCORE_ROLLING_KEY].ToString()), true);
                            
                            if (score_entry.ContainsKey(SCORE_LIFETIME_KEY))
                                board.set_lifetime_score(Int64.Parse(score_entry[SCORE_LIFETIME_KEY].ToString()), true);
                            
                            if (score_entry.ContainsKey(SCORE_DAILY_KEY))
                            {
                                // The fetched daily scores replace the board's list.
                                List<int> scores_buffer = board.DailyScores;
                                System.Collections.ArrayList daily_scores = score_entry[SCORE_DAILY_KEY] as System.Collections.ArrayList;
                                // This continue skips to the next score type, which also skips the
                                // rest of this entry.
                                if (daily_scores == null)
                                    continue;
                                
                                scores_buffer.Clear();
                                for (int di = 0; di < daily_scores.Count; di++)
                                {
                                    string ds = daily_scores[di] as string;
                                    
                                    if (string.IsNullOrEmpty(ds) == true)
                                    {
                                        scores_buffer.Add(0);
                                        continue;
                                    }
                                    // A bad number throws and the catch below drops the rest of
                                    // this score type's update.
                                    int daily_score = Int32.Parse(ds);
                                    scores_buffer.Add(daily_score);
                                }
                            }
                        }
                        catch (Exception) {}
                    }
                }
                
                // If we don't have a callback, then we'll just broadcast
                // the update
                if (callback == null)
                {
                    // A fetch without a callback, such as the timed one, reports through the
                    // SCORES_UPDATED broadcast with the requested array.
                    m_dirty = true;
                    KVOCentral.broadcast_message(this, SCORES_UPDATED, users);
                    return;
                }
                
                // If we do have a callback, finalize the updates and
                // send a callback
                for (int i = 0; i < users.Length; i++)
                {
                    User user = find_user(users[i].user_id, users[i].user_type);
                    
                    // This is just in case, but we shouldn't see it
                    if (user == null)
                    {
                        users[i].score = -1;
                        users[i].lifetime_score = -1;
                        users[i].daily_scores = null;
                    }
                    else
                    {
                        Internal.Board board = user.get_board(board_type);
                        
                        users[i].score = board.ScoreAggregate;
                        users[i].lifetime_score = board.LifetimeScore;
                        List<int> scores_buffer = board.DailyScores;
                        
                        // The daily scores are copied into a new array, so later changes to the
                        // board's list don't reach the caller's result.
                        users[i].daily_scores = new int[scores_buffer.Count];
                        for (int j = 0; j < scores_buffer.Count; j++)
                        {
                            users[i].daily_scores[j] = scores_buffer[j];
                        }
                    }
                }
                
                m_dirty = true;
                callback(users, GCErrorCodes.NoErr);
            }
            );
            
            action.add_failure_listener (
                (GCBaseAction obj, System.Object data) => 
            {
                // A failure payload that is not an error code is reported as ObjectNotErrorCode.
                if ((data is GCErrorCodes) == false)
                {
                    if (callback != null)
                        callback(users, GCErrorCodes.ObjectNotErrorCode);
                    return;
                }
                
                if (callback != null)
                    callback(users, (GCErrorCodes)data);
            });
            
            action.run_action();
        }

        //*********************************************************************
        /// 
        /// \brief Invoke the putScore API call from the server.
        /// This will allow to post scores to the server.  The scores that are
        /// being posted are stored on the CLIENT device and sent back
        private void send_post_scores()
        {
            LeaderAction action = new LeaderAction();
            action.Action = LeaderAction.ScoreAction.PutScore;
            // The count is taken first so the array is sized exactly. The loop below fills it from
            // the same list, which must not change between the two steps.
            int user_count = num_users_to_put();
            
            if (user_count == 0)
                return;
            
            User[] users_to_post = new User[user_count];
            int count = 0;
            foreach (KeyValuePair<string,User> user in m_users_list)
            {
                if (user.Value.HasScoreToPost == false)
                    continue;

                users_to_post[count] = user.Value;
                count++;
            }

            action.Users = users_to_post;

            // m_running_post is cleared on every exit of both listeners. Without that, run_update
            // would never post again.
            m_last_posted = DateTimeUtils.get_epoch_utc_timestamp_double();
            m_running_post = true;

            action.add_success_listener ( (GCBaseAction obj, System.Object data) =>
            {                    
                m_last_posted = DateTimeUtils.get_epoch_utc_timestamp_double();

                System.Collections.Hashtable root = data as System.Collections.Hashtable;
                
                if (root == null)
                {
                    m_running_post = false;
                    return;
                }
                
                if (root.ContainsKey(SCORES_KEY) == false)
                {
                    m_running_post = false;
                    return;
                }
                
                System.Collections.ArrayList scores_list = root[SCORES_KEY] as System.Collections.ArrayList;
                if (scores_list == null)
                {
                    //error
                    m_running_post = false;
                    return;
                }
                
                for (int i = 0; i < scores_list.Count; i++)
                {
                    System.Collections.Hashtable r = scores_list[i] as System.Collections.Hashtable;
                    if (r == null)
                        continue;
                    
                    if (r.ContainsKey(USER_ID_KEY) == false || r.ContainsKey(USER_TYPE_KEY) == false || r.ContainsKey(SCORE_ID_KEY) == false || r.ContainsKey(BOARD_TYPE_KEY) == false || r.ContainsKey(SUCCESS_KEY) == false)
                        continue;
                    
                    // something didn't post correctly
                    if (r[SUCCESS_KEY] as string == SUCCESS_FALSE)
                        continue;
                    
                    // As far as we know, the score was posted, so we
                    // remove the local copy of the score
                    string user_id = r[USER_ID_KEY] as string;
                    string user_type = r[USER_TYPE_KEY] as string;
                    int score_id = 0;
                    int board_type = 0;
                    
                    try{
                        score_id = Int32.Parse(r[SCORE_ID_KEY].ToString());
                        board_type = Int32.Parse(r[BOARD_TYPE_KEY].ToString());
                    }
                    catch( Exception ) { continue; }
                    
                    User user = find_user(user_id, user_type);
                    
                    // user doesn't exist, skip the removal
                    if (user == null) continue;
                    
                    Internal.Board board = user.get_board(board_type);
                    // A removed score won't be sent again, and m_dirty below makes sure the
                    // removal gets saved.
                    board.remove_score(score_id);
                }

                m_running_post = false;
                m_dirty = true;
            });

            action.add_failure_listener ( (GCBaseAction obj, System.Object data) => 
            {
                m_running_post = false;
            });

            action.run_action();
        }
    }
}
