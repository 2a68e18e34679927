using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// One puzzle of a group: four pictures with their credits, the title they share and the tray of
/// jumbled letters. The tray string holds a tile per letter button: a letter, '*' for a tile the
/// remove-letter power took away, or a char below ' ' for a tile solved into that socket (a char of 3
/// is socket 3), as SolutionUIManager reads it.
/// </summary>
public class Puzzle : MonoBehaviour
{
	/// <summary>
	/// The tray has one tile per letter button: the title's letters, then random letters.
	/// </summary>
	public const int NUM_JUMBLED_LETTERS = 14;
	public const int NUM_PICTURES = 4;

	private const char REMOVED_LETTER = '*';
	private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

	/// <summary>
	/// The title, as the Success popup shows it; spaces separate words.
	/// </summary>
	[SerializeField]
	private string m_solution = string.Empty;

	/// <summary>
	/// The line shown above the title on the Success popup.
	/// </summary>
	[SerializeField]
	private string m_song_artist = string.Empty;

	[SerializeField]
	private Texture[] m_textures = new Texture[NUM_PICTURES];

	[SerializeField]
	private string[] m_texture_credits = new string[NUM_PICTURES];

	private string m_jumbled_solution = string.Empty;
	private float m_puzzle_time;
	private float m_idle_time;
	private int m_current_platinum_image;
	private float m_platinum_image_time;

	public static event Action<Puzzle> s_puzzle_loaded_event = null;
	public static event Action<int> s_platinum_puzzle_image_revealed = null;

	#region Properties
	public string PuzzleSolution { get { return m_solution; } }
	public string SongArtist { get { return m_song_artist; } }
	public string PuzzleJumbledSolution { get { return m_jumbled_solution; } }

	/// <summary>
	/// Seconds spent on this puzzle.
	/// </summary>
	public float PuzzleTime { get { return m_puzzle_time; } }

	/// <summary>
	/// Seconds since the player last moved a letter.
	/// </summary>
	public float IdleTime { get { return m_idle_time; } }

	/// <summary>
	/// In platinum mode, the next hidden picture (0-2); 3 once all are shown.
	/// </summary>
	public int CurrentPlatinumImage { get { return m_current_platinum_image; } }

	/// <summary>
	/// The title with a '_' for every letter not yet solved, for a post asking friends for help.
	/// For example "Star Wars 2" with the S solved gives "S _ _ _   _ _ _ _   2".
	/// </summary>
	public string PuzzleBlankSolutionDisplay
	{
		get
		{
			string solution = solution_no_spaces();
			StringBuilder display = new StringBuilder();
			int index = 0;
			foreach (char c in m_solution)
			{
				if (display.Length > 0)
				{
					display.Append(' ');
				}
				if (c == ' ')
				{
					display.Append(' ');
					continue;
				}
				bool shown = is_char_special(c) || m_jumbled_solution.IndexOf((char)index) >= 0;
				display.Append(shown ? solution[index] : '_');
				index++;
			}
			return display.ToString();
		}
	}

	/// <summary>
	/// The letters still in the tray, separated by spaces.
	/// </summary>
	public string PuzzleJumbledSolutionDisplay
	{
		get
		{
			StringBuilder display = new StringBuilder();
			foreach (char c in m_jumbled_solution)
			{
				if (!is_tile_in_tray(c))
				{
					continue;
				}
				if (display.Length > 0)
				{
					display.Append(' ');
				}
				display.Append(c);
			}
			return display.ToString();
		}
	}

	/// <summary>
	/// The picture a post about this puzzle shows: its group and name under the game's image host.
	/// </summary>
	public string PuzzleFacebookImageURL
	{
		get
		{
			string base_url = UnityHelper.game_dependent_value<string>(SocialNetworkingManager.FACEBOOK_BASE_URL_SONGZ, SocialNetworkingManager.FACEBOOK_BASE_URL_MOVIEZ);
			return base_url + group_name() + "/" + name + ".png";
		}
	}
	#endregion

	/// <summary>
	/// Digits and punctuation are not played: they stand in their sockets from the start.
	/// </summary>
	public static bool is_char_special(char c)
	{
		return c != ' ' && !char.IsLetter(c);
	}

	public static bool is_char_special(string text)
	{
		return !string.IsNullOrEmpty(text) && text.Length == 1 && is_char_special(text[0]);
	}

	#region Lifecycle
	/// <summary>
	/// A fresh tray: the title's letters and random letters, shuffled.
	/// </summary>
	public void init()
	{
		string solution = solution_no_spaces();
		List<char> tiles = new List<char>(NUM_JUMBLED_LETTERS);
		foreach (char c in solution)
		{
			if (!is_char_special(c))
			{
				tiles.Add(c);
			}
		}
		while (tiles.Count < NUM_JUMBLED_LETTERS)
		{
			tiles.Add(ALPHABET[UnityEngine.Random.Range(0, ALPHABET.Length)]);
		}
		m_jumbled_solution = shuffle(tiles);
		m_puzzle_time = 0.0f;
		m_idle_time = 0.0f;
		m_current_platinum_image = 0;
		m_platinum_image_time = 0.0f;
	}

