using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

// This class would reference the key words all of the groups, which offer hints, which need to be unlocked, etc.
//
// The Puzzle Group Manager will likely have to wait until the power manager has parsed all of the power data,
// otherwise, it will not have money to spend to unlock puzzle groups.
//
// The Puzzle Group Manager is a singleton class.

public class PuzzleGroupManager : MonoBehaviour
{
	[Serializable]
	public class PremiumPuzzlePackInfo
	{
		public Texture m_texture;
		public string m_group_name = string.Empty;
		public string m_description = "Artist";
	}

	[Serializable]
	private class PuzzleGroupDescription
	{
		public int m_group_name;
		public string m_group_filename = string.Empty;
	}

	public const int NUM_PACKAGED_PUZZLE_GROUPS_SONGZ = 63; // groups 1-63 are in package
	public const int NUM_PACKAGED_PUZZLE_GROUPS_MOVIEZ = 45; // groups 1-45 are in package
	public const int NUM_PACKAGED_PUZZLE_PACK_GROUPS_SONGZ = 9; // Special puzzle groups - these groups can be bought for premium currency.
	public const int MAX_LETTERS_ALLOWED_IN_POOL = 14; // there's only enough room on screen for a max of 14 letters
	public const int MAX_LENGTH_OF_WORD = 10; // best results are with a max of 10 letters per word
	public const int MAX_LENGTH_OF_LINE = 10; // best results are with a max of 10 letters per line
	public const string SONGZ_PUZZLE_PREFABS_FOLDER = "PuzzlePrefabs";
	public const string MOVIE_PUZZLE_PREFABS_FOLDER = "MoviePuzzlePrefabs";
	public const string PUZZLE_PREFABS_PREFIX = "Puzzles";
	public const string PUZZLE_PACK_PREFABS_PREFIX = "Premium";

	// DO NOT CHANGE SAVESTRING (all upper)
	private const int PUZZLE_GROUP_MANAGER_VERSION = 1; // contains what version the group manager was last loaded in
	private const string PUZZLE_GROUP_MANAGER_VERSION_SAVE_STRING = "PGM::Version";
	private const string PUZZLE_GROUP_MANAGER_AUTO_DL_ENABLED_SAVE_STRING = "PGM::AutoDL";

	private enum PuzzleAdvancementBehavior
	{
		Locked,
		Linear,
		Original,
	}

	private const string ADVANCEMENT_CASE_PLAYER_PREF = "CS::AdvancementBehavior";
	private const int ADVANCEMENT_CASE_LOCKED_VALUE = 0;

	//PGM Events
	public static event System.Action<PuzzleGroup> s_puzzle_completed_event;
	public static event System.Action<PuzzleGroup> s_puzzle_incorrect_event;
	public static event System.Action<PuzzleGroup> s_puzzle_group_loaded_event;
	public static event System.Action<PuzzleGroup> s_puzzle_group_completed_event;
	public static event System.Action<PuzzleGroup> s_puzzle_completed_and_popup_dismissed_event;
	public static event System.Action s_puzzle_group_completed_and_popup_dismissed_event;

	public static event System.Action<bool> s_auto_download_toggled;

	private const int GROUPS_UNTIL_PLATINUM_MODE = 9;

	[SerializeField]
	private PremiumPuzzlePackInfo[] m_built_in_premium_info;

	[SerializeField]
	private List<int> m_groups_to_skip_unlock_timer;

	[SerializeField]
	private PuzzleGroupDescription[] m_replacement_puzzle_groups;

	[SerializeField]
	private int m_premium_cost = 150;

	// initialization functions
	private static PuzzleGroupManager s_instance; // singleton
	private List<PuzzleGroup> m_puzzle_groups;
	private List<PuzzleGroup> m_puzzle_pack_groups;
	private int m_current_puzzle_group_index = -1;
	private static int s_num_completed_puzzles=0;
	private static int s_num_completed_groups=0;
	private static int s_num_completed_special_pack_groups = 0;
	private int m_num_puzzles_without_using_power = 0;

	private static bool s_has_started_platinum = false; //used for tutorial connect

	private bool m_has_loaded = false;
	private static bool s_group_auto_dl_enabled = true;

	public static bool IsGroupAutoDLEnabled
	{ 
		get
		{
			return s_group_auto_dl_enabled;
		} 
		set
		{
			s_group_auto_dl_enabled = value;

			SaveSystem.set_bool(PUZZLE_GROUP_MANAGER_AUTO_DL_ENABLED_SAVE_STRING, s_group_auto_dl_enabled);

			if(s_auto_download_toggled != null)
			{
				s_auto_download_toggled(s_group_auto_dl_enabled);
			}
		} 
	}

	public static string PuzzlePrefabsFolder {get; private set;}
	public static string SpecialPuzzlePackPrefabsFolder {get; private set;}
	public static bool LoadingSpecialGroup {get;set;}

	public static int NumPackagedPuzzleGroups{ get { return UnityHelper.game_dependent_value(NUM_PACKAGED_PUZZLE_GROUPS_SONGZ, NUM_PACKAGED_PUZZLE_GROUPS_MOVIEZ); } }
	public static int NumPackagedPuzzlePackGroups{ get { return UnityHelper.game_dependent_value(NUM_PACKAGED_PUZZLE_PACK_GROUPS_SONGZ, 0); } }

