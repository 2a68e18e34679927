/*
 * Keeps the game's saved values in in-memory int, float and string dictionaries behind static get_
 * and set_ calls, and writes them to disk through SaveStateExporter. The first use of Instance
 * finds the scene object named SaveSystem, sets up encryption on the exporter, loads the file into
 * fresh dictionaries and starts a per-frame autosave loop. Every setter raises a shared modified
 * flag, and the autosave loop and save_game_state check it before writing. Booleans are stored as
 * ints, bit arrays as a length key plus one int key per 32 bits, and a quit listener writes a
 * tertiary file from the same data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SaveSystem : MonoBehaviour
{
	private const string SONGZ_SAVE_FILE_NAME = "SongzSave";
	private const string MOVIE_SAVE_FILE_NAME = "MovieSave";
	private const string ENCRYPTION_KEY = "YOUR_SAVE_ENCRYPTION_KEY";
	
	/// <summary>
	/// Multiplying a bit count by this gives the number of 32-bit chunks before rounding up; for
	/// example, 40 bits gives 1.25, which rounds up to 2 chunks.
	/// </summary>
	private const float ONE_OVER_32f = 1f / 32f;
	/// <summary>
	/// Reading this calls the Instance getter, so it can trigger the lazy lookup and load; it
	/// reports false while PuzzleMain.IsGameBuilding is set.
	/// </summary>
	public static bool IsInitialized
	{
		get
		{
			if (PuzzleMain.IsGameBuilding == true)
				return false;
			return Instance!=null;
		}
	} /* IsInitialized */
	
	
	static private SaveSystem s_instance = null;
	static private string s_save_file_name;
	private Dictionary<string, int> m_int_save_data;
	private Dictionary<string, float> m_float_save_data;
	private Dictionary<string, string> m_string_save_data;
	/// <summary>
	/// Raised by every setter; save_game_state, and through it the autosave loop, writes only while
	/// this is true.
	/// </summary>
	private static bool s_save_data_modified;
	private static bool s_autosave_enabled = true;
	private static float s_autosave_interval_seconds = 60;
	/// <summary>
	/// Passed by reference to the loader and to each save, and incremented after each successful
	/// load or save.
	/// </summary>
	private static uint s_save_file_counter = 0;
	

	public static string SaveFileName
	{
		get
		{
			if (string.IsNullOrEmpty(s_save_file_name) == true)
			{
				// Computed once from the two name constants by UnityHelper.game_dependent_value
				// and cached for later calls.
				s_save_file_name = UnityHelper.game_dependent_value<string>(SONGZ_SAVE_FILE_NAME, MOVIE_SAVE_FILE_NAME);
			}
			return s_save_file_name;
		}
	} /* SaveFileName */
	
	
	public static SaveSystem Instance
	{
		get
		{
			// Lazy setup runs only on first access outside a game build; encryption is configured
			// before load_game_state so the file is read with those settings.
			if (s_instance == null && PuzzleMain.IsGameBuilding == false)
			{
				s_instance = GameObject.Find("SaveSystem").GetComponent<SaveSystem>();
				SaveStateExporter.set_encryption_key(ENCRYPTION_KEY);
				SaveStateExporter.set_file_encryption(true);
				s_instance.load_game_state();
				if (s_autosave_enabled == true && s_instance != null)
				{
					// The autosave loop runs on this component, so it stops if the component's
					// coroutines are stopped or its object is deactivated.
					s_instance.StartCoroutine(save_to_file_coroutine());
				}
			}
			return s_instance;
		}
	} /* Instance */

	
	private void Awake()
	{
		// Only copies that wake after Instance has already been resolved are destroyed, because
		// s_instance stays null until the first access.
		if (s_instance!=null && s_instance!=this)
		{
			Object.Destroy(gameObject);
		}
	} /* Awake() */
	
	
	private static IEnumerator save_to_file_coroutine()
	{
		// The timer keeps counting while nothing is modified, so the first change after the
		// interval has passed is saved on the loop's next pass.
		float save_timer = 0;

		while (s_autosave_enabled == true)
		{
			save_timer += Time.deltaTime;
			if (s_save_data_modified == true && save_timer >= s_autosave_interval_seconds)
			{
				save_timer = 0;
				save_game_state();
			}
			// One pass per frame; the loop exits on the first pass after disable_autosave clears
			// the flag.
			yield return new WaitForEndOfFrame();
		}
	} /* save_to_file_coroutine() */

	
	private void load_game_state()
	{
		load_game_state(SaveFileName);
	} /* load_game_state() */
	

	public void load_game_state(string file_name)
	{
		CodeProfiler.start_trace();
		// New dictionaries replace the old ones before loading, so a reload discards any in-memory
		// values that were not saved.
		m_int_save_data = new Dictionary<string, int>();
		m_float_save_data = new Dictionary<string, float>();
		m_string_save_data = new Dictionary<string, string>();
		bool loaded_from_file = SaveStateExporter.load_game_state_from_file(file_name, m_int_save_data, m_float_save_data, m_string_save_data, ref s_save_file_counter);
		if (loaded_from_file == true)
		{
			s_save_file_counter++;
		}
		// Removed first, so repeated loads keep a single quit subscription.
		SessionManager.OnApplicationQuitEvent -= on_application_quit_listener;
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;

		CodeProfiler.end_trace();
	} /* load_game_state() */
	
	
	private void on_application_quit_listener()
	{
		// Writes on quit without checking the modified flag, and does not advance the counter.
		SaveStateExporter.save_tertiary_file(SaveFileName, m_int_save_data, m_float_save_data, m_string_save_data, s_save_file_counter);
	}

	
	public static void save_game_state()
	{
		save_game_state(SaveFileName);
	} /* save_game_state() */
	
	
	public static void save_game_state(string file_name)
	{
		CodeProfiler.start_trace();
		// This goes through the Instance getter, so a save can itself initialize the system and
		// load the file first.
		if (Instance == null)
		{
			Debug.LogError("Can't save, the save system is not initialized!");
			CodeProfiler.end_trace();
			return;
		}
		if (s_save_data_modified == true)
		{
			// The counter is incremented only when the exporter reports success, so a failed write
			// reuses the same value next time.
			bool saved_to_file = SaveStateExporter.save_game_state_to_file(file_name, Instance.m_int_save_data, Instance.m_float_save_data, Instance.m_string_save_data, s_save_file_counter);
			if (saved_to_file == true)
			{
				s_save_file_counter++;
			}
		}
		
		CodeProfiler.end_trace();
	} /* save_game_state()() */
	

	public static void enable_autosave(float autosave_timer)
	{
		if (Instance != null)
		{
			s_autosave_enabled = true;
			s_autosave_interval_seconds = autosave_timer;

			// restart coroutine in case it crashed for some reason last run through
			Instance.StopAllCoroutines();
			Instance.StartCoroutine(save_to_file_coroutine());
		}
		else
		{
			Debug.LogError("Save System is not initialized!");
		}
	} /* enable_autosave() */

	
	public static void disable_autosave()
	{
		s_autosave_enabled = false;
	} /* disable_autosave() */
	
	
	public static bool get_bool(string variable_name, bool default_value)
	{
		// Stored as 0 or 1 through the int dictionary; any nonzero stored int reads back as true.
		int save_value = get_int(variable_name, System.Convert.ToInt32(default_value));
		return System.Convert.ToBoolean(save_value);
	} /* get_bool() */
	
	
	public static int get_int(string variable_name, int default_value)
	{
		// A missing key returns default_value without a log; only a missing instance or dictionary
		// logs an error.
		if(Instance!=null && Instance.m_int_save_data!=null)
		{
			int value;
			if(Instance.m_int_save_data.TryGetValue(variable_name, out value))
				return value;
			else
				return default_value;
		}
		else
		{
			Debug.LogError("m_int_save_data is null!");
			return default_value;
		}
	} /* get_int() */
	
	
	public static float get_float(string variable_name, float default_value)
	{
		if(Instance!=null && Instance.m_float_save_data!=null)
		{
			float value;
			if(Instance.m_float_save_data.TryGetValue(variable_name, out value))
				return value;
			else
				return default_value;
		}
		else
		{
			Debug.LogError("m_float_save_data is null!");
			return default_value;
		}
	} /* get_float() */


	public static BitArray get_bit_array(string prefix, int default_size, bool default_value = false)
	{
		// The stored length is kept under prefix+"len" and reads as -1 when absent; a length of 0
		// or less falls through to a fresh array of default_size.
		int length = get_int(prefix + "len", -1);
		if (length > 0)
		{
			BitArray bit_array;
			// The result takes the larger of the stored length and default_size; for example, a
			// stored 40 with default_size 100 gives 100 bits.
			if (default_size > length)
			{
				bit_array = new BitArray(default_size, default_value);
			}
			else
			{
				bit_array = new BitArray(length, default_value);
			}
			// Chunk keys are the prefix plus a two-digit index such as "00" or "01"; for 40 stored
			// bits, chunks 0 and 1 are read, and bits past the last chunk keep default_value.
			for (int i = 0; i < Mathf.CeilToInt(length * ONE_OVER_32f); i++)
			{
				int accumulator = get_int(prefix + i.ToString("00"), 0);
				for (int j = 0; j < 32 && i * 32 + j < bit_array.Count; j++)
				{
					// Bit j of chunk i becomes element i*32+j, lowest bit first.
					bit_array[i * 32 + j] = (((accumulator >> j) & 1) == 1);
				}
			}
			return bit_array;
		}
		else
		{
			return new BitArray(default_size, default_value);
		}
	} /* get_bit_array() */
	
	
	public static string get_string(string variable_name, string default_value)
	{
		if(Instance!=null && Instance.m_string_save_data!=null)
		{
			string value;
			if(Instance.m_string_save_data.TryGetValue(variable_name, out value))
				return value;
			else
				return default_value;
		}
		else
		{
			Debug.LogError("m_string_save_data is null!");
			return default_value;
		}
	} /* get_string() */
	
	
	public static void set_bool(string variable_name, bool save_value)
	{
		int int_value = System.Convert.ToInt32(save_value);
		set_int(variable_name, int_value);
		s_save_data_modified = true;
	} /* set_bool() */
	
	
	public static void set_int(string variable_name, int save_value)
	{
		if(Instance!=null && Instance.m_int_save_data!=null)
		{
			// Indexer assignment adds a new key or overwrites an existing one.
			Instance.m_int_save_data[variable_name] = save_value;
		}
		else
		{
			Debug.LogError("s_int_save_data is null!");
		}
		
		s_save_data_modified = true;
	} /* set_int() */
	
	
	
	public static void set_float(string variable_name, float save_value)
	{
		if(Instance!=null && Instance.m_float_save_data!=null)
		{
			Instance.m_float_save_data[variable_name] = save_value;
		}
		else
		{
			Debug.LogError("m_float_save_data is null!");
		}
		s_save_data_modified = true;
	} /* set_float() */
	
	
	public static void set_bit_array(string prefix, BitArray bit_array)
	{
		// Writes the length first, then one int per 32 bits; for example, 40 bits produce
		// prefix+"len" = 40, prefix+"00" and prefix+"01", and the last holds bits 32 to 39 in its
		// low 8 bits.
		set_int(prefix + "len", bit_array.Length);
		for (int i = 0; i < Mathf.CeilToInt(bit_array.Length * ONE_OVER_32f); i++)
		{
			int accumulator = 0;
			for (int j = 0; j < 32 && i * 32 + j < bit_array.Count; j++)
			{
				// Setting bit 31 makes the packed int negative; get_bit_array reads it back with
				// the same shifts.
				accumulator |= (bit_array[i * 32 + j] == true ? 1 : 0) << (j & 0x1f);
			}
			set_int(prefix + i.ToString("00"), accumulator);
		}
		s_save_data_modified = true;
	} /* set_bit_array() */
	
	
	public static void set_string(string variable_name, string save_value)
	{
		if(Instance!=null && Instance.m_string_save_data!=null)
		{
			Instance.m_string_save_data[variable_name] = save_value;
		}
		else
		{
			Debug.LogError("m_string_save_data is null!");
		}
		s_save_data_modified = true;
	} /* set_string() */
	
	
	public static bool has_key(string key)
	{
		// Instance in a boolean context uses Unity's object test, and unlike save_system_has_key
		// this also checks PlayerPrefs.
		return (Instance
			&& (Instance.m_int_save_data.ContainsKey(key)
			|| Instance.m_float_save_data.ContainsKey(key)
			|| Instance.m_string_save_data.ContainsKey(key)))
			|| PlayerPrefs.HasKey(key) == true;
	} /* has_key() */
	
	
	public static bool save_system_has_key(string key)
	{
		return (Instance
			&& (Instance.m_int_save_data.ContainsKey(key)
			|| Instance.m_float_save_data.ContainsKey(key)
			|| Instance.m_string_save_data.ContainsKey(key)));
	} /* save_system_has_key() */

	
	public static void delete_key(string key)
	{
		if (Instance)
		{
			// Removes the key only from the first of the int, float and string dictionaries that
			// holds it, then always from PlayerPrefs.
			if (Instance.m_int_save_data.ContainsKey(key) == true)
			{
				Instance.m_int_save_data.Remove(key);
			}
			else if (Instance.m_float_save_data.ContainsKey(key) == true)
			{
				Instance.m_float_save_data.Remove(key);
			}
			else if (Instance.m_string_save_data.ContainsKey(key) == true)
			{
				Instance.m_string_save_data.Remove(key);
			}
		}
		
		PlayerPrefs.DeleteKey(key);
	} /* delete_key() */
	
	
	public static void delete_save_files()
	{
		SaveStateExporter.delete_save_files(SaveFileName);
	} /* delete_save_files() */
	
	
	public static void delete_all_save_data()
	{
		// Clears PlayerPrefs and the save files; the in-memory dictionaries of a live instance
		// keep their values.
		PlayerPrefs.DeleteAll();
		delete_save_files();
	} /* delete_all_save_data() */
	
	
}