	/// <summary>
	/// Before a platinum run: a fresh tray and all three pictures hidden again.
	/// </summary>
	public void reset_puzzle_to_platinum()
	{
		init();
		SaveSystem.delete_key(save_key("jumbled"));
		SaveSystem.delete_key(save_key("time"));
	}

	/// <summary>
	/// Shows this puzzle: its pictures and credits (with the prices of the hidden pictures in
	/// platinum mode), the title's sockets and the tray.
	/// </summary>
	public void load_puzzle(int[] platinum_prices)
	{
		m_idle_time = 0.0f;
		PuzzleUIManager.Instance.set_texture_data((Texture[])m_textures.Clone(), (string[])m_texture_credits.Clone(), platinum_prices);
		listen_to_input(true);
		SolutionUIManager.Instance.create_new_display(m_solution, m_jumbled_solution, special_char_indices(), null,
			SolutionUIManager.CreateDisplayFlags.SetPuzzleSolutionData | SolutionUIManager.CreateDisplayFlags.CreateSolutionArea);

		if (s_puzzle_loaded_event != null)
		{
			s_puzzle_loaded_event(this);
		}
	}

	/// <summary>
	/// The attempt is the socket letters with the title's spaces put back, so it matches the title
	/// in upper case.
	/// </summary>
	public bool is_solution(string attempt)
	{
		return attempt == m_solution.ToUpper();
	}

	public void puzzle_complete()
	{
		listen_to_input(false);
		SaveSystem.delete_key(save_key("jumbled"));
		SaveSystem.delete_key(save_key("time"));
	}

	void OnDestroy()
	{
		listen_to_input(false);
	}
	#endregion

