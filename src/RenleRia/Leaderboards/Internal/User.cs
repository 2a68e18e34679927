using System;
using System.Collections;
using System.Collections.Generic;

namespace RenleRia.Leaderboards.Internal
{
    ///
    /// \class User
    /// Encapsulates individual user ids and the local boards of each unique user id.
    public class User
    {
        private const string BOARDS_KEY = "boards";
        private const string USER_KEY = "user";
        
        /// <summary>
        /// The default type "0" is used only until a loader or caller sets the type.
        /// </summary>
        private string m_user_id = string.Empty, m_user_type = "0";
        private Dictionary<int,Board> m_boards = new Dictionary<int, Board>();
        private object m_boards_lock = new object();

        //*********************************************************************
        /// 
        /// \brief Constructor
        public User() {}

        //*********************************************************************
        /// 
        /// \brief Does a user have any scores to post?
        /// This will span all the boards.
        public bool HasScoreToPost
        {
            // True if any board of this user has a score to post.
            get
            {
                lock (m_boards_lock)
                {
                    foreach (KeyValuePair<int,Board> b in m_boards)
                    {
                        if (b.Value.HasScoreToPost == true)
                            return true;
                    }
                }
                return false;
            }
        }

        //*********************************************************************
        ///
        /// \brief User Id accessor
        public string UserId
        {
            get { return m_user_id; }
            set { m_user_id = value; }
        }
        
        //*********************************************************************
        ///
        /// \brief User Type accessor
        public string UserType
        {
            get { return m_user_type; }
            set { m_user_type = value; }
        }
        
        //*********************************************************************
        /// 
        /// \brief Access to a user as a key.
        public string UserHashKey
        {
            get { return m_user_id + ":" + m_user_type; }
            set
            {
                // check the separator is there
                if (value.IndexOf(":") == -1)
                    return;
                
                // convert to array by the separator
                string[] parts = value.Split(':');
                if (parts.Length != 2)
                    return;
                
                m_user_id = parts[0];
                m_user_type = parts[1];
            }
        }

        //*********************************************************************
        /// 
        /// \brief accessor and creator for each board object.
        public Board get_board(int board_type)
        {
            // get_board creates boards on demand, so reading a score also adds an empty board that
            // will be saved.
            lock (m_boards_lock)
            {
                if (m_boards.ContainsKey(board_type))
                    return m_boards[board_type];
                
                Board b = new Board(board_type);
                m_boards.Add(board_type, b);
                return b;
            }
        }

        //*********************************************************************
        ///
        /// \brief Internal method that pushes the boards into a serialized
        /// json file format.
        public void save_user(Hashtable dict)
        {
            Hashtable user = new Hashtable();
            Hashtable boards = new Hashtable();
            
            lock (m_boards_lock)
            {
                foreach (KeyValuePair<int,Board> b in m_boards)
                    boards.Add(b.Key.ToString(), b.Value.save_board());
            }

            user.Add(BOARDS_KEY, boards);

            // Add throws if two users share a key in the same table.
            dict.Add(UserHashKey, user);
        }

        //*********************************************************************
        /// 
        /// \brief Internal method to load data into boards inside the user hash
        /// table.
        public void load_user(
            string user_key,
            Hashtable data)
        {
            UserHashKey = user_key;

            // check if it has the boards dictionary
            if (data.ContainsKey(BOARDS_KEY))
            {
                Hashtable boards = data[BOARDS_KEY] as Hashtable;

                if (boards != null)
                {
                    foreach (DictionaryEntry de in boards)
                    {
                        Board board = null;
                        // Board keys are saved as strings; keys that don't parse as integers are
                        // skipped.
                        try { board = new Board(Int32.Parse(de.Key.ToString())); }
                        catch (Exception) { continue; }

                        // Boards that fail to load are dropped, not kept empty.
                        if (board.load_board(de.Value as Hashtable) == true)
                            m_boards.Add(board.BoardType, board);
                    }
                }
            }
        }

        //*********************************************************************
        /// 
        /// \brief Internal method used to build an ArrayList that is pushed
        /// across the wire to the server.
        public void build_server_scores(ArrayList scores)
        {
            lock (m_boards_lock)
            {
                foreach (KeyValuePair<int,Board> b in m_boards)
                {
                    b.Value.send_score_list(m_user_id, m_user_type, scores);
                }
            }
        }
    }
}