	/// <summary>
	/// Only the first instance becomes the singleton and runs init; later instances keep their
	/// fields empty.
	/// </summary>
	private void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
			init();
		}
	}

	public static PuzzleGroupManager Instance
	{
		get
		{
			// Access before Awake finds the scene object by name and runs init itself, so Awake
			// then skips it.
			if (s_instance == null)
			{
				s_instance = GameObject.Find("PuzzleGroupManager").GetComponent<PuzzleGroupManager>();
				s_instance.init();
			}

			return s_instance;
		}
	}

	private void init()
	{
		GCProfilerScript.start_timer("PuzzleGroupManager.init", "Function Start");

		PuzzleGroupManager.PuzzlePrefabsFolder = UnityHelper.game_dependent_value(SONGZ_PUZZLE_PREFABS_FOLDER, MOVIE_PUZZLE_PREFABS_FOLDER);
		PuzzleGroupManager.SpecialPuzzlePackPrefabsFolder = PuzzlePrefabsFolder + "/Premium"; //only needed in songz, but this ends up getting run in both.

		generate_puzzle_groups();

		// Attempt counting starts at one, and is reset to one on every puzzle load.
		CurrentPuzzleTryAttempts = 1;

		//Attach to events
		SolutionUIManager.s_solution_inputted_event += puzzle_solution_inputted;
		PopupUIManager.s_popup_dismiss_event += go_to_next_puzzle;
		GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event += handle_platinum_timer_for_sub_screens;
		GameUIManager.s_switch_to_main_menu_event += on_switch_to_main_menu;
		PowerBase.s_power_used += reset_num_puzzles_without_using_power;
		PuzzleUIManager.s_platinum_buy_button_pressed += platinum_unlock_image;

		//Currency functionality
		PuzzleGroup.s_puzzle_group_platinum_records_reset += puzzle_group_platinum_records_reset_listener;
		Puzzle.s_puzzle_loaded_event += puzzle_loaded_event_listener;

		GCProfilerScript.end_timer("PuzzleGroupManager.init", "Function Complete");
	}

	public void late_init()
	{
		GCProfilerScript.start_timer("PuzzleGroupManager.late_init", "Function Start");

		// A missing version reads as 0, so a first run with this code also runs the advancement
		// patch once.
		int version = SaveSystem.get_int(PUZZLE_GROUP_MANAGER_VERSION_SAVE_STRING, 0);
		if(version != PUZZLE_GROUP_MANAGER_VERSION)
		{
			SaveSystem.set_int(PUZZLE_GROUP_MANAGER_VERSION_SAVE_STRING, PUZZLE_GROUP_MANAGER_VERSION);
			patch_advancement_to_locked(version);
		}

		// The listener is added only for Songz players who have no completed group yet, and
		// removes itself after the first group popup.
		if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz && s_num_completed_groups == 0)
		{
			s_puzzle_group_completed_and_popup_dismissed_event += first_group_completed_listener;
		}

		StartCoroutine(check_out_of_puzzles());

		GCProfilerScript.end_timer("PuzzleGroupManager.late_init", "Function Complete");
	}

	private const float TIME_UNTIL_OUT_OF_PUZZLES_CHECK = 10.0f;

	/// <summary>
	/// Waits so that loading and group creation have finished before comparing counts.
	/// </summary>
	private IEnumerator check_out_of_puzzles()
	{
		yield return new WaitForSeconds(TIME_UNTIL_OUT_OF_PUZZLES_CHECK);

		// Platinum groups also count as completed after loading, so this total includes them.
		if(s_num_completed_groups == m_puzzle_groups.Count + m_puzzle_pack_groups.Count)
		{
			PopupUIManager.Instance.show_popup(PopupBase.PopupType.OutOfPuzzles);
		}
	}

	private PuzzleGroup create_a_puzzle_group(int group_index, int num_groups_to_complete_before_unlocking, bool skip_unlock_timer,
	                                          bool is_included_in_game_package, string unsigned_url, int bundle_version, bool is_special_group)
	{
		//Give unique packs a unique name.
		string obj_id_pref = is_special_group ? "PremiumGroup" : "PuzzleGroup";
		// The name uses the one-based number padded to two digits, e.g. index 4 gives
		// "PuzzleGroup05".
		GameObject puzzle_group_obj = new GameObject(obj_id_pref + (group_index+1).ToString("D2"));
		PuzzleGroup puzzle_group = puzzle_group_obj.AddComponent<PuzzleGroup>();
		UnityHelper.add_child_to_parent(puzzle_group_obj, gameObject);

		// The inspector list holds one-based group numbers, so group_index is shifted by one
		// before the lookup.
		if(m_groups_to_skip_unlock_timer.Contains(group_index+1))
		{
			skip_unlock_timer = true; // overrides what is passed in
		}

		puzzle_group.init(group_index, num_groups_to_complete_before_unlocking, skip_unlock_timer,
		                  is_included_in_game_package, unsigned_url, bundle_version, is_special_group);

		// Needed if we just download a new group list while the app's still running.
		if (m_has_loaded)
		{
			puzzle_group.load_instance_data();
		}

		// Add to list of puzzles, or puzzle packs depending on which group it is.
		if(is_special_group)
		{
			m_puzzle_pack_groups.Add(puzzle_group);
		}
		else
		{
			m_puzzle_groups.Add(puzzle_group);
		}

		return puzzle_group;
	}

	public bool create_groups_from_bundle_download_info(BundleDownloadInfo download_info, int num_new_groups, int num_new_special_groups)
	{

		//We have to be more careful doing this in this case, because the download info is the only source
		//saying how many groups there are, what their names and details are, etc.

		//Save off our initial count
		int old_special_count = m_puzzle_pack_groups.Count;
		int old_main_group_count = m_puzzle_groups.Count;
		int main_group_info_index = -1;

		// Normal groups
		if(num_new_groups > 0)
		{
			for(int i=0; i<download_info.GroupInfoList.Count; i++)
			{
				if(download_info.GroupInfoList[i].group_number == old_main_group_count+1)
				{
					main_group_info_index = i;
					break;
				}
			}

			if(main_group_info_index == -1)
			{
				Debug.LogError("couldn't find correct group info in JSON!");
				return false;
			}

			// New entries are read consecutively from that starting entry, so the JSON must list
			// the new groups in ascending order without gaps.
			for(int i = old_main_group_count; i < old_main_group_count + num_new_groups; i++)
			{
				if(UnityHelper.ValidIndex(download_info.GroupInfoList,main_group_info_index))
				{
					BundleDownloadInfo.GroupInfo cur_group_info = download_info.GroupInfoList[main_group_info_index];

					string unsigned_url = download_info.get_unsigned_url(cur_group_info.group_number);
					create_a_puzzle_group(i, cur_group_info.groups_until_unlock, cur_group_info.skip_timer, false, unsigned_url, cur_group_info.bundle_version, false);
				}
				else
				{
					// Returning here leaves any groups already created in this call in the list.
					Debug.LogError("something went wrong while creating groups from JSON info!");
					return false;
				}
			
				main_group_info_index++;
			}
		}


		// Special Groups
		if(num_new_special_groups > 0)
		{
			main_group_info_index = -1;
			for(int i=0; i<download_info.SpecialGroupInfoList.Count; i++)
			{
				if(download_info.SpecialGroupInfoList[i].group_number == old_special_count+1)
				{
					main_group_info_index = i;
					break;
				}
			}
			
			if(main_group_info_index == -1)
			{
				Debug.LogError("couldn't find correct group info in JSON!");
				return false;
			}
			
			// Special packs follow the same rule: the first new pack is number old_special_count+1
			// and the rest follow in list order.
			for(int i = old_special_count; i < old_special_count + num_new_special_groups; i++)
			{
				if(UnityHelper.ValidIndex(download_info.SpecialGroupInfoList,main_group_info_index))
				{
					BundleDownloadInfo.SpecialGroupInfo cur_group_info = download_info.SpecialGroupInfoList[main_group_info_index];
					string unsigned_url = download_info.get_special_unsigned_url(cur_group_info.group_number);
					// Downloaded packs never wait on completed groups and never skip a timer
					// unless listed in m_groups_to_skip_unlock_timer.
					PuzzleGroup group = create_a_puzzle_group(i, 0,false, false, unsigned_url, cur_group_info.bundle_version, true);
					group.set_premium_info(cur_group_info.group_name,cur_group_info.description,cur_group_info.texture_path);
				}
				else
				{
					Debug.LogError("something went wrong while creating groups from JSON info!");
					return false;
				}
				
				main_group_info_index++;
			}
		}

		return true;
	}

	private void generate_puzzle_groups()
	{
		//below is how the unlock is arranged for the initial groups coming with the download
		//group 0 and 1 : unlocked from the start.
		//group 2 and 3 : unlock after 1 is complete
		//group 3+ : unlock after two puzzles ahead of it in the group list are complete
		//for example: group 34 will unlock when 32 is complete.

		// generate the initial puzzle groups
		m_puzzle_groups = new List<PuzzleGroup>(NumPackagedPuzzleGroups);
		m_puzzle_pack_groups = new List<PuzzleGroup>(NumPackagedPuzzlePackGroups);

		// create NumGroups small containers to manage and load/unload each group.
		for(int i=0, j=1; i<NumPackagedPuzzleGroups; i++, j++)
		{
			// The first two groups need 0 and 1 completed groups to unlock, every later group
			// needs its position minus one, shifted by two; for example the group at i=33 (j=34)
			// gets 32.
			if(j <= 2)
			{
				create_a_puzzle_group(i, j-1, false, true, string.Empty, 0, false);
			}
			else
			{
				create_a_puzzle_group(i, j-2, false, true, string.Empty, 0, false);
			}
		}

		// Packaged premium packs need no completed groups before unlocking.
		for(int i=0, j=1; i<NumPackagedPuzzlePackGroups; i++, j++)
		{
			create_a_puzzle_group(i, 0, false, true, string.Empty, 0, true);
		}

		//Modify info on puzzle groups that were downloaded.
		if(File.Exists(DownloadManager4Pics.ManifestJSONStoragePath))
		{
			string file_string = File.ReadAllText(DownloadManager4Pics.ManifestJSONStoragePath);
			BundleDownloadInfo download_info = BundleDownloadInfo.parse_download_info_json(file_string);

			if(download_info != null)
			{
				// Groups are appended in manifest order, so their list positions only match their
				// numbers when the manifest lists them in order after the packaged ones.
				foreach (BundleDownloadInfo.GroupInfo pg in download_info.GroupInfoList)
				{
					string unsigned_url = download_info.get_unsigned_url(pg.group_number);
					create_a_puzzle_group(pg.group_number-1, pg.groups_until_unlock, pg.skip_timer, false, unsigned_url, pg.bundle_version, false);
				}

				foreach(BundleDownloadInfo.SpecialGroupInfo pg in download_info.SpecialGroupInfoList)
				{
					string unsigned_url = download_info.get_special_unsigned_url(pg.group_number);
					PuzzleGroup group = create_a_puzzle_group(pg.group_number-1, 0,false, false, unsigned_url, pg.bundle_version, true);
					group.set_premium_info(pg.group_name,pg.description,pg.texture_path);
				}

				// The parsed manifest is handed to the download manager so later size and message
				// lookups can use it.
				DownloadManager4Pics.Instance.BundleDownloadInfo = download_info;
			}
		}
	}

	#region One Time Patch for Advancement Toggle

	/// <summary>
	/// Converts the saved advancement setting to the locked behaviour once; the stored value is
	/// cast straight to the enum, so 0 is Locked, 1 Linear, 2 Original.
	/// </summary>
	private void patch_advancement_to_locked(int former_version)
	{
		// With no saved setting the player is treated as on the original behaviour.
		bool original = true;
		if(PlayerPrefs.HasKey(ADVANCEMENT_CASE_PLAYER_PREF))
		{
			int behavior = PlayerPrefs.GetInt(ADVANCEMENT_CASE_PLAYER_PREF);
			PuzzleAdvancementBehavior advancement = (PuzzleAdvancementBehavior)behavior;

			original = (advancement == PuzzleAdvancementBehavior.Original);
			if(advancement == PuzzleAdvancementBehavior.Linear)
			{
				int num_completed_groups = s_num_completed_groups;

				// Linear play unlocks the two groups after the completed count and locks all later
				// ones; e.g. 5 completed unlocks indices 5 and 6 and locks 7 onward.
				for(int i=0;i<2;i++)
				{
					if(num_completed_groups+i < m_puzzle_groups.Count) {m_puzzle_groups[num_completed_groups+i].set_puzzle_group_locked_state(false);}
				}

				for(int i=num_completed_groups+2; i<m_puzzle_groups.Count; i++)
				{
					m_puzzle_groups[i].set_puzzle_group_locked_state(true);
				}

				//Before 1.3.3, we stored a single player pref for the currently unlocked group, but don't anymore.
				//For the linear case, the currently completed groups can approximate that.
				SaveSystem.delete_key("PGM::curr_group");
	

				PlayerPrefs.SetInt(ADVANCEMENT_CASE_PLAYER_PREF,ADVANCEMENT_CASE_LOCKED_VALUE);
			}
		}

		if(original)
		{
			UnityHelper.debug_output_function_info_only_debug(new object[]{"advancement case study not found or original!"});

			foreach (PuzzleGroup puzz_group in m_puzzle_groups)
			{
				// Groups with any progress are unlocked so that the player keeps access to started
				// groups.
				if(puzz_group.IsPuzzleGroupComplete || (!puzz_group.IsPuzzleGroupComplete && puzz_group.NumberOfPuzzlesCompleted > 0))
				{
					puzz_group.set_puzzle_group_locked_state(false);
				}
			}

			PlayerPrefs.SetInt(ADVANCEMENT_CASE_PLAYER_PREF,ADVANCEMENT_CASE_LOCKED_VALUE);
		}
	}

	#endregion

	// keeps track of the current total time of the card
	public void Update()
	{
		if(CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.update_total_time();
		}
	}

	// listens to every time the user inputs a solution
	// and checks it against the current puzzle group
	private void puzzle_solution_inputted(string puzzle_solution)
	{
		if(CurrentPuzzleGroup != null)
		{
			// Progress is saved right after the puzzle is marked complete so that quitting before
			// the popup keeps it.
			if(CurrentPuzzleGroup.is_solution(puzzle_solution))
			{
				CurrentPuzzleGroup.puzzle_complete();

				// save the game, in case user quits the app it'll show as completed
				save_instance_data_only_for_current_puzzle_group();
				SaveSystem.save_game_state();

				m_num_puzzles_without_using_power++;
				s_num_completed_puzzles++;

				SoundManager.play_sound_static(SoundItem.SoundEnum.GUESS_CORRECT, 0.0f);

				// Records are calculated before the completion event so that listeners see the
				// final amount.
				if(CurrentPuzzleGroup.IsPuzzleGroupComplete && CurrentPuzzleGroup.IsPlatinumMode)
				{
					CurrentPuzzleGroup.calculate_platinum_record_amount();
				}

				if(s_puzzle_completed_event != null)
				{
					s_puzzle_completed_event(CurrentPuzzleGroup);
				}

				if(CurrentPuzzleGroup.IsPuzzleGroupComplete)
				{
					// A platinum group was already counted as completed when loaded, so only the
					// non-platinum branch raises the counters here.
					if(CurrentPuzzleGroup.IsPlatinumMode)
					{
						PowerManager.Instance.change_platinum_record_amount(CurrentPuzzleGroup.CurrentPlatinumRecords, false, false);

						PopupPlatinumComplete platinum_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish) as PopupPlatinumComplete;
						if(platinum_popup != null)
						{
							platinum_popup.show(CurrentPuzzleGroup, true);
						}
					}
					else
					{
						s_num_completed_groups++;
						if(CurrentPuzzleGroup.IsSpecialPack)
						{
							s_num_completed_special_pack_groups++;
						}
					}

					LastPuzzleGroupCompleted = CurrentPuzzleGroup;
					if(s_puzzle_group_completed_event != null)
					{
						s_puzzle_group_completed_event(CurrentPuzzleGroup);
					}
				}
				else
				{
					if(CurrentPuzzleGroup.IsPlatinumMode)
					{
						// No null check here, unlike the finish popup above.
						PopupPlatinumSuccess success_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumSuccess) as PopupPlatinumSuccess;
						success_popup.show(CurrentPuzzleGroup);
					}
				}

				// Platinum puzzles show their own popups, so the plain success popup is only for
				// normal play.
				if(!(CurrentPuzzleGroup.IsPlatinumMode) && PopupUIManager.Instance != null)
				{
					PopupUIManager.Instance.show_popup(PopupBase.PopupType.Success);
				}
			}
			else
			{
				CurrentPuzzleTryAttempts++;
				SoundManager.play_sound_static(SoundItem.SoundEnum.GUESS_INCORRECT, 0.0f);

				if(SolutionUIManager.Instance != null)
				{
					SolutionUIManager.Instance.incorrect_answer_display();
				}

				if(PopupUIManager.Instance != null)
				{
					// The tutorial popup, when shown, takes the place of the try-again popup.
					if(CurrentPuzzleGroup.IsPlatinumMode && PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PlatinumClearPower))
					{
						//No need to do anything. The tutorial popup is the priority.
					}
					else
					{
						PopupUIManager.Instance.show_popup(PopupBase.PopupType.TryAgain);
					}
				}

				if(s_puzzle_incorrect_event != null)
				{
					s_puzzle_incorrect_event(CurrentPuzzleGroup);
				}
			}
		}
	}

	// go to the next puzzle when popup is dismissed
	private void go_to_next_puzzle(PopupBase popup)
	{
		// Only success popups, or the platinum popup when it shows completion, advance the puzzle.
		if(popup.popup_type == PopupBase.PopupType.Success || popup.popup_type == PopupBase.PopupType.PlatinumSuccess
		   || (popup.popup_type == PopupBase.PopupType.PlatinumStartOrFinish && ((PopupPlatinumComplete)popup).ShowingCompletionPopup))
		{
			if(CurrentPuzzleGroup != null)
			{
				// The group is kept because the out-of-puzzles check and the unload must use it
				// after the main screen switch.
				PuzzleGroup prev_group = CurrentPuzzleGroup;

				// we unload the group as soon as it's complete
				if(!(CurrentPuzzleGroup.go_to_next_puzzle()))
				{
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen);

					if(s_puzzle_group_completed_and_popup_dismissed_event != null)
					{
						s_puzzle_group_completed_and_popup_dismissed_event();
					}

					// Only free groups are compared, so premium packs do not trigger the
					// out-of-puzzles popup.
					if(!prev_group.IsPlatinumMode && !prev_group.IsSpecialPack
					   && (s_num_completed_groups-s_num_completed_special_pack_groups) == m_puzzle_groups.Count) // all packaged puzzles are done!
					{
						PopupUIManager.Instance.show_popup(PopupBase.PopupType.OutOfPuzzles);
					}

					prev_group.unload_puzzle_group();
				}
				else if(s_puzzle_completed_and_popup_dismissed_event != null)
				{
					s_puzzle_completed_and_popup_dismissed_event(CurrentPuzzleGroup);
				}
			}
		}
	}

	private void puzzle_loaded_event_listener(Puzzle puzzle)
	{
		CurrentPuzzleTryAttempts = 1;
	}

	public int get_completed_puzzle_count(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index].NumberOfPuzzlesCompleted;
		}

		return 0;
	}

	public int get_total_puzzle_count(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index].TotalNumberOfPuzzles;
		}

		// Returns 1 for an unknown group, so ratios of completed to total never divide by zero.
		return 1;
	}

	public bool is_group_available(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return !m_puzzle_groups[group_index].IsPuzzleGroupComplete && !m_puzzle_groups[group_index].IsPuzzleGroupLocked
				&& m_puzzle_groups[group_index].IsLoadedInMemory;
		}

		return false;
	}

	public bool is_group_pack_available(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_pack_groups, group_index))
		{
			return !m_puzzle_pack_groups[group_index].IsPuzzleGroupComplete && !m_puzzle_pack_groups[group_index].IsPuzzleGroupLocked
				&& m_puzzle_pack_groups[group_index].IsLoadedInMemory;
		}

		return false;
	}

	public PuzzleGroup get_puzzle_group(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index];
		}

		return null;
	}

	public PuzzleGroup get_puzzle_pack_group(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_pack_groups, group_index))
		{
			return m_puzzle_pack_groups[group_index];
		}

		return null;
	}

	public string get_puzzle_group_name(int group_index)
	{
		if(UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index].GroupName;
		}

		// Unknown indices fall back to the index text.
		return group_index.ToString();
	}

	//just handles the state switching bits that are needed already, and functions like those are needed for prem pac purchases.
	public void toggle_auto_dl(bool enabled)
	{
		PuzzleGroupManager.IsGroupAutoDLEnabled = enabled;
	}

	/// <summary>
	/// The number of regular puzzle groups.
	/// </summary>
	public int PuzzleGroupsTotal
	{
		get {  return m_puzzle_groups.Count; }
	}

	public int SpecialPuzzleGroupsTotal
	{
		get { return m_puzzle_pack_groups.Count; }
	}

	public string CurrentPuzzleSolution
	{
		get
		{
			if(CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.CurrentPuzzleSolution;
			}

			return string.Empty;
		}
	}

	public Puzzle CurrentPuzzle
	{
		get
		{
			if(CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.CurrentPuzzle;
			}

			return null;
		}
	}

	public PuzzleGroup CurrentPuzzleGroup
	{
		get
		{
			//Get the correct group that we're loading.
			List<PuzzleGroup> cur_group_array = LoadingSpecialGroup ? m_puzzle_pack_groups : m_puzzle_groups;

			//Only want to handle this if it's valid
			if(UnityHelper.ValidIndex(cur_group_array,m_current_puzzle_group_index))
			{
				return cur_group_array[m_current_puzzle_group_index];
			}

			return null;
		}
	}

	public bool IsCurrentPuzzleGroupComplete
	{
		get
		{
			if(CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.IsPuzzleGroupComplete;
			}

			return false;
		}
	}

	public bool IsCurrentPuzzleGroupPlatinum
	{
		get
		{
			if(CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.IsPlatinumMode;
			}

			return false;
		}
	}

	public static bool IsInPlatinumPuzzle
	{
		get 
		{ 	
			// Uses s_instance directly, so it requires the manager to have been created.
			List<PuzzleGroup> cur_group_array = LoadingSpecialGroup ? s_instance.m_puzzle_pack_groups : s_instance.m_puzzle_groups;
			return s_instance.m_current_puzzle_group_index != -1 && cur_group_array[s_instance.m_current_puzzle_group_index].IsPlatinumMode;
		}
	}

	public bool IsAnyUncompletedPuzzleGroupUnlocked
	{
		get
		{
			foreach(PuzzleGroup puzz_group in m_puzzle_groups)
			{
				if(!puzz_group.IsPuzzleGroupComplete && !puzz_group.IsPuzzleGroupLocked)
				{
					return true;
				}
			}

			return false;
		}
	}

	public TimeSpan ShortestTimeUntilNextUnlock
	{
		get
		{
			// MaxValue means no group has an active timer; the first active timer in list order is
			// returned, not the smallest.
			TimeSpan ts = TimeSpan.MaxValue;
			foreach(PuzzleGroup puzz_group in m_puzzle_groups)
			{
				if(puzz_group.IsLockedTimerActive)
				{
					ts = puzz_group.TimeLeftToUnlock;
					break;
				}
			}

			return ts;
		}
	}

	/// <summary>
	/// Used on app foreground to pop up the ready to unlock popup
	/// </summary>
	public PuzzleGroup LatestUnlockingPuzzleGroup
	{
		//Iterate backwards, as we want to prioritize returning the group with the most time left,
		//since if you've also unlocked an earlier group previously, and returned to two unlocked timers
		//we want it to prefer the most recently unlocked group.

		get
		{
			PuzzleGroup puzz_group = null;

			// Returns null when no group has an active timer.
			for(int i=(m_puzzle_groups.Count-1); i>=0; i--)
			{
				if(m_puzzle_groups[i].IsLockedTimerActive)
				{
					puzz_group = m_puzzle_groups[i];
					break;
				}
			}

			return puzz_group;
		}
	}

	public int CurrentPuzzleTryAttempts
	{
		get; private set;
	}

	public PuzzleGroup LastPuzzleGroupCompleted
	{
		get; private set;
	}

	public static int PuzzlesCompleted
	{
		get{ return s_num_completed_puzzles; }
	}

	public static int PuzzleGroupsCompleted
	{
		get{ return s_num_completed_groups; }
	}

	public static int SpecialPuzzleGroupsCompleted
	{
		get{ return s_num_completed_special_pack_groups; }
	}

	public static int FreePuzzleGroupsCompleted
	{
		get{ return s_num_completed_groups - s_num_completed_special_pack_groups; }
	}

	public static int PuzzleGroupsUntilPlatinum
	{
		get
		{ 
			if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Moviez)
			{
				return int.MaxValue; // Can't have platinum puzzles in Moviez
			}

			// Once any platinum group is started the count is 0; otherwise 9 minus completed
			// groups, never below 0, e.g. 4 completed gives 5.
			return s_has_started_platinum ? 0 : Mathf.Max(GROUPS_UNTIL_PLATINUM_MODE - s_num_completed_groups, 0);
		}
	}

	public bool AreThereUnfinishedPuzzles
	{
		get
		{
			return s_num_completed_groups < PuzzleGroupsTotal + SpecialPuzzleGroupsTotal;
		}
	}

	public int NumPuzzlesWithoutUsingPower
	{
		get { return m_num_puzzles_without_using_power; }
	}

	public int PuzzlePackCost
	{
		get { return m_premium_cost; }
	}

	[SerializeField]
	private Texture m_default_premium_texture;

	public Texture DefaultPremiumTexture
	{
		get { return m_default_premium_texture; }
	}

	public int get_platinum_button_cost(int index)
	{
		if(UnityHelper.ValidIndex(PuzzleGroup.PLATINUM_COST_TO_UNLOCK_IMAGE,index))
		{
			return PuzzleGroup.PLATINUM_COST_TO_UNLOCK_IMAGE[index];
		}
		return 0;
	}

	// functions called from outside of the scope:
	public void skip_puzzle()
	{
		// skip the puzzle, queue up next one if available
		if(CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.go_to_next_puzzle(false);
		}
	}

	public bool solve_letter()
	{
		if(CurrentPuzzle != null)
		{
			return CurrentPuzzle.solve_letter();
		}

		return false;
	}

	public void remove_letter_from_pool()
	{
		if(CurrentPuzzle != null)
		{
			CurrentPuzzle.remove_letter_from_pool();
		}
	}

	public bool are_letters_available_for_removal()
	{
		if(CurrentPuzzle != null)
		{
			return CurrentPuzzle.are_letters_available_for_removal();
		}

		return false;
	}

	public void shuffle_jumbled_letters()
	{
		if(CurrentPuzzle)
		{
			CurrentPuzzle.shuffle_letter_display(CurrentPuzzle.PuzzleJumbledSolution);
		}
	}

	public void show_download_group_popup(int group_index, bool special_group)
	{
		// Only regular group indices pass; special packs are assumed downloaded before they can be
		// bought.
		if(UnityHelper.ValidIndex(m_puzzle_groups, group_index)) //don't have check for special groups because we don't expect them to be buyable until downloaded
		{
			if(DownloadManager4Pics.Instance.BundleDownloadInfo != null)
			{
				string message = string.Empty;
				int size;

				if(!special_group)
				{
					BundleDownloadInfo.GroupInfo gr_info = DownloadManager4Pics.Instance.BundleDownloadInfo.get_group_info(group_index+1);
					if(gr_info != null)
					{
						message = gr_info.message;
						size = gr_info.size_in_kb;
					}
					else
					{
						Debug.LogError("couldn't find desired group # in bundle download info!");
						return;
					}
				}
				else
				{
					BundleDownloadInfo.SpecialGroupInfo gr_info = DownloadManager4Pics.Instance.BundleDownloadInfo.get_special_group_info(group_index+1);
					if(gr_info != null)
					{
						size = gr_info.size_in_kb;
					}
					else
					{
						Debug.LogError("couldn't find desired group # in bundle download info!");
						return;
					}
				}

				PopupDownloadGroup download_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.DownloadGroup) as PopupDownloadGroup;
				if(download_popup != null)
				{
					download_popup.show(group_index, special_group, size, message);
				}					
			}
			else
			{
				Debug.LogWarning("no valid bundle download info available!");
				return;
			}
		}
	}

	public void redownload_available_groups()
	{
		StartCoroutine(redownload_available_groups_coroutine());
	}

	private IEnumerator redownload_available_groups_coroutine()
	{
		for(int i = 0; i < m_puzzle_groups.Count; i++)
		{
			// Waits for any running download before starting the next, so at most one group
			// download is started at a time here.
			while(is_any_puzzle_downloading())
			{
				yield return new WaitForEndOfFrame();
			}
			
			if(!(m_puzzle_groups[i].IsAvailableWithoutDownload))
			{
				if(!m_puzzle_groups[i].try_start_file_download())
				{
					// A failed start pauses five seconds before trying the next group.
					yield return new WaitForSeconds(5.0f);
				}
			}
		}
		
		yield break;
	}

	public bool is_any_puzzle_downloading()
	{
		//Songz
		for(int i=UnityHelper.game_dependent_value(NUM_PACKAGED_PUZZLE_GROUPS_SONGZ,NUM_PACKAGED_PUZZLE_GROUPS_MOVIEZ)-1; i<m_puzzle_groups.Count; i++)
		{
			PuzzleGroup pg = get_puzzle_group(i);
			if(pg != null && pg.CurrentlyLoadingAssetBundle)
			{
				return true;
			}
		}

		//Songz special groups
        if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz)
        {
            // Packs start at index 8, the last packaged pack.
            for(int i=UnityHelper.game_dependent_value(NUM_PACKAGED_PUZZLE_PACK_GROUPS_SONGZ,0)-1; i<m_puzzle_pack_groups.Count; i++)
		    {
			    PuzzleGroup pg = get_puzzle_pack_group(i);
			    if(pg != null && pg.CurrentlyLoadingAssetBundle)
			    {
				    return true;
			    }
		    }
        }

		return false;
	}

	public void puzzle_group_click_failed(int index)
	{
		//Get the correct puzzle set
		List<PuzzleGroup> cur_group_array = LoadingSpecialGroup ? m_puzzle_pack_groups : m_puzzle_groups;

		if(UnityHelper.ValidIndex(cur_group_array, index))
		{
			if(!(cur_group_array[index].IsPuzzleGroupComplete) && cur_group_array[index].IsPuzzleGroupLocked)
			{
				//show locked popup
				PopupLockedGroup locked_group_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.LockedGroup) as PopupLockedGroup;
				
				if (locked_group_popup != null)
				{
					locked_group_popup.show(cur_group_array[index], PowerManager.Instance.CurrentCurrency);
				}
			}
		}
	}

	public void puzzle_group_click_failed_platinum(int index)
	{
		//Get the correct puzzle set
		List<PuzzleGroup> cur_group_array = LoadingSpecialGroup ? m_puzzle_pack_groups : m_puzzle_groups;

		//Headsup Display for the completion status
		if(PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Songz && (cur_group_array[index].IsPuzzleGroupComplete))
		{
			PopupPlatinumComplete platinum_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish) as PopupPlatinumComplete;
			if(platinum_popup != null)
			{
				platinum_popup.show(cur_group_array[index], false);
			}
		}
	}

	private void puzzle_group_platinum_records_reset_listener(PuzzleGroup puzzle_group)
	{
		PowerManager.Instance.change_platinum_record_amount(puzzle_group.CurrentPlatinumRecords, false, true);
	}

	public void start_platinum_timer()
	{
		if(CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.start_platinum_timer();
		}
	}

	public void stop_platinum_timer()
	{
		if(CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.stop_platinum_timer();
		}
	}

	public void unlock_puzzle_group(PuzzleGroup puzzle_group)
	{
		if(puzzle_group && PowerManager.Instance != null)
		{
			// The cost is taken without checking that the player can afford it.
			PowerManager.Instance.change_currency_amount(-puzzle_group.PuzzleGroupUnlockCost);
			puzzle_group.set_puzzle_group_locked_state(false);
		}
	}

	private void on_switch_to_main_menu()
	{
		save_instance_data_only_for_current_puzzle_group();
		// -1 makes CurrentPuzzleGroup null, which also stops time updates in Update.
		switch_to_puzzle_group(-1); // We're in one of the UI screens now, so indicate that we're not in a puzzle group.
	}

	private void first_group_completed_listener()
	{
		s_puzzle_group_completed_and_popup_dismissed_event -= first_group_completed_listener;
	}

	private void handle_platinum_timer_for_sub_screens(GameUIManager.PanelScreenTypes main_screen_type, GameUIManager.PanelScreenTypes sub_screen_type)
	{
		if(CurrentPuzzleGroup != null && CurrentPuzzleGroup.IsPlatinumMode)
		{
			// The platinum timer runs only while no sub screen is open over the puzzle.
			if(sub_screen_type == GameUIManager.PanelScreenTypes.None)
			{
				start_platinum_timer();
			}
			else
			{
				stop_platinum_timer();
			}
		}
	}

	private void reset_num_puzzles_without_using_power(PowerBase unused = null)
	{
		m_num_puzzles_without_using_power = 0;
	}

	//platinum functions
	public void platinum_unlock_image(int picture_index)
	{
		// Only the currently shown platinum image can be bought.
		if(CurrentPuzzle != null && CurrentPuzzleGroup.IsPlatinumMode && picture_index == CurrentPuzzle.CurrentPlatinumImage)
		{
        	if(PowerManager.Instance != null && PowerManager.Instance.can_spend_currency_amount(get_platinum_button_cost(picture_index)))
   			{
   				SoundManager.play_sound_static(SoundItem.SoundEnum.USE_POWER, 0.0f);

   				PowerManager.Instance.change_currency_amount(-get_platinum_button_cost(picture_index));
				CurrentPuzzle.fire_platinum_event(picture_index);
   			}
   			else
   			{
				SoundManager.play_sound_static(SoundItem.SoundEnum.GUESS_INCORRECT, 0.0f);
   				HUDUIManager.Instance.pulsate_hud_element(HUDUIManager.HudElements.Currency);
   			}
		}
	}

	public void switch_to_puzzle_group(int group_index)
	{
		m_current_puzzle_group_index = group_index;
		
		if(CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.load_puzzle();

			if(s_puzzle_group_loaded_event != null)
			{
				s_puzzle_group_loaded_event(CurrentPuzzleGroup);
			}
		}
	}

	private void save_instance_data_only_for_current_puzzle_group()
	{
		if(CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.save_instance_data();
		}
	}

    public void decrement_groups_completed_count()
    {
        s_num_completed_groups--;
    }

	// prepares data to be saved, but DOESNT save it... just yet...
	public void save_instance_data()
	{
		// Saving before loading would overwrite saved progress with empty groups.
		if (m_has_loaded) //Safetly check
		{
			foreach(PuzzleGroup puzz_group in m_puzzle_groups)
			{
				// Complete and locked groups are not saved here.
				if(puzz_group != null && !(puzz_group.IsPuzzleGroupComplete) && !(puzz_group.IsPuzzleGroupLocked))
				{
					puzz_group.save_instance_data();
				}
			}
		}
	}

	// calls final load at end of app intiailization
	public void load_instance_data()
	{
		/////////////////// Change variable puzzle sets if necessary
		Case cs = CaseStudyManager.get_current_case_study_case("ImprovedGroups");
		if(cs != null)
		{
			if(cs.m_parameter_name.Contains("Using"))
			{
				//Replace one pack with another!
				for(int i=0; i<m_replacement_puzzle_groups.Length; i++)
				{
					// Replacement names are one-based group numbers; out-of-range entries are
					// skipped.
					if(MathHelper.within(m_replacement_puzzle_groups[i].m_group_name-1,0,m_puzzle_groups.Count))
					{
						m_puzzle_groups[m_replacement_puzzle_groups[i].m_group_name-1].set_filename(
							m_replacement_puzzle_groups[i].m_group_filename);
					}
				}
			}
		}

		PuzzleGroupManager.IsGroupAutoDLEnabled = SaveSystem.get_bool(PUZZLE_GROUP_MANAGER_AUTO_DL_ENABLED_SAVE_STRING, true);

		int total_records = 0;

		//Do puzzle groups first, puzzle packs afterwards.
		total_records = load_puzzle_instance_data(m_puzzle_groups,total_records);
		total_records = load_puzzle_instance_data(m_puzzle_pack_groups,total_records);

		//now we add up the records from all completed puzzles to find what our current amount should be.
		int records_diff = total_records-PowerManager.Instance.CurrentPlatinumRecords;
		if(records_diff != 0)
		{
			PowerManager.Instance.change_platinum_record_amount(records_diff,false,true);
		}

		// Set last so groups created earlier are not loaded twice.
		m_has_loaded = true;
	}

	/// <summary>
	/// Handler method for filling and loading puzzle data just to avoid double implementation
	/// </summary>
	/// <returns>The new total records.</returns>
	/// <param name="puzzle_groups">Puzzle groups.</param>
	/// <param name="total_records">Total records.</param>
	private int load_puzzle_instance_data(List<PuzzleGroup> puzzle_groups, int total_records)
	{
		if(puzzle_groups != null)
		{
			for(int i=0; i<puzzle_groups.Count; i++)
			{
				PuzzleGroup pg = puzzle_groups[i];
				if(pg != null)
				{
					pg.load_instance_data();
					
					s_num_completed_puzzles += pg.NumberOfPuzzlesCompleted;
					total_records += pg.CurrentPlatinumRecords;
					
					if(pg.IsPlatinumMode)
					{
						PuzzleGroupManager.s_has_started_platinum = true;
					}
					
					// A platinum group counts as completed even if its platinum run is unfinished.
					if(pg.IsPuzzleGroupComplete || pg.IsPlatinumMode)
					{
						s_num_completed_groups++;
						
						if(pg.IsSpecialPack)
						{
							s_num_completed_special_pack_groups++;
						}
					}
 
					// Only unlocked, unfinished groups that need no download are loaded into
					// memory.
					if(!(pg.IsPuzzleGroupComplete) && !(pg.IsPuzzleGroupLocked) && pg.IsAvailableWithoutDownload)
					{
						pg.load_puzzle_group();
					}

					//Set premium info after load.
					if(pg.IsSpecialPack && i < m_built_in_premium_info.Length)
					{
						pg.set_premium_info(m_built_in_premium_info[i].m_group_name,m_built_in_premium_info[i].m_description,m_built_in_premium_info[i].m_texture);
					}
				}
			}
		}

		return total_records;
	}

	/// <summary>
	/// Testing Function
	/// </summary>
	public void unlock_all_premium_groups()
	{
		//Songz special groups
		for(int i=0; i<m_puzzle_pack_groups.Count; i++)
		{
			m_puzzle_pack_groups[i].SpecialPackIsPurchased = true;
		}		
	}
}
