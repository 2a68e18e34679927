/*
 * Manages one group of sixteen puzzles: it loads the group's puzzle prefab from built-in resources
 * or an asset bundle, tracks which puzzles are solved, and saves progress in SaveSystem under
 * "PG_<id>::..." keys, with "_special" appended for special packs. init must run first because it
 * sets the identifier the keys depend on. load_instance_data then restores the status bits, lock
 * state and timers, and load_puzzle_group builds the puzzles and raises
 * s_finished_initializing_event. A group waiting on other groups gets a wall-clock unlock deadline
 * that a coroutine and resume events check. Platinum mode replays a finished group against a timer
 * that is scored into records.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Derives from MonoBehaviour so it can run the unlock-wait and unload coroutines and receive
/// Update every frame.
/// </summary>
public class PuzzleGroup : MonoBehaviour
{
	/// <summary>
	/// The prefab must hold exactly this many Puzzle components, the status bits are sized to it,
	/// and IsPuzzleGroupComplete compares the solved count against it.
	/// </summary>
	public const int	NUM_PUZZLES_IN_GROUP					= 16;
	/// <summary>
	/// Upper bound accepted by debug_set_platinum_records.
	/// </summary>
	public const int	MAX_PLATINUM_RECORDS_PER_GROUP			= 3;
	public const int	PLATINUM_RETRY_COST						= 10;
	
	/// <summary>
	/// Unlock wait in minutes is BASE + ADDITIONAL * (groups completed - 1), clamped to [BASE,
	/// s_max_hours * 60]; e.g. with 3 groups completed, 60 + 60 * 2 = 180 minutes.
	/// </summary>
	private const float BASE_MINUTES_FOR_GROUP_UNLOCK			= 60.0f;
	private const float ADDITIONAL_MINUTES_FOR_GROUPS_COMPLETED	= 60.0f;
	private const float COST_TO_UNLOCK_PER_HOUR					= 30.0f;
	/// <summary>
	/// Multiplier on the previous unlocking group's duration when that group still has more than
	/// half of its wait left.
	/// </summary>
	private const float UNLOCK_TIME_ADJUSTMENT					= 2.0f;
	
	/// <summary>
	/// After a failed bundle load a new signed URL is requested while the counter is below this;
	/// the counter is incremented after the comparison, so at most three re-requests happen.
	/// </summary>
	private const int	MAX_DOWNLOAD_RETRIES						= 3;
	
	/// <summary>
	/// These events are static and shared by every group, so each handler receives the group
	/// concerned, and listeners in this class compare it against this.
	/// </summary>
	public static event Action<PuzzleGroup> 			s_puzzle_group_unlocked;
	public static event Action<PuzzleGroup> 			s_puzzle_group_timer_started;
	public static event Action<PuzzleGroup> 			s_puzzle_group_made_platinum;
	public static event Action<PuzzleGroup> 			s_puzzle_group_platinum_records_reset;
	public static event Action<PuzzleGroup> 			s_puzzle_group_progress_reset;
	public static event Action<PuzzleGroup> 			s_started_loading_asset_bundle_event;
	/// <summary>
	/// The bool reports whether the load produced a prefab.
	/// </summary>
	public static event Action<PuzzleGroup, bool> 		s_finished_loading_asset_bundle_event;
	public static event Action<PuzzleGroup> 			s_finished_initializing_event;
	/// <summary>
	/// Carries the seconds left on the retry delay; Update raises it every frame while the delay
	/// runs.
	/// </summary>
	public static event Action<float, PuzzleGroup>		s_update_retry_timer;
	public static event Action<PuzzleGroup>				s_retry_timer_finish;
	
	private GameObject		m_puzzle_group_instantiated_prefab;
	
	/// <summary>
	/// Null until a prefab is loaded, and reset to null on unload. After loading it is sorted by
	/// object name so that index i lines up with status bit i and the saved current index.
	/// </summary>
	private Puzzle[] 		m_puzzles;
	
	/// <summary>
	/// Number of non-special groups that must be completed before the unlock timer can start; 0
	/// means the group unlocks automatically and its lock flag is never read from the save.
	/// </summary>
	private int				m_puzzle_groups_to_complete_before_unlocking;
	/// <summary>
	/// One bit per puzzle, true when that puzzle is solved. It is created only in
	/// load_instance_data, so that call must come before initialization or set_next_puzzle.
	/// </summary>
	private BitArray 		m_puzzles_status;

	private int				m_current_puzzle_index;
	private int				m_completed_puzzles			= 0;
	private int				m_previous_platinum_records	= 0;
	/// <summary>
	/// Stays -1 until init; save_instance_data and load_instance_data do nothing while it is
	/// negative.
	/// </summary>
	private int				m_puzzle_group_identifier	= -1;
	
	private int				m_bundle_version_number;
	
	private string			m_puzzle_group_name			= string.Empty;
	
	private bool			m_is_special_pack;
	private bool			m_special_pack_is_purchased;
	private bool			m_platinum_timer_stopped;

	/// <summary>
	/// Seconds played in the current platinum run, advanced by Time.deltaTime in update_total_time
	/// while not stopped.
	/// </summary>
	float 					m_platinum_group_timer;
	/// <summary>
	/// Zero means no best time has been recorded yet; calculate_platinum_record_amount then takes
	/// the current time as-is.
	/// </summary>
	float 					m_best_platinum_group_timer;
	
	bool 					m_is_locked;
	bool					m_skip_unlock_timer;
	
	/// <summary>
	/// Full length of the current unlock wait, kept so the unlock cost and the next group's wait
	/// can be compared against it.
	/// </summary>
	float					m_total_minutes_to_unlock;
	/// <summary>
	/// Caps the unlock wait at 12 * 60 = 720 minutes.
	/// </summary>
	static float			s_max_hours_for_group_unlock_timer			= 12.0f;
	
	public static readonly int[] 
							PLATINUM_IMAGE_REVEAL_TIMES 				= new int[]{10, 10, 10};
	
	/// <summary>
	/// Time thresholds in seconds: finishing under 300 earns a second record and under 150 a third,
	/// e.g. 200 s earns 2.
	/// </summary>
	public static readonly int[] 
							PLATINUM_TIME_RANGES						= new int[]{300, 150};
	public static readonly int[]
							PLATINUM_BLINK_STAR_RANGES					= new int[]{10, 30};
	/// <summary>
	/// Debug override holding 1 to 3 when set; calculate_platinum_record_amount uses it once and
	/// then puts it back to -1.
	/// </summary>
	private			 int	m_debug_platinum_count						= -1;
	
	public static readonly int[]
							PLATINUM_COST_TO_UNLOCK_IMAGE 				= new int[]{10, 10, 10};
	
	/// <summary>
	/// Turns a record count into the word used in the platinum share image file name.
	/// </summary>
	public static readonly Dictionary<int, string>
							PLATINUM_RECORDS_TO_STRING_MAPPING			= new Dictionary<int, string>{ 
																		  {0, "No"}, 
																		  {1, "Single"}, 
																		  {2, "Double"},
																		  {3, "Triple"} };
	
	/// <summary>
	/// MinValue means no retry delay; RetryTimerActive compares this deadline against the current
	/// time.
	/// </summary>
	private DateTime		m_retry_delay_timer							= DateTime.MinValue;
	/// <summary>
	/// MaxValue marks that no unlock deadline has been set; several lock properties test for it.
	/// </summary>
	private DateTime 		m_time_to_unlock							= DateTime.MaxValue;
	
	private int				m_retry_download_count;
	
	
	/// <summary>
	/// When non-empty, replaces the default "Premium"/"Puzzles" + group name resource file name.
	/// </summary>
	private string			m_overwritten_filename						= string.Empty;
	
	
	// special pack variables
	
	private string					m_song_artist_description			= "Artist";
	private string					m_special_group_name				= string.Empty;
	private string					m_download_texture_path				= string.Empty;
	private string					m_local_texture_path				= string.Empty;
	
	private Texture2D				m_premium_group_select_button_texture;
	
	
	#region initialization
	
	/// <summary>
	/// The identifier is zero-based while the group name is one-based and two digits, e.g. index 4
	/// gives "05". Subscribing here means every group hears each group completion and decides in
	/// puzzle_group_completed whether its unlock timer should start.
	/// </summary>
	public void init(int  puzzle_group_index,
			  		 int  num_groups_to_complete_before_unlocking,
					 bool skip_unlock_timer,
					 bool is_included_in_game_package,
					 string unsigned_url,
					 int  bundle_version,
					 bool is_special_pack)
	{
		m_puzzle_group_identifier = puzzle_group_index;
		m_puzzle_group_name = (puzzle_group_index+1).ToString("D2");
		
		m_puzzle_groups_to_complete_before_unlocking 	= num_groups_to_complete_before_unlocking;
		m_skip_unlock_timer								= skip_unlock_timer;
		
		CurrentlyLoadingAssetBundle = false;
		
		IsIncludedInGamePackage = is_included_in_game_package;
		
		DownloadURL = unsigned_url;
		m_bundle_version_number = bundle_version;
		
		m_is_special_pack = is_special_pack;
		
		PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed;
	}
	
	public void set_filename(string overwritten_filename)
	{
		m_overwritten_filename = overwritten_filename;
	}
	
	#endregion
	
	#region Premium Full Texture Download Methods
	
	/// <summary>
	/// The cast needs the passed texture to be a Texture2D at runtime; any other Texture type makes
	/// it throw.
	/// </summary>
	public void set_premium_info( string group_name, string description, Texture group_texture)
	{
		m_special_group_name = group_name;
		m_song_artist_description = description;
		m_premium_group_select_button_texture = (Texture2D)group_texture;
	}
	
	/// <summary>
	/// Puts the default premium texture in place if none is set, then skips the download when a PNG
	/// named after the group already exists and was written less than two days ago. The name is the
	/// group name in lower case with spaces turned into underscores, e.g. "Rock Hits" gives
	/// "rock_hits.png". Exceptions from the file checks are only logged, and the download goes
	/// ahead.
	/// </summary>
	public void set_premium_info( string group_name, string description, string group_texture_path )
	{
		m_special_group_name = group_name;
		m_song_artist_description = description;
		m_download_texture_path = group_texture_path;
		if ( m_premium_group_select_button_texture == null )
		{
			m_premium_group_select_button_texture = (Texture2D)PuzzleGroupManager.Instance.DefaultPremiumTexture;
		}
		try
		{
			string downloaded_texture_path = SaveStateExporter.get_save_file_directory() + "/" + m_special_group_name.ToLowerInvariant().Replace(" ", "_") + ".png";
			if((System.IO.File.Exists(downloaded_texture_path)))
			{
				if ((DateTime.Now - System.IO.File.GetLastWriteTime(downloaded_texture_path)).TotalDays < 2.0)
				{
					return;
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("PuzzleGroup::set_premium_info exception: " + e.Message);
		}
		DownloadManager4Pics.Instance.ask_server_for_texture(m_download_texture_path, texture_downloaded);
		
	}
	
	public event Action m_texture_downloaded_event;
	/// <summary>
	/// The download callback can fire for any requested URL, so only a reply for this group's path
	/// is handled. On success the texture is kept, its local path is saved, the PNG is written and
	/// listeners are told. A null texture schedules one retry on the next application resume.
	/// </summary>
	private void texture_downloaded( string remote_url, Texture2D texture )
	{
		if( remote_url == m_download_texture_path )
		{
			if( texture != null )
			{
				m_premium_group_select_button_texture = texture;
				m_local_texture_path = SaveStateExporter.get_save_file_directory() + "/" + m_special_group_name.ToLowerInvariant().Replace(" ", "_") + ".png";
				SaveSystem.set_string( "PG_"+m_puzzle_group_identifier+"::texture_path_special", m_local_texture_path );
			
				UnityHelper.save_file( m_local_texture_path, m_premium_group_select_button_texture.EncodeToPNG() );
				if( m_texture_downloaded_event != null )
				{
					m_texture_downloaded_event();
				}
			}
			else
			{
				SessionManager.OnApplicationResumeEvent += retry_texture_download;
			}
		}
	}
	
	private void retry_texture_download(bool new_session)
	{
		// Unsubscribes before asking again, so each resume triggers at most one request; a further
		// failure subscribes again in texture_downloaded.
		SessionManager.OnApplicationResumeEvent -= retry_texture_download;
		DownloadManager4Pics.Instance.ask_server_for_texture(m_download_texture_path, texture_downloaded);
	}
	
	#endregion
	
	#region loading asset bundle Methods
	
	public event Action<float> 	m_update_download_progress_event;
	
	/// <summary>
	/// Three paths. If the prefab already exists, it only resets the puzzles for platinum mode when
	/// needed and raises the finished event. If the group is built into the game, it is loaded
	/// synchronously from Resources, e.g. folder + "/Puzzles05". If it is cached, the bundle is
	/// requested and initialization waits for wait_to_initialize_group. When it is neither built in
	/// nor cached, nothing happens and no event is raised.
	/// </summary>
	public void	load_puzzle_group()
	{
		UnityHelper.debug_output_function_info("IsLoadedInMemory: " + IsLoadedInMemory);
		if (m_puzzle_group_instantiated_prefab == null)
		{
			if (IsIncludedInGamePackage)
			{
				string resource_path = (m_is_special_pack ? PuzzleGroupManager.SpecialPuzzlePackPrefabsFolder : PuzzleGroupManager.PuzzlePrefabsFolder) + "/";
				if (string.IsNullOrEmpty(m_overwritten_filename))
				{
					if (m_is_special_pack)
					{
						resource_path += "Premium" + GroupName;
					}
					else
					{
						resource_path += "Puzzles" + GroupName;
					}
				}
				else 
				{
					resource_path += m_overwritten_filename;
				}
				
				UnityEngine.Object resource = Resources.Load(resource_path); 
				if (resource != null)
				{
					m_puzzle_group_instantiated_prefab = UnityEngine.Object.Instantiate(resource) as GameObject;
				}
				else
				{
					Debug.LogError("Failed to load " + resource_path + "!", this);
				}
				// Runs even when Resources.Load failed; initialize_puzzles_in_group then logs the
				// null prefab and raises no event.
				initialize_puzzles_in_group();
			}
			else if (IsCachedOnDisk)
			{
				UnityHelper.debug_output_function_info("attempting to load from cache");
				load_asset_bundle(true);
			}
		}
		else
		{
			if (IsPlatinumMode)
			{
				for (int i = 0; i < m_puzzles.Length; ++i)
				{
					if (m_puzzles[i] != null) 
					{
						m_puzzles[i].reset_puzzle_to_platinum();
					}
				}
			}
			if (s_finished_initializing_event != null) s_finished_initializing_event(this);
		}
	}
	
	/// <summary>
	/// Subscribed to the static load-finished event, so it sees every group's loads and ignores the
	/// others. A failed load asks for a fresh signed URL while retries remain. The handler removes
	/// itself once this group's result arrives.
	/// </summary>
	private void wait_to_initialize_group(PuzzleGroup puzzle_group, bool did_load_succeed)
	{
		if (puzzle_group == this)
		{
			if (did_load_succeed)
			{
				initialize_puzzles_in_group();
			}
			else
			{
				Debug.LogError("failed to load Group" + GroupName + " after waiting to load!", this);
				if( m_retry_download_count++ < MAX_DOWNLOAD_RETRIES )
				{
					DownloadManager4Pics.Instance.generate_key_for_signed_url_request( m_puzzle_group_identifier +1, IsSpecialPack );
				}
			}
			s_finished_loading_asset_bundle_event -= wait_to_initialize_group;
		}
	}
	
	/// <summary>
	/// If the prefab's Puzzle count is not sixteen, it logs and returns without raising the
	/// initialized event, and m_puzzles keeps the bad array. Only unsolved puzzles are initialized
	/// and load their saved data. If the current index points at a solved puzzle while some remain,
	/// it moves on.
	/// </summary>
	private void initialize_puzzles_in_group()
	{
		if (m_puzzle_group_instantiated_prefab != null)
		{
			if (m_puzzles == null)
			{
				m_puzzles = m_puzzle_group_instantiated_prefab.GetComponentsInChildren<Puzzle>();
			
				if (m_puzzles.Length != NUM_PUZZLES_IN_GROUP)
				{
					Debug.LogError("number of puzzles in m_puzzles[] != " + NUM_PUZZLES_IN_GROUP + "!", this);
					return;
				}
			
				// Orders puzzles by name with string.CompareTo, which is culture-sensitive, so
				// index order follows the child object names rather than hierarchy order.
				Array.Sort(m_puzzles, delegate(Puzzle x, Puzzle y)
				{
				  	return x.name.CompareTo(y.name);
				});
			}
			
			for (int i = 0; i < m_puzzles.Length; ++i)
			{
				if (!m_puzzles_status[i] && m_puzzles[i] != null)
				{
					m_puzzles[i].init();
					if (IsPlatinumMode)
					{
						m_puzzles[i].reset_puzzle_to_platinum();
					}
					m_puzzles[i].load_instance_data();
				}
			}
			
			// Requires m_current_puzzle_index to lie in 0..15, since it indexes the status bits
			// directly.
			if (m_puzzles_status[m_current_puzzle_index] && (m_completed_puzzles < m_puzzles.Length))
			{ 
				set_next_puzzle(); 
			}
			
			if (s_finished_initializing_event != null)
			{
				s_finished_initializing_event(this);
			}
		}
		else
		{
			Debug.LogError("m_puzzle_group_instantiated_prefab is null!", this);
		}
	}
	
	#region AssetBundles
	
	public		string		DownloadURL					{ get; set; }
	public		bool		CurrentlyLoadingAssetBundle	{ get; private set; }
	
	/// <summary>
	/// Only one load per group can run at a time. The cached path raises no started event and gets
	/// no progress callback, unlike the server path. Both paths subscribe wait_to_initialize_group
	/// to finish initialization when the result arrives.
	/// </summary>
	public void load_asset_bundle(bool only_load_if_cached)
	{
		if (!CurrentlyLoadingAssetBundle)
		{
			if (only_load_if_cached)
			{
				if (IsCachedOnDisk)
				{
					CurrentlyLoadingAssetBundle = true;
					DownloadManager4Pics.Instance.ask_cache_for_asset_bundle(DownloadURL, m_bundle_version_number, load_asset_bundle_attempt_finished_handler);
					s_finished_loading_asset_bundle_event += wait_to_initialize_group;
				}
				else
				{
					Debug.LogWarning("Group" + GroupName + " isn't cached!");
					return;
				}
			}
			else 
			{
				if (s_started_loading_asset_bundle_event != null)
				{
					s_started_loading_asset_bundle_event(this);
				}
				CurrentlyLoadingAssetBundle = true;
				// The progress event is passed as a delegate value, so handlers added to it after
				// this call are not included in this download.
				DownloadManager4Pics.Instance.ask_server_for_asset_bundle(DownloadURL, m_bundle_version_number, m_update_download_progress_event, load_asset_bundle_attempt_finished_handler);
				s_finished_loading_asset_bundle_event += wait_to_initialize_group;
			}
		}
		else
		{
			Debug.LogWarning("currently loading Group" + GroupName + " already!");
		}
	}
	
	/// <summary>
	/// Stores the prefab on success and tells listeners either way. The loading flag is cleared
	/// only after the event, so handlers that run during it still see this group as loading.
	/// </summary>
	private void load_asset_bundle_attempt_finished_handler(GameObject loaded_puzzle_group_prefab)
	{
		if (loaded_puzzle_group_prefab != null)
		{
			m_puzzle_group_instantiated_prefab = loaded_puzzle_group_prefab;
			if (s_finished_loading_asset_bundle_event != null)
			{
				s_finished_loading_asset_bundle_event(this, true);
			}
		}
		else if (s_finished_loading_asset_bundle_event != null)
		{
			s_finished_loading_asset_bundle_event(this, false);
		}
		CurrentlyLoadingAssetBundle = false;
	}
	
	public void unload_puzzle_group()
    {
        StartCoroutine(unload_puzzle_group_coroutine());
    }

    /// <summary>
    /// Clearing m_puzzles as well as the prefab makes the next load_puzzle_group instantiate and
    /// initialize the puzzles again.
    /// </summary>
    private IEnumerator unload_puzzle_group_coroutine()
    {
        if (m_puzzle_group_instantiated_prefab != null)
        {
            UnityEngine.Object.Destroy(m_puzzle_group_instantiated_prefab);
            m_puzzle_group_instantiated_prefab = null;
            m_puzzles = null;
            // wait for a frame to let Destroy() actually do its job before issuing the order to unload unused assets
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
        }
    }
	#endregion
	#endregion

	#region accessors

	/// <summary>
	/// Marks the current puzzle solved and counts it, but does not move the index;
	/// go_to_next_puzzle does that.
	/// </summary>
	public void puzzle_complete()
	{
		m_completed_puzzles++;
		m_puzzles_status[m_current_puzzle_index] = true;
		CurrentPuzzle.puzzle_complete();
	}

	/// <summary>
	/// Returns false without touching the index once all sixteen are solved; otherwise it advances
	/// and loads the next puzzle.
	/// </summary>
	public bool go_to_next_puzzle(bool completed = true) 
	{ 
		if (IsPuzzleGroupComplete)
		{
			return false;
		}
		set_next_puzzle();
		load_puzzle();
		return true;
	}

	/// <summary>
	/// In platinum mode it picks a random unsolved index. Otherwise it walks forward with
	/// wrap-around to the next unsolved one, e.g. from 15 with puzzle 0 solved and 1 not, it
	/// reaches 1. If no bit is clear, the loop stops after stepping past every index.
	/// </summary>
	private void set_next_puzzle()
	{
		if (IsPlatinumMode)
		{
			List<int> available_puzzles = new List<int>();
			for (int i = 0; i < m_puzzles_status.Length; ++i)
			{
				if (!m_puzzles_status[i])
				{
					available_puzzles.Add(i);
				}
			}
			m_current_puzzle_index = available_puzzles[UnityEngine.Random.Range(0, available_puzzles.Count)];
		}
		else
		{
			int num_cycles = 0;
			do
			{
				if (++m_current_puzzle_index >= m_puzzles.Length)
				{
					m_current_puzzle_index = 0;
				}
				if (!m_puzzles_status[m_current_puzzle_index])
				{
					break;
				}
			}
			while (++num_cycles <= m_puzzles.Length);
		}
	}
	
	/// <summary>
	/// Setting this has side effects whatever the value: it loads the group and saves. A purchase
	/// also starts a download when the content is not local and raises the unlocked event.
	/// </summary>
	public bool SpecialPackIsPurchased
	{
		get
		{
			return m_special_pack_is_purchased;
		} 
		set
		{
			m_special_pack_is_purchased = value;
			load_puzzle_group();
			if( m_special_pack_is_purchased )
			{
				if( IsAvailableWithoutDownload == false )
				{
					try_start_file_download();
				}
				if(s_puzzle_group_unlocked != null) 
				{
					s_puzzle_group_unlocked(this);
				}
			}
			save_instance_data();
		}	
	}
	
	public bool IsSpecialPack
	{
		get
		{
			return m_is_special_pack;
		}
	}
	
	/// <summary>
	/// True while the retry deadline lies in the future. Setting false clears the deadline; setting
	/// true does nothing.
	/// </summary>
	public bool RetryTimerActive
	{
	 	get
		{	return ( m_retry_delay_timer >= DateTime.Now ); }
		set
		{
			if (!value)
			{
				m_retry_delay_timer = DateTime.MinValue;
			}
		}
		
	}
	
	/// <summary>
	/// Lets Update raise s_retry_timer_finish only once per expiry; it is set back to false on
	/// every frame the delay is active.
	/// </summary>
	public bool RetryTimerFinishedTriggered { get; set; }
	public int 	NumberOfPuzzlesCompleted	{ get { return m_completed_puzzles; } }
	public int 	TotalNumberOfPuzzles		{ get { return NUM_PUZZLES_IN_GROUP; } }
	
	public int	PuzzleGroupIdentifier		{ get { return m_puzzle_group_identifier; } }
	public string GroupName					{ get { return m_puzzle_group_name; } }
	
	public bool IsPuzzleGroupComplete		{ get { return m_completed_puzzles >= NUM_PUZZLES_IN_GROUP; } }

	// Cached means cached to disk.
	public bool IsIncludedInGamePackage		{ get; private set; }
	/// <summary>
	/// Checks Unity's asset bundle cache for this URL at this bundle version.
	/// </summary>
	public bool IsCachedOnDisk				{ get { return Caching.IsVersionCached(DownloadURL, m_bundle_version_number); } }
	public bool IsLoadedInMemory			{ get { return m_puzzle_group_instantiated_prefab != null; } }
	public bool IsCachedOnDiskOrMemory		{ get { return IsCachedOnDisk || IsLoadedInMemory; } }
	
	public bool IsAvailableWithoutDownload { get { return IsIncludedInGamePackage || IsCachedOnDiskOrMemory; } }

	// Locked as in locked by the locking system.
	public bool IsPuzzleGroupLocked			{ get { return m_is_locked || (IsSpecialPack && !SpecialPackIsPurchased); } }
	public bool DoesGroupUnlockAutomatically{ get { return m_puzzle_groups_to_complete_before_unlocking == 0; } }
	/// <summary>
	/// True only for a group that waits on others, has a deadline set, and has not reached it yet.
	/// </summary>
	public bool IsLockedTimerActive			{ get { return !DoesGroupUnlockAutomatically && m_time_to_unlock != DateTime.MaxValue && DateTime.Now < m_time_to_unlock; } }
	/// <summary>
	/// Stays true once a deadline is set, even after it has passed.
	/// </summary>
	public bool CanUnlock					{ get { return DoesGroupUnlockAutomatically || m_time_to_unlock != DateTime.MaxValue; } }
	/// <summary>
	/// With no deadline set (MaxValue) this is a very large span.
	/// </summary>
	public TimeSpan TimeLeftToUnlock		{ get { return (m_time_to_unlock - DateTime.Now); } }
	public float TotalTimeToUnlockMinutes	{ get { return m_total_minutes_to_unlock; }	}
	public float TotalTimeToUnlockSeconds	{ get { return m_total_minutes_to_unlock * 60; }	}
	
	public int PuzzleGroupUnlockCost
	{ 
		get 
		{ 
			// Half a coin per minute left, rounded up and never negative, e.g. 45.2 minutes left
			// gives ceil(22.6) = 23, and a past deadline gives 0.
			return Mathf.Max (Mathf.CeilToInt( (float)TimeLeftToUnlock.TotalMinutes * 0.5f), 0);	
		}
	}

	// Puzzle.
	public Puzzle CurrentPuzzle 
	{ 
		get 
		{ 
			// Null until the prefab is loaded, so callers must handle null.
			if (m_puzzles == null)
			{
				return null;
			}
			return m_puzzles[m_current_puzzle_index]; 
		}
	}
	
	public string CurrentPuzzleSolution 			
	{ 
		get 
		{ 
			if (CurrentPuzzle)
			{
				return CurrentPuzzle.PuzzleSolution;
			}
			return string.Empty;
		}
	}
	
	public string CurrentPuzzleJumbledSolution 	
	{ 
		get 
		{ 
			if (CurrentPuzzle)
			{
				return CurrentPuzzle.PuzzleJumbledSolution;
			}
			return string.Empty;			
		}
	}
	
	public int CurrentPuzzleIndex				{ get { return m_current_puzzle_index; } }

	// Platinum.
	public bool		IsPlatinumMode 				{ get; private set; }
	public float	CurrentPlatinumTime			{ get { return m_platinum_group_timer; } }
	public float	BestPlatinumTime			{ get { return m_best_platinum_group_timer; } }
	public int		CurrentPlatinumRecords		{ get; private set; }
	public string   PlatinumFacebookImageURL
	{
		get 
		{ 
			// The prefix is chosen by which game build is running.
			string prefix = UnityHelper.game_dependent_value<string>("http://4p1s-images.example/", "http://4p1f-images.example/");
			// The file name is the word for the record count, e.g. 2 gives "Double.png"; counts
			// outside 0 to 3 are not in the dictionary and make the lookup throw.
			return (prefix + PLATINUM_RECORDS_TO_STRING_MAPPING[CurrentPlatinumRecords].ToString() + ".png");
		}
	}
	
	// Premium Pack.
	public Texture PuzzlePackButtonTexture 
	{
		get
		{
			return m_premium_group_select_button_texture;
		}
	}
	
	public string PuzzlePackGroupName
	{
		get
		{
			return m_special_group_name;
		}
	}
	
	public string ArtistDescription
	{
		get
		{
			return m_song_artist_description;
		}
	}

	#endregion

	#region platinum methods

	/// <summary>
	/// Only a completed group can enter platinum. It clears the solved bits, takes the current
	/// records out of the player's total, keeps them as the floor for the new score, zeroes the
	/// timer, persists the state and reloads the puzzles for platinum play.
	/// </summary>
	public void set_platinum_mode_active()
	{
		if (IsPuzzleGroupComplete)
		{
			IsPlatinumMode = true;
			m_completed_puzzles = 0;
			m_puzzles_status.SetAll(false);
			PowerManager.Instance.change_platinum_record_amount(-CurrentPlatinumRecords, false, true);
			m_previous_platinum_records = CurrentPlatinumRecords;
			m_platinum_timer_stopped = false;
			m_platinum_group_timer = 0.0f;
			CurrentPlatinumRecords = 0;
			// Random.Range with int arguments excludes the maximum, so the start index is 0 to 15.
			m_current_puzzle_index = UnityEngine.Random.Range(0, TotalNumberOfPuzzles);
			
			string special_extension = m_is_special_pack ? "_special" : string.Empty;
			SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::platinum_mode" + special_extension, IsPlatinumMode);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + special_extension, CurrentPlatinumRecords);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::previous_platinum_records" + special_extension, m_previous_platinum_records);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::current_index" + special_extension, m_current_puzzle_index);
			GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen, true);
			load_puzzle_group();
			if (s_puzzle_group_made_platinum != null)
			{
				s_puzzle_group_made_platinum(this);
			}
		}
	}

	/// <summary>
	/// Puts the group back to fully solved and restores the records saved before platinum began.
	/// IsPlatinumMode itself is left unchanged.
	/// </summary>
	public void reset_platinum_status()
	{
		if (IsPlatinumMode)
		{
			string special_extension = m_is_special_pack ? "_special" : string.Empty;
			
			m_puzzles_status.SetAll(true);
			CurrentPlatinumRecords = SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::previous_platinum_records" + special_extension, 0);
			m_completed_puzzles = TotalNumberOfPuzzles;
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + special_extension, CurrentPlatinumRecords);
			
			if (s_puzzle_group_platinum_records_reset != null)
			{
				s_puzzle_group_platinum_records_reset(this);
			}
		}
	}

	/// <summary>
	/// Records start at 1 and gain one per time threshold beaten, e.g. 120 s beats both 300 and 150
	/// for 3. The score never drops below the records held before the run. The best time is the
	/// smaller of the old best and this run's time.
	/// </summary>
	public void calculate_platinum_record_amount()
	{
		if (Debug.isDebugBuild && m_debug_platinum_count > 0)
		{
			// Debug counts force times just inside each band: 3 gives 1 s, 2 gives 151 s and 1
			// gives 301 s, which score exactly that many records.
			if (m_debug_platinum_count == 3)
			{
				m_best_platinum_group_timer = m_platinum_group_timer = 1; 
			}
			else if (m_debug_platinum_count == 2)
			{
				m_best_platinum_group_timer = m_platinum_group_timer = PLATINUM_TIME_RANGES[1] + 1;
			}
			else if (m_debug_platinum_count == 1)
			{
				m_best_platinum_group_timer = m_platinum_group_timer = PLATINUM_TIME_RANGES[0] + 1; 
			}
			m_debug_platinum_count = -1;
		}
		
		int num_records = 1;
		for (int i = 0; i < PLATINUM_TIME_RANGES.Length; ++i)
		{
			if (m_platinum_group_timer < PLATINUM_TIME_RANGES[i])
			{
				num_records += 1;
			}
		}
		
		CurrentPlatinumRecords = Mathf.Max (num_records, m_previous_platinum_records);
		
		if (m_best_platinum_group_timer > 0)
		{
			m_best_platinum_group_timer = Mathf.Min (m_best_platinum_group_timer, m_platinum_group_timer);
		}
		else
		{
			m_best_platinum_group_timer = m_platinum_group_timer;
		}
		
		string special_extension = m_is_special_pack ? "_special" : string.Empty;
		SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + special_extension, CurrentPlatinumRecords);
		SaveSystem.set_float("PG_" + m_puzzle_group_identifier + "::best_time" + special_extension, m_best_platinum_group_timer);
	}

	#endregion

	#region puzzle group Locked Methods

	/// <summary>
	/// Acts only when the state changes. Unlocking removes the saved deadline and total, resets the
	/// deadline sentinel, loads the puzzles and raises s_puzzle_group_unlocked, which also stops
	/// this group's wait coroutine through puzzle_group_unlocked.
	/// </summary>
	public void set_puzzle_group_locked_state(bool is_locked)
	{
		if (!m_is_locked && is_locked)
		{
			m_is_locked = true;
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::is_locked" + (m_is_special_pack ? "_special" : string.Empty), (m_is_locked ? 1 : 0));
		}
		else if (m_is_locked && !is_locked)
		{
			m_is_locked = false;
			
			string special_extension = m_is_special_pack ? "_special" : string.Empty;
			
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::is_locked" + special_extension, (m_is_locked ? 1 : 0));
			TimeUtility.delete_date_with_key("PG_" + m_puzzle_group_identifier + "::time_to_unlock" + special_extension);
			SaveSystem.delete_key("PG_" + m_puzzle_group_identifier + "::total_unlock_time" + special_extension);
			
			m_time_to_unlock = DateTime.MaxValue;
			m_total_minutes_to_unlock = 0.0f;
			
			load_puzzle_group();
			
			if (s_puzzle_group_unlocked != null)
			{
				s_puzzle_group_unlocked(this);
			}
		}
	}
	/// <summary>
	/// Runs for every group's completion, and from load_instance_data with this group. It starts
	/// the unlock timer when this group is locked, enough non-special groups are done, no timer is
	/// running and neither group is special. A platinum finish with records on this group also
	/// starts the retry delay.
	/// </summary>
	public void puzzle_group_completed(PuzzleGroup puzzle_group)
	{
		if (IsPuzzleGroupLocked && 
			(PuzzleGroupManager.PuzzleGroupsCompleted - PuzzleGroupManager.SpecialPuzzleGroupsCompleted) >= m_puzzle_groups_to_complete_before_unlocking && 
			!IsLockedTimerActive && 
			!puzzle_group.IsSpecialPack &&
			!IsSpecialPack)
		{
			start_time_to_unlock_timer();
		}
		
		if ((puzzle_group == this) && IsPlatinumMode && CurrentPlatinumRecords > 0)
		{
			m_retry_delay_timer = System.DateTime.Now.AddSeconds(GameUIManager.Instance.PlatinumRetryTime);
		}
	}
	
	private void start_time_to_unlock_timer() 
	{
		if (!m_skip_unlock_timer && !PuzzleMain.is_wait_disabler_purchased())
		{
			// Example: with 5 groups completed, 60 + 60 * 4 = 300 minutes, within the 60 to 720
			// clamp.
			m_total_minutes_to_unlock = Mathf.Clamp( BASE_MINUTES_FOR_GROUP_UNLOCK + (ADDITIONAL_MINUTES_FOR_GROUPS_COMPLETED * (PuzzleGroupManager.PuzzleGroupsCompleted - 1)), BASE_MINUTES_FOR_GROUP_UNLOCK, s_max_hours_for_group_unlock_timer * 60.0f);
			
			if (PuzzleGroupManager.Instance != null)
			{
				PuzzleGroup last_unlock_group = PuzzleGroupManager.Instance.LatestUnlockingPuzzleGroup;
				if (last_unlock_group)
				{
					// If the last unlocking group still has over half its wait left, this wait
					// becomes at least twice that group's total, capped first at 720; e.g. a
					// 180-minute group with 100 minutes left makes this wait at least 360.
					if (last_unlock_group.TimeLeftToUnlock.TotalMinutes > last_unlock_group.TotalTimeToUnlockMinutes * 0.5f)
					{
						float last_group_unlock_minutes = last_unlock_group.TotalTimeToUnlockMinutes;
						m_total_minutes_to_unlock = Mathf.Max(Mathf.Min(last_group_unlock_minutes, s_max_hours_for_group_unlock_timer*60.0f) * UNLOCK_TIME_ADJUSTMENT, m_total_minutes_to_unlock);
					}
				}
			}
			
			m_time_to_unlock = DateTime.Now.AddMinutes(m_total_minutes_to_unlock);
		}
		else
		{
			// Skipping the wait still sets a deadline one second ahead, so unlocking goes through
			// the same coroutine and events.
			m_total_minutes_to_unlock = 0.0f;
			m_time_to_unlock = DateTime.Now.AddSeconds(1);
		}
		
		string special_extension = m_is_special_pack ? "_special" : string.Empty;
		TimeUtility.save_date_with_key("PG_" + m_puzzle_group_identifier + "::time_to_unlock" + special_extension, m_time_to_unlock);
		SaveSystem.set_float("PG_" + m_puzzle_group_identifier + "::total_unlock_time" + special_extension, m_total_minutes_to_unlock);
		
		hook_up_timer_events();
		// Started by name so the StopCoroutine("wait_to_unlock") calls elsewhere can stop it.
		StartCoroutine("wait_to_unlock");
		
		if (s_puzzle_group_timer_started != null) s_puzzle_group_timer_started(this);
	}
	
	/// <summary>
	/// When this group's timer starts and its content is not local, it tries to download at once.
	/// If it cannot, it retries on each application resume or when auto-download is turned on.
	/// </summary>
	void puzzle_group_timer_started_listener ( PuzzleGroup puzzle_group )
	{
		if ((puzzle_group == this) && IsAvailableWithoutDownload == false )
		{
			if (!try_start_file_download())
			{
				SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
				PuzzleGroupManager.s_auto_download_toggled += auto_download_toggled_listener;
			}
		}
	}
	
	private void auto_download_toggled_listener(bool auto_download_enabled)
	{
		if (auto_download_enabled)
		{
			on_application_resume_listener();
		}
	}
	
	private void on_application_resume_listener(bool new_session = true)
	{
		// Both retry subscriptions are removed only after a download has started, so a failed try
		// keeps waiting for the next resume or toggle.
		if (try_start_file_download())
		{
			SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
			PuzzleGroupManager.s_auto_download_toggled -= auto_download_toggled_listener;
		}
		// this sets the platinum timer to start in case the user came from the facebook dialog and was playing a hard puzzle
		m_platinum_timer_stopped = false;
		
	}
	
	/// <summary>
	/// True only when auto-download is enabled, internet is reachable and the signed URL request is
	/// accepted.
	/// </summary>
	public bool try_start_file_download()
	{
		if (PuzzleGroupManager.IsGroupAutoDLEnabled)
		{
			return GameUIManager.Instance.is_internet_available() && DownloadManager4Pics.Instance.generate_key_for_signed_url_request( PuzzleGroupIdentifier+1, IsSpecialPack );
		}
		return false;
	}
	
	/// <summary>
	/// Stops this group's wait coroutine and drops its timer hooks once it unlocks, whatever path
	/// unlocked it.
	/// </summary>
	public void puzzle_group_unlocked ( PuzzleGroup puzzle_group )
	{
		if ( puzzle_group == this )
		{
			StopCoroutine("wait_to_unlock");
			unhook_timer_events();
		}
	}
		
	/// <summary>
	/// After a resume the wall clock may have moved past the deadline while the coroutine was
	/// suspended, so the deadline is checked again: either unlock now or restart the wait.
	/// </summary>
	private void application_resume_check_timer(bool new_session)
	{
		StopCoroutine("wait_to_unlock");
		if (!IsLockedTimerActive)
		{	
			unhook_timer_events();
			set_puzzle_group_locked_state(false);
		}
		else
		{
			StartCoroutine("wait_to_unlock");
		}
	}

	/// <summary>
	/// Sleeps at most 60 s at a time against the wall clock, e.g. 150 s left waits 60, 60, then 30,
	/// so a changed clock is noticed within a minute.
	/// </summary>
	private IEnumerator wait_to_unlock()
	{
		while (TimeLeftToUnlock.TotalSeconds > 0)
		{
			yield return new WaitForSeconds( Mathf.Min((float)TimeLeftToUnlock.TotalSeconds, 60.0f) );
		}
		unhook_timer_events();	
		set_puzzle_group_locked_state(false);
	}

	#endregion

	#region platinum timer methods

	/// <summary>
	/// Uses Time.deltaTime, so it must be called once per frame for the platinum time to track real
	/// play time; the current puzzle's timers are updated even outside platinum mode.
	/// </summary>
	public void update_total_time()
	{
		if (IsPlatinumMode)
		{
			if ( !m_platinum_timer_stopped )
			{
				m_platinum_group_timer += Time.deltaTime;
			}
			
			PuzzleUIManager.Instance.update_platinum_progress_bar(m_platinum_group_timer);
		}
		if (CurrentPuzzle != null)
		{
			CurrentPuzzle.update_total_time(IsPlatinumMode, m_platinum_timer_stopped);
			CurrentPuzzle.update_idle_timer();
		}
	}
	
	/// <summary>
	/// While the retry delay runs, this sends the seconds left every frame. The first frame after
	/// it ends raises the finish event once.
	/// </summary>
	private void Update()
	{
		if ( RetryTimerActive )
		{
			RetryTimerFinishedTriggered = false;
			
			if(s_update_retry_timer != null)
			{
				s_update_retry_timer((float)(m_retry_delay_timer - System.DateTime.Now).TotalSeconds, this);
			}
		}
		else if ( RetryTimerFinishedTriggered == false )
		{
			RetryTimerFinishedTriggered = true;
			if(s_retry_timer_finish != null )
			{
				s_retry_timer_finish(this);
			}
		}
	}
	
	public void start_platinum_timer()
	{
		m_platinum_timer_stopped = false;
	}
	
	public void stop_platinum_timer()
	{
		m_platinum_timer_stopped = true;
	}

	public void debug_set_platinum_records(int count)
	{
		// Accepted only in debug builds, during platinum, and for 1 to
		// MAX_PLATINUM_RECORDS_PER_GROUP.
		if (Debug.isDebugBuild && IsPlatinumMode && count > 0 && count <= MAX_PLATINUM_RECORDS_PER_GROUP)
		{
			m_debug_platinum_count = count;
		}
	}
	
	#endregion

	#region timer hooking methods

	/// <summary>
	/// Resume checks and the unlock handler are added and removed as a pair, tied to the life of
	/// the wait coroutine.
	/// </summary>
	private void hook_up_timer_events()
	{
		SessionManager.OnApplicationResumeEvent += application_resume_check_timer;
		s_puzzle_group_unlocked += puzzle_group_unlocked;
	}

	private void unhook_timer_events()
	{
		SessionManager.OnApplicationResumeEvent -= application_resume_check_timer;
		s_puzzle_group_unlocked -= puzzle_group_unlocked;
	}

	#endregion

	#region puzzle methods

	public void load_puzzle()
	{
		if (CurrentPuzzle != null)
		{
			// Platinum puzzles get the image unlock cost table; normal play passes null.
			CurrentPuzzle.load_puzzle(IsPlatinumMode ? PLATINUM_COST_TO_UNLOCK_IMAGE : null);
		}
	}

	public bool is_solution(string puzzle_solution)
	{
		if (CurrentPuzzle != null )
		{
			return CurrentPuzzle.is_solution(puzzle_solution);
		}
		return false;
	}
	
	#endregion
	
	#region Instance Data Methods
		
	/// <summary>
	/// Puzzle-level data is saved only for the current puzzle and only while it is unsolved; solved
	/// puzzles keep no instance data here.
	/// </summary>
	public void save_instance_data()
	{
		string special_extension = m_is_special_pack ? "_special" : string.Empty;
		if (m_puzzle_group_identifier >= 0)
		{
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + special_extension, CurrentPlatinumRecords);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::current_index" + special_extension, m_current_puzzle_index);
			SaveSystem.set_bit_array("PG_" + m_puzzle_group_identifier + "::puzzle_status" + special_extension, m_puzzles_status);
			
			TimeUtility.save_date_with_key("PG_"+m_puzzle_group_identifier+"::retry_time" + special_extension, m_retry_delay_timer);
			
			SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::special_is_purchased" + special_extension, m_special_pack_is_purchased );
			
			if (m_puzzles == null)
			{
				return;
			}
		
			if (UnityHelper.ValidIndex(m_puzzles, m_current_puzzle_index) && !m_puzzles_status[m_current_puzzle_index])
			{
				m_puzzles[m_current_puzzle_index].save_instance_data();
			}
		}
	}
	
	/// <summary>
	/// Must follow init. It restores flags, index, best time and retry deadline, rebuilds the
	/// solved bits and count, and sets the lock state. It then restarts any pending unlock wait,
	/// arranges downloads for content that is not local, and restores a special pack's button
	/// texture.
	/// </summary>
	public void load_instance_data()
	{
		string special_extension = m_is_special_pack ? "_special" : string.Empty;
		
		if (m_puzzle_group_identifier >= 0)
		{
			IsPlatinumMode 				= SaveSystem.get_bool("PG_" + m_puzzle_group_identifier + "::platinum_mode" + special_extension, false);
			CurrentPlatinumRecords 		= SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + special_extension, 0);
			m_current_puzzle_index 		= SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::current_index" + special_extension, m_current_puzzle_index);
			m_best_platinum_group_timer = SaveSystem.get_float("PG_" + m_puzzle_group_identifier + "::best_time" + special_extension, m_best_platinum_group_timer);
			m_retry_delay_timer			= TimeUtility.get_date_from_key("PG_" + m_puzzle_group_identifier + "::retry_time" + special_extension, DateTime.MinValue);
			
			m_special_pack_is_purchased 		= SaveSystem.get_bool("PG_" + m_puzzle_group_identifier + "::special_is_purchased" + special_extension, false );

			if (!DoesGroupUnlockAutomatically)
			{
				// A group with no saved value starts locked.
				m_is_locked = SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::is_locked" + special_extension, 1) == 1;
			}
			
			m_puzzles_status = SaveSystem.get_bit_array("PG_" + m_puzzle_group_identifier + "::puzzle_status" + special_extension, NUM_PUZZLES_IN_GROUP, false);
			// Forces exactly sixteen bits so later indexing by puzzle index stays in range.
			if (m_puzzles_status.Length != NUM_PUZZLES_IN_GROUP)
			{
				m_puzzles_status.Length = NUM_PUZZLES_IN_GROUP;
			}
			// Adds to m_completed_puzzles rather than assigning it, so the count is only right
			// when it starts at zero.
			for (int i = 0; i < m_puzzles_status.Length; ++i)
			{
				if (m_puzzles_status[i])
				{
					m_completed_puzzles++;
				}
			}
			
			if (IsPuzzleGroupComplete)
			{
				// A finished group is never left locked, whatever was saved.
				set_puzzle_group_locked_state(false);
			}
			else if (!DoesGroupUnlockAutomatically)
			{
				m_time_to_unlock = TimeUtility.get_date_from_key("PG_" + m_puzzle_group_identifier + "::time_to_unlock" + special_extension, DateTime.MaxValue);
				m_total_minutes_to_unlock = SaveSystem.get_float("PG_" + m_puzzle_group_identifier + "::total_unlock_time" + special_extension, m_total_minutes_to_unlock);
				if (m_time_to_unlock != DateTime.MaxValue)
				{
					// A deadline that passed while the game was closed unlocks the group at once;
					// a pending one restarts the wait.
					if (DateTime.Now >= m_time_to_unlock)
					{
						set_puzzle_group_locked_state(false);
					}
					else
					{
						hook_up_timer_events();
						StartCoroutine("wait_to_unlock");
					}
				}
				// Checks now whether enough other groups are done to start this group's timer.
				puzzle_group_completed(this);
			}
			
			// An interrupted platinum run with no records goes back to the completed state and the
			// records saved before it began.
			if (IsPlatinumMode && !IsPuzzleGroupComplete && CurrentPlatinumRecords < 1)
			{
				reset_platinum_status();
			}
			
			if( IsAvailableWithoutDownload == false )
			{
				// If the group is already unlocked or counting down, the download is arranged now;
				// otherwise it waits for this group's timer-started event.
				if(IsLockedTimerActive || !IsPuzzleGroupLocked)
				{
					Debug.Log("puzzle group timer started listener: " + this, this);
					puzzle_group_timer_started_listener( this ); 
				}
				else
				{
					s_puzzle_group_timer_started += puzzle_group_timer_started_listener;
				}				
			}
			
			
			if( IsSpecialPack )
			{
				if( IsIncludedInGamePackage == false )
				{
					m_local_texture_path = SaveSystem.get_string( "PG_"+m_puzzle_group_identifier+"::texture_path_special", string.Empty );
					if( m_local_texture_path.Length > 0 )
					{
						byte[] texture_data = UnityHelper.load_file( m_local_texture_path );
						if( texture_data != null )
						{
							m_premium_group_select_button_texture = new Texture2D(PuzzleGroupManager.Instance.DefaultPremiumTexture.width, PuzzleGroupManager.Instance.DefaultPremiumTexture.height);
							m_premium_group_select_button_texture.LoadImage(texture_data);							
						}
						else
						{
							try
							{
								string downloaded_texture_path = SaveStateExporter.get_save_file_directory() + "/" + m_special_group_name.ToLowerInvariant().Replace(" ", "_") + ".png";
								// If the saved texture is missing but a recent PNG for this
								// group's name exists, it retries the download on the next resume;
								// otherwise nothing is scheduled except in the exception path.
								if ((DateTime.Now - System.IO.File.GetLastWriteTime(downloaded_texture_path)).TotalDays < 2.0)
								{
									SessionManager.OnApplicationResumeEvent += retry_texture_download;
								}
							}
							catch (Exception e)
							{
								Debug.Log("PuzzleGroup::load_instance_data exception: " + e.Message);
								// can't load texture, file doesn't exist or can't load from disk, attempt redownloading it
								SessionManager.OnApplicationResumeEvent += retry_texture_download;
							}
							
							// The failed path and its save key are removed either way, so the next
							// load does not try them again.
							UnityHelper.delete_file( m_local_texture_path );
							SaveSystem.delete_key("PG_" + m_puzzle_group_identifier + "::texture_path_special" );						
						}
					}
				}
			
				// A purchase of this offer makes every special pack purchased when it loads,
				// through the property's side effects.
				if(IAPOfferUnlockPremiumSetlists.HasPurchased)
				{
					SpecialPackIsPurchased = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Clears all solved bits, reloads the puzzles and lowers the manager's completed-group count
	/// by one before telling listeners.
	/// </summary>
	public void reset_group_complete_status()
	{
		m_completed_puzzles = 0;
		for (int i = 0; i < m_puzzles_status.Length; ++i)
		{
			m_puzzles_status[i] = false;
		}
		load_puzzle_group();
		PuzzleGroupManager.Instance.decrement_groups_completed_count();
		if (s_puzzle_group_progress_reset != null)
		{
			s_puzzle_group_progress_reset(this);
		}
		
	}

	#endregion
	
	#region Event Listening

	/// <summary>
	/// These listeners pause the platinum timer while a video or offer wall is open and resume it
	/// when it closes.
	/// </summary>
	public void flurry_video_opened_listener(string parameter)
	{
		m_platinum_timer_stopped = true;
	}

	public void flurry_video_closed_listener(string parameter)
	{
		m_platinum_timer_stopped = false;
	}

	public void offer_wall_opened_listener(TapjoyViewType view_type)
	{
		m_platinum_timer_stopped = true;
	}

	public void offer_wall_closed_listener(TapjoyViewType view_type)
	{
		m_platinum_timer_stopped = false;
	}

	#endregion
}
