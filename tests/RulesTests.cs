/*
 * Checks the core game rules directly on the game classes, running the game in process through
 * GameStart and PlayerLoop instead of through player commands. The puzzle tests build a tray with
 * init or play one through solve_letter and remove_letter_from_pool. The group tests either finish
 * groups or mark them finished through SaveSystem bit arrays, then restart on the same folder. The
 * save tests write through SaveStateExporter with a fixed key and read the raw files back. letters
 * and sorted reduce titles and trays to strings that can be compared, and load and start_saving
 * wrap the exporter's setup and reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the core loop rests on, on the classes: the puzzle's tray, the groups' unlock wait
/// and cost, the save data's bit arrays and the save files.
/// </summary>
public class RulesTests
{
	private static string letters(string text)
	{
		// Keeps only the letters, upper-cased, so "No. 9" gives "NO"; this is the part of a title
		// that needs tray tiles.
		return new string(text.ToUpper().Where(char.IsLetter).ToArray());
	}

	private static string sorted(IEnumerable<char> text)
	{
		// Sorting lets two trays be compared as bags of tiles, whatever their order.
		return new string(text.OrderBy(c => c).ToArray());
	}

	[Fact]
	public void a_fresh_tray_holds_the_titles_letters_and_filler_and_the_answer_is_the_spaced_upper_case_title()
	{
		GameStart.in_process();
		GameObject view = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("MoviePuzzlePrefabs/Puzzles01"));
		// Puzzle05 is used because its title has a period, so the special-character rules are
		// exercised.
		Puzzle puzzle = view.GetComponentsInChildren<Puzzle>().First(candidate => candidate.name == "Puzzle05");
		string title = puzzle.PuzzleSolution;
		Assert.Contains(".", title);
		Assert.True(Puzzle.is_char_special('9') && Puzzle.is_char_special('.') && Puzzle.is_char_special('\''));
		Assert.False(Puzzle.is_char_special('a') || Puzzle.is_char_special('Z') || Puzzle.is_char_special(' '));
		// init shuffles the tray, so twenty runs check the tray rules across several random
		// layouts.
		for (int run = 0; run < 20; run++)
		{
			puzzle.init();
			List<char> tray = puzzle.PuzzleJumbledSolution.ToList();
			Assert.Equal(Puzzle.NUM_JUMBLED_LETTERS, tray.Count);
			Assert.All(tray, tile => Assert.InRange(tile, 'A', 'Z'));
			foreach (char letter in letters(title))
			{
				// Removing each title letter from the list checks counts as well: a title with two
				// Es needs two E tiles.
				Assert.True(tray.Remove(letter), "no " + letter + " in the tray");
			}
		}
		// is_solution wants the title upper-cased with its spaces kept; the mixed-case title and
		// the upper-cased title without spaces both fail.
		Assert.True(puzzle.is_solution(title.ToUpper()));
		Assert.False(puzzle.is_solution(title));
		Assert.False(puzzle.is_solution(title.ToUpper().Replace(" ", "")));
	}

	[Fact]
	public void solve_letter_fills_the_leftmost_unsolved_socket_for_good_and_the_last_one_completes_the_puzzle()
	{
		GameStart.in_process_game();
		PuzzleGroup group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
		Puzzle puzzle = group.CurrentPuzzle;
		string title = letters(puzzle.PuzzleSolution);
		for (int socket = 0; socket < title.Length; socket++)
		{
			string before = puzzle.PuzzleJumbledSolution;
			Assert.True(puzzle.solve_letter());
			string after = puzzle.PuzzleJumbledSolution;
			// Exactly one tile changes per call: it held the title's next letter and now holds the
			// socket's index as a char code, which is how the tray records which tile went to
			// which socket.
			int[] changed = Enumerable.Range(0, before.Length).Where(tile => before[tile] != after[tile]).ToArray();
			Assert.Single(changed);
			Assert.Equal(title[socket], before[changed[0]]);
			Assert.Equal((char)socket, after[changed[0]]);
			UILetterButton placed = SolutionUIManager.Instance.UILetterSocketPool[socket].ButtonInSocket;
			Assert.Equal(title[socket].ToString(), placed.LabelText);
			// The placed button is permanently solved, so later taps cannot move it back to the
			// tray.
			Assert.True(placed.is_letter_on_button_permanently_solved());
		}
		// With every socket filled there is nothing left to solve; the last fill completed the
		// puzzle and counted it in the group.
		Assert.False(puzzle.solve_letter());
		Assert.Equal(1, group.NumberOfPuzzlesCompleted);
	}

	[Fact]
	public void a_title_past_the_sockets_shows_none_one_too_wide_shows_the_error_tiles_alone_and_the_next_title_lays_out_as_usual()
	{
		GameStart.in_process_game();
		PlayerLoop.run_seconds(1);
		SolutionUIManager display = SolutionUIManager.Instance;
		Puzzle puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		string tray = puzzle.PuzzleJumbledSolution;
		Func<string> tiles = () => new string(display.UILetterButtonPool.Where(tile => tile.gameObject.activeSelf).Select(tile => tile.CharacterOnButton).ToArray());
		SolutionUIManager.CreateDisplayFlags flags = SolutionUIManager.CreateDisplayFlags.SetPuzzleSolutionData | SolutionUIManager.CreateDisplayFlags.CreateSolutionArea;

		// The tray's fourteenth tile is char 14, the form a tile takes once it is placed in socket
		// 14, and the word breaks reach 20; this title lays out with no sockets at all.
		display.create_new_display("No. 9 Beyond The Sockets 9", tray.Substring(0, 13) + (char)14, new List<int> { 2, 3, 20 }, null, flags);
		Assert.DoesNotContain(display.UILetterSocketPool, socket => socket.gameObject.activeSelf);
		// Console.Error is captured while the 13 tiles are tapped, because exceptions there are
		// logged rather than thrown.
		TextWriter console = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		foreach (UILetterButton tile in display.UILetterButtonPool.Take(13))
		{
			UICamera.tap(tile.gameObject);
		}
		Console.SetError(console);
		Assert.DoesNotContain("Exception", log.ToString());

		display.create_new_display("Unstoppable", tray, new List<int>(), null, flags);
		// "Unstoppable" with no breaks shows only the tiles spelling TOOLONGONELINE.
		Assert.Equal("TOOLONGONELINE", tiles());
		// After shuffle_letter_display, the tiles are the tray's again and one socket is active
		// per letter of the current puzzle's title.
		puzzle.shuffle_letter_display(tray);
		Assert.Equal(sorted(tray), sorted(tiles()));
		Assert.Equal(letters(puzzle.PuzzleSolution).Length, display.UILetterSocketPool.Count(socket => socket.gameObject.activeSelf));
		display.create_new_display("Unstoppable", tray, new List<int>(), null, flags);
		// Laying out the too-wide title once more again shows no sockets, so the sockets from the
		// layout before are cleared.
		Assert.DoesNotContain(display.UILetterSocketPool, socket => socket.gameObject.activeSelf);
	}

	[Fact]
	public void remove_letter_spares_the_letters_the_title_still_needs_and_the_tray_survives_a_restart()
	{
		string folder = GameStart.in_process_game();
		Puzzle puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		string title = letters(puzzle.PuzzleSolution);
		Assert.True(puzzle.solve_letter());
		for (int removed = 0; puzzle.are_letters_available_for_removal(); removed++)
		{
			// The bound stops an endless loop if are_letters_available_for_removal never turns
			// false.
			Assert.True(removed < Puzzle.NUM_JUMBLED_LETTERS);
			puzzle.remove_letter_from_pool();
		}
		string tray = puzzle.PuzzleJumbledSolution;
		// After one solved letter, the tray keeps exactly the title's other letters; the first
		// letter went to a socket as an index and is no longer a letter.
		Assert.Equal(sorted(title.Substring(1)), sorted(tray.Where(char.IsLetter)));
		// Removed tiles become '*': the title's letters stay (one of them as a socket index), so
		// the stars number NUM_JUMBLED_LETTERS minus the title length.
		Assert.Equal(Puzzle.NUM_JUMBLED_LETTERS - title.Length, tray.Count(tile => tile == '*'));
		puzzle.remove_letter_from_pool();
		// A removal with nothing left to remove leaves the tray as it was.
		Assert.Equal(tray, puzzle.PuzzleJumbledSolution);

		// Pausing stops the first game's frames before a second game starts on the same folder,
		// and that second game must load the same tray.
		PlayerLoop.pause();
		GameStart.in_process_game(folder);
		Assert.Equal(tray, PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleJumbledSolution);
	}

	[Fact]
	public void finishing_a_group_starts_the_waits_of_the_groups_it_opens_doubled_behind_a_fresh_wait_and_priced_by_minutes_left()
	{
		GameStart.in_process_game();
		PuzzleGroupManager manager = PuzzleGroupManager.Instance;
		PuzzleGroup first = manager.CurrentPuzzleGroup;
		for (int puzzle = 0; puzzle < PuzzleGroup.NUM_PUZZLES_IN_GROUP; puzzle++)
		{
			// solve_letter on the manager fills one socket per call and returns false once the
			// puzzle is done; Next then opens the following puzzle.
			while (manager.solve_letter())
			{
			}
			PlayerLoop.run_seconds(1);
			UICamera.tap(GameObject.Find("PopupUIManager/Success/Next"));
			PlayerLoop.run_seconds(1);
		}
		Assert.True(first.IsPuzzleGroupComplete);
		Assert.Equal(1, PuzzleGroupManager.PuzzleGroupsCompleted);
		PuzzleGroup second = manager.get_puzzle_group(1);
		PuzzleGroup third = manager.get_puzzle_group(2);
		// Finishing one group gives the group it opens a 60-minute wait, and the group queued
		// behind that fresh wait gets double, 120 minutes; only these two timers run.
		Assert.Equal(60.0f, second.TotalTimeToUnlockMinutes);
		Assert.Equal(120.0f, third.TotalTimeToUnlockMinutes);
		Assert.True(third.IsLockedTimerActive && !manager.get_puzzle_group(3).IsLockedTimerActive);
		// The costs follow the minutes left, 30 coins for 60 minutes and 60 for 120, and unlocking
		// takes that cost from CurrentCurrency.
		Assert.Equal(30, second.PuzzleGroupUnlockCost);
		Assert.Equal(60, third.PuzzleGroupUnlockCost);
		int coins = PowerManager.Instance.CurrentCurrency;
		manager.unlock_puzzle_group(second);
		Assert.Equal(coins - 30, PowerManager.Instance.CurrentCurrency);
		Assert.False(second.IsPuzzleGroupLocked);
	}

	[Fact]
	public void the_wait_grows_an_hour_a_finished_group_up_to_twelve_hours()
	{
		string folder = GameStart.in_process_game();
		// Paused first, so the running game takes no more frames while its save data is changed
		// and saved.
		PlayerLoop.pause();
		for (int group = 0; group < 13; group++)
		{
			// A full status array marks every puzzle of groups 0 to 12 as solved, which the
			// reloaded game counts as 13 finished groups.
			SaveSystem.set_bit_array("PG_" + group + "::puzzle_status", new BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true));
		}
		SaveSystem.save_game_state();
		GameStart.in_process_game(folder);
		PuzzleGroupManager manager = PuzzleGroupManager.Instance;
		Assert.Equal(13, PuzzleGroupManager.PuzzleGroupsCompleted);
		// Thirteen finished groups would give 13 hours, but the wait stops at 12 hours (720
		// minutes); the next group doubles that to 1440, and the one after it has no timer.
		Assert.Equal(720.0f, manager.get_puzzle_group(13).TotalTimeToUnlockMinutes);
		Assert.Equal(1440.0f, manager.get_puzzle_group(14).TotalTimeToUnlockMinutes);
		Assert.False(manager.get_puzzle_group(15).IsLockedTimerActive);
	}

	[Fact]
	public void a_status_bit_array_round_trips_in_32_bit_words_with_bit_31_as_the_sign()
	{
		GameStart.in_process_game();
		foreach (int length in new[] { 16, 32, 33 })
		{
			string prefix = "PG_bits" + length + "::";
			BitArray bits = new BitArray(length);
			for (int i = 0; i < length; i++)
			{
				// Every third bit, bit 31 and the last bit are set, so bit 31 is set for lengths
				// 32 and 33, and length 33 puts a bit past the first word.
				bits[i] = i % 3 == 0 || i == 31 || i == length - 1;
			}
			SaveSystem.set_bit_array(prefix, bits);
			// The length is stored under "len"; a second word "01" exists only past 32 bits, and
			// word "00", read as a signed 32-bit int, is negative exactly when bit 31 is set.
			Assert.Equal(length, SaveSystem.get_int(prefix + "len", 0));
			Assert.Equal(length > 32, SaveSystem.save_system_has_key(prefix + "01"));
			Assert.Equal(length >= 32, SaveSystem.get_int(prefix + "00", 0) < 0);
			// The stored length wins over the default of 16 passed to get_bit_array.
			Assert.Equal(bits.Cast<bool>(), SaveSystem.get_bit_array(prefix, 16).Cast<bool>());
		}
		// With nothing stored, get_bit_array returns the default length filled with the default
		// value.
		Assert.Equal(new BitArray(16, true).Cast<bool>(), SaveSystem.get_bit_array("PG_none::", 16, true).Cast<bool>());
	}

	/// <summary>
	/// The -5 checks that a negative int survives the round trip, as a status word with bit 31 set
	/// would need to.
	/// </summary>
	private static Dictionary<string, int> s_ints = new Dictionary<string, int> { { "coins", 1234 }, { "PG_0::puzzle_status00", -5 } };
	private static Dictionary<string, float> s_floats = new Dictionary<string, float> { { "Puzzle::Puzzles01/Puzzle01::time", 2.5f } };

	private static Dictionary<string, string> state(string tray)
	{
		return new Dictionary<string, string> { { "Puzzle::Puzzles01/Puzzle01::jumbled", tray } };
	}

	private static uint load(out Dictionary<string, string> strings, Dictionary<string, int> ints = null, Dictionary<string, float> floats = null)
	{
		strings = new Dictionary<string, string>();
		// The counter starts at 99, so the value returned can only have come from the file.
		uint counter = 99;
		Assert.True(SaveStateExporter.load_game_state_from_file("RulesSave", ints ?? new Dictionary<string, int>(), floats ?? new Dictionary<string, float>(), strings, ref counter));
		return counter;
	}

	private static string start_saving()
	{
		string folder = GameStart.in_process();
		// Every save test uses the same key with file encryption on, so the tests can decrypt the
		// files themselves with "rules-key".
		SaveStateExporter.set_encryption_key("rules-key");
		SaveStateExporter.set_file_encryption(true);
		return folder;
	}

	[Fact]
	public void a_save_file_has_a_version_and_header_then_rc4_data_that_loads_back_equal()
	{
		string folder = start_saving();
		Assert.True(SaveStateExporter.save_game_state_to_file("RulesSave", s_ints, s_floats, state("BUNKERaSUNDAY*"), 7));
		byte[] file = File.ReadAllBytes(Path.Combine(folder, "RulesSave_A.sav"));
		// The first byte is 3, followed by four uints in machine byte order whose last is the save
		// counter, 7 here; the data after byte 17 is RC4-encrypted with the key.
		Assert.Equal(3, file[0]);
		uint[] header = new uint[4];
		Buffer.BlockCopy(file, 1, header, 0, 16);
		Assert.Equal(new uint[] { 16, 0, 1, 7 }, header);
		byte[] data = file.Skip(17).ToArray();
		Assert.DoesNotContain("BUNKERaSUNDAY*", Encoding.ASCII.GetString(data));
		Assert.True(RenleRia.Crypto.gc_rc4_byte_decrypt(data, "rules-key"));
		Assert.Contains("BUNKERaSUNDAY*", Encoding.ASCII.GetString(data));

		Dictionary<string, int> ints = new Dictionary<string, int>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Assert.Equal(7u, load(out Dictionary<string, string> strings, ints, floats));
		Assert.Equal(s_ints, ints);
		Assert.Equal(s_floats, floats);
		Assert.Equal(state("BUNKERaSUNDAY*"), strings);

		// Saved with no strings it loads back with none; its data cut short, it fails to load.
		Assert.True(SaveStateExporter.save_game_state_to_file("RulesSave", s_ints, s_floats, null, 8));
		Assert.Equal(8u, load(out strings, ints, floats));
		Assert.Empty(strings);
		string newest = Path.Combine(folder, "RulesSave_B.sav");
		// The file keeps its 17-byte header but only 10 bytes of data, and the load then fails
		// outright instead of turning to the older A file.
		File.WriteAllBytes(newest, File.ReadAllBytes(newest).Take(27).ToArray());
		uint counter = 0;
		Assert.False(SaveStateExporter.load_game_state_from_file("RulesSave", ints, floats, strings, ref counter));
	}

	[Fact]
	public void saves_alternate_between_a_and_b_and_a_damaged_newest_file_falls_back_to_the_other()
	{
		string folder = start_saving();
		string newest = Path.Combine(folder, "RulesSave_A.sav");
		for (uint counter = 0; counter < 3; counter++)
		{
			Assert.True(SaveStateExporter.save_game_state_to_file("RulesSave", s_ints, s_floats, state("TRAY" + counter), counter));
		}
		// Counters 0, 1 and 2 went to A, B and A in turn; the counter is the fourth header uint,
		// at byte 13 (1 + 3 × 4).
		Assert.Equal(2, BitConverter.ToInt32(File.ReadAllBytes(newest), 13));
		Assert.Equal(1, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(folder, "RulesSave_B.sav")), 13));
		Assert.Equal(2u, load(out Dictionary<string, string> strings));
		Assert.Equal(state("TRAY2"), strings);

		byte[] good = File.ReadAllBytes(newest);
		byte[] bad_header = (byte[])good.Clone();
		bad_header[1] = 99;
		// A file cut off inside its header, or one whose first header uint is changed from 16 to
		// 99, is passed over, and the B file with counter 1 loads instead.
		foreach (byte[] damaged in new[] { good.Take(10).ToArray(), bad_header })
		{
			File.WriteAllBytes(newest, damaged);
			Assert.Equal(1u, load(out strings));
			Assert.Equal(state("TRAY1"), strings);
		}
	}
}