	#region Powers
	/// <summary>
	/// Puts the right letter for the leftmost unsolved socket there for good; false when every
	/// letter is already solved.
	/// </summary>
	public bool solve_letter()
	{
		string solution = solution_no_spaces();
		for (int socket = 0; socket < solution.Length; socket++)
		{
			if (is_char_special(solution[socket]) || m_jumbled_solution.IndexOf((char)socket) >= 0)
			{
				continue;
			}
			int tile = m_jumbled_solution.IndexOf(solution[socket]);
			if (tile < 0)
			{
				return false;
			}
			set_tile(tile, (char)socket);
			List<UILetterSocket> sockets = SolutionUIManager.Instance.UILetterSocketPool;
			UILetterSocket socket_used = socket < sockets.Count ? sockets[socket] : null;
			SolutionUIManager.Instance.create_new_display(m_solution, m_jumbled_solution, special_char_indices(), socket_used,
				SolutionUIManager.CreateDisplayFlags.SolveLetterUsed);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes away one tray letter that the title does not need.
	/// </summary>
	public void remove_letter_from_pool()
	{
		List<int> removable = removable_tiles();
		if (removable.Count == 0)
		{
			return;
		}
		set_tile(removable[UnityEngine.Random.Range(0, removable.Count)], REMOVED_LETTER);
		SolutionUIManager.Instance.create_new_display(m_solution, m_jumbled_solution, special_char_indices(), null,
			SolutionUIManager.CreateDisplayFlags.RemoveLetterUsed);
	}

	public bool are_letters_available_for_removal()
	{
		return removable_tiles().Count > 0;
	}

	/// <summary>
	/// Shows the tray in a new order; solved and removed tiles keep their meaning.
	/// </summary>
	public void shuffle_letter_display(string jumbled_solution)
	{
		m_jumbled_solution = shuffle(new List<char>(jumbled_solution));
		SolutionUIManager.Instance.create_new_display(m_solution, m_jumbled_solution, special_char_indices(), null,
			SolutionUIManager.CreateDisplayFlags.SetPuzzleSolutionData | SolutionUIManager.CreateDisplayFlags.CreateSolutionArea);
	}
	#endregion

	#region Timers
	public void update_total_time(bool is_platinum, bool timer_stopped)
	{
		if (timer_stopped)
		{
			return;
		}
		m_puzzle_time += Time.deltaTime;
		if (!is_platinum || m_current_platinum_image >= PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES.Length)
		{
			return;
		}
		// Each hidden picture shows by itself once its reveal time has passed.
		m_platinum_image_time += Time.deltaTime;
		float total = PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES[m_current_platinum_image];
		PuzzleUIManager.Instance.update_platinum_button_timer(Mathf.Max(total - m_platinum_image_time, 0.0f), total, m_current_platinum_image);
		if (m_platinum_image_time >= total)
		{
			fire_platinum_event(m_current_platinum_image);
		}
	}

	public void update_idle_timer()
	{
		m_idle_time += Time.deltaTime;
	}

	/// <summary>
	/// Shows hidden picture picture_index (0-2), the next one in order; pictures are numbered 1-3
	/// on the screen.
	/// </summary>
	public void fire_platinum_event(int picture_index)
	{
		if (picture_index != m_current_platinum_image || picture_index >= PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES.Length)
		{
			return;
		}
		m_current_platinum_image++;
		m_platinum_image_time = 0.0f;
		if (s_platinum_puzzle_image_revealed != null)
		{
			s_platinum_puzzle_image_revealed(picture_index + 1);
		}
	}

	private void reset_idle_time(UILetterButton unused_button, int unused_socket)
	{
		m_idle_time = 0.0f;
	}

	private void reset_idle_time(UILetterButton unused_button)
	{
		m_idle_time = 0.0f;
	}

	private void listen_to_input(bool listen)
	{
		SolutionUIManager.s_button_set_into_socket_event -= reset_idle_time;
		SolutionUIManager.s_button_moved_into_jumbled_area_event -= reset_idle_time;
		if (listen)
		{
			SolutionUIManager.s_button_set_into_socket_event += reset_idle_time;
			SolutionUIManager.s_button_moved_into_jumbled_area_event += reset_idle_time;
		}
	}
	#endregion

	#region Saving
	/// <summary>
	/// The tray (solved tiles written as 'a' + socket) and the time spent, kept until the puzzle is
	/// solved.
	/// </summary>
	public void save_instance_data()
	{
		StringBuilder tray = new StringBuilder(m_jumbled_solution.Length);
		foreach (char c in m_jumbled_solution)
		{
			tray.Append(c < ' ' ? (char)('a' + c) : c);
		}
		SaveSystem.set_string(save_key("jumbled"), tray.ToString());
		SaveSystem.set_float(save_key("time"), m_puzzle_time);
	}

	public void load_instance_data()
	{
		string tray = SaveSystem.get_string(save_key("jumbled"), string.Empty);
		if (tray.Length == NUM_JUMBLED_LETTERS)
		{
			StringBuilder jumbled = new StringBuilder(tray.Length);
			foreach (char c in tray)
			{
				jumbled.Append(c >= 'a' && c <= 'z' ? (char)(c - 'a') : c);
			}
			m_jumbled_solution = jumbled.ToString();
		}
		m_puzzle_time = SaveSystem.get_float(save_key("time"), m_puzzle_time);
	}

	private string save_key(string suffix)
	{
		return "Puzzle::" + group_name() + "/" + name + "::" + suffix;
	}

	/// <summary>
	/// The group prefab this puzzle came in, as named in Resources.
	/// </summary>
	private string group_name()
	{
		return transform.root.name.Replace("(Clone)", string.Empty);
	}
	#endregion

	#region Helpers
	private string solution_no_spaces()
	{
		return m_solution.Replace(" ", string.Empty).ToUpper();
	}

	private List<int> special_char_indices()
	{
		List<int> indices = new List<int>();
		string solution = solution_no_spaces();
		for (int i = 0; i < solution.Length; i++)
		{
			if (is_char_special(solution[i]))
			{
				indices.Add(i);
			}
		}
		return indices;
	}

	private static bool is_tile_in_tray(char c)
	{
		return c != REMOVED_LETTER && c >= ' ';
	}

	/// <summary>
	/// Tray tiles whose letter appears more often in the tray than the unsolved sockets need it.
	/// </summary>
	private List<int> removable_tiles()
	{
		Dictionary<char, int> needed = new Dictionary<char, int>();
		string solution = solution_no_spaces();
		for (int socket = 0; socket < solution.Length; socket++)
		{
			char letter = solution[socket];
			if (!is_char_special(letter) && m_jumbled_solution.IndexOf((char)socket) < 0)
			{
				needed[letter] = needed.ContainsKey(letter) ? needed[letter] + 1 : 1;
			}
		}
		Dictionary<char, int> kept = new Dictionary<char, int>();
		List<int> removable = new List<int>();
		for (int tile = 0; tile < m_jumbled_solution.Length; tile++)
		{
			char letter = m_jumbled_solution[tile];
			if (!is_tile_in_tray(letter))
			{
				continue;
			}
			int count = kept.ContainsKey(letter) ? kept[letter] : 0;
			if (count < (needed.ContainsKey(letter) ? needed[letter] : 0))
			{
				kept[letter] = count + 1;
			}
			else
			{
				removable.Add(tile);
			}
		}
		return removable;
	}

	private void set_tile(int tile, char value)
	{
		char[] tiles = m_jumbled_solution.ToCharArray();
		tiles[tile] = value;
		m_jumbled_solution = new string(tiles);
	}

	private static string shuffle(List<char> tiles)
	{
		for (int i = tiles.Count - 1; i > 0; --i)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			char swap = tiles[i];
			tiles[i] = tiles[j];
			tiles[j] = swap;
		}
		return new string(tiles.ToArray());
	}
	#endregion
}
