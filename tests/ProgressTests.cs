/*
 * Plays the game in this process by tapping through the UI and checks coins, powers, hint popups,
 * group locks, page loading and sounds. start clears the tutorial tips; spell taps tray tiles
 * letter by letter, and solve and answer_wrong build on it using the current puzzle's solution as
 * the answer. The checks read state from PowerManager, PuzzleGroupManager, SolutionUIManager and
 * the save system, from label text found by scene path, and from the clips recorded by the audio
 * stub. Because every test shares the same singletons and scene, each one begins with start so
 * that it has a fresh game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// Powers, hint popups, group pages and locks, and sounds, played by taps in this process.
/// </summary>
public class ProgressTests
{
	private const string PUZZLE = "GameUIManager/Screens/PuzzleScreen";
	private const string PANEL = "PopupUIManager/PowerPanel";
	private const string HINTS = "GameUIManager/Screens/Hints/Showing/";
	private const string LOCKED = "PopupUIManager/LockedGroup";
	private const string GROUPS = "GameUIManager/Screens/MainScreen/Groups";
	private const string GROUP_1 = "GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage0/Row1/Group1";
	private const string GROUP_2 = "GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage0/Row1/Group2";

	/// <summary>
	/// The current puzzle's solution, which the helpers spell to answer it correctly.
	/// </summary>
	private static string Title { get { return PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleSolution; } }

	private static int Coins { get { return PowerManager.Instance.CurrentCurrency; } }

	/// <summary>
	/// A first start in this process, with the tutorial's tips tapped away.
	/// </summary>
	private static void start()
	{
		GameStart.in_process_game();
		PlayerLoop.run_seconds(1);
		for (int tip = 1; tip <= 4; tip++)
		{
			tap("GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip" + tip);
		}
		PlayerLoop.run_seconds(1);
	}

	private static string text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Taps tray tiles showing these letters, in order.
	/// </summary>
	private static void spell(string letters)
	{
		// Case and non-letters are ignored, so a title with spaces or punctuation spells only its
		// letters.
		foreach (char letter in letters.ToUpper().Where(char.IsLetter))
		{
			// Picks the first active jumbled tile with the letter, so a letter already placed or
			// removed is never tapped twice; a missing letter makes First throw.
			UICamera.tap(SolutionUIManager.Instance.UILetterButtonPool.First(tile => tile.gameObject.activeInHierarchy
				&& tile.CurrentState == UILetterButton.State.Jumbled && tile.CharacterOnButton == letter).gameObject);
			PlayerLoop.run_frame();
		}
	}

	private static void solve()
	{
		spell(Title);
		PlayerLoop.run_seconds(1);
		// Next appears after ordinary puzzles; when it is not found the Finished button is tapped
		// instead.
		tap("PopupUIManager/Success/" + (GameObject.Find("PopupUIManager/Success/Next") != null ? "Next" : "Finished"));
		PlayerLoop.run_seconds(1);
	}

	/// <summary>
	/// The title's letters with the first swapped for the next different one, then OK on Try Again.
	/// </summary>
	private static void answer_wrong()
	{
		char[] letters = Title.ToUpper().Where(char.IsLetter).ToArray();
		// The first letter is swapped with the first different one, so "LARCH" becomes "ALRCH",
		// which uses the same tiles but is wrong.
		int other = Array.FindIndex(letters, letter => letter != letters[0]);
		char first = letters[0];
		letters[0] = letters[other];
		letters[other] = first;
		spell(new string(letters));
		PlayerLoop.run_seconds(1);
		tap("PopupUIManager/TryAgain/Panel/OK");
	}

	private static void reload_puzzle()
	{
		tap(PUZZLE + "/Hud/Back");
		PlayerLoop.run_seconds(1);
		tap(GROUP_1);
		PlayerLoop.run_seconds(1);
	}

	private static void show_panel(string power)
	{
		// The power buttons sit under Promo or Default depending on whether the cross promotion is
		// active, so the path follows that flag.
		tap(PUZZLE + "/PowerButtons/Center/" + (InternalCrossPromoUI.PromoActive ? "Promo/" : "Default/") + power);
	}

	private static void clear_letters()
	{
		show_panel("Clear");
		PlayerLoop.run_frame();
		tap(PANEL + "/Default/Confirm");
	}

	private static UILetterButton in_socket(int socket)
	{
		return SolutionUIManager.Instance.UILetterSocketPool[socket].ButtonInSocket;
	}

	private static List<string> played(Action action)
	{
		int before = AudioSource.played_clips.Count;
		action();
		// Returns only the clips recorded during the action, by skipping the count taken before
		// it.
		return AudioSource.played_clips.Skip(before).ToList();
	}

	[Fact]
	public void powers_through_the_panel_take_their_cost_only_when_they_act()
	{
		start();
		solve();
		solve();
		// After two solved puzzles the third is "Larchmere" and the balance is 40.
		Assert.Equal("Larchmere", Title);
		Assert.Equal(40, Coins);
		show_panel("RemoveLetter");
		Assert.Equal("15", text(PANEL + "/Cost"));
		tap(PANEL + "/Default/Confirm");
		Assert.Equal(25, Coins);
		// Removed tray letters are marked with '*' in the jumbled solution; three are removed and
		// 11 active jumbled tiles remain.
		Assert.Equal(3, PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleJumbledSolution.Count(tile => tile == '*'));
		Assert.Equal(11, SolutionUIManager.Instance.UILetterButtonPool.Count(tile => tile.gameObject.activeInHierarchy && tile.CurrentState == UILetterButton.State.Jumbled));

		show_panel("SolveLetter");
		Assert.Equal("25", text(PANEL + "/Cost"));
		tap(PANEL + "/Default/Confirm");
		// The solved letter costs 25, leaving 0; the revealed L is placed in the first socket and
		// locked as Solved.
		Assert.Equal(0, Coins);
		Assert.Equal('L', in_socket(0).CharacterOnButton);
		Assert.Equal(UILetterButton.State.Solved, in_socket(0).CurrentState);

		spell("AR");
		clear_letters();
		// Clearing empties the sockets filled by spelling but leaves the solved L in place.
		Assert.Null(in_socket(1));
		Assert.Null(in_socket(2));
		Assert.Equal('L', in_socket(0).CharacterOnButton);

		string tray = PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleJumbledSolution;
		show_panel("RemoveLetter");
		// With 0 coins the panel shows Cannot Afford and the out-of-coins options in place of
		// Confirm, and closing it changes neither the balance nor the tray.
		Assert.Equal("Cannot Afford", text(PANEL + "/CannotUse"));
		Assert.Null(GameObject.Find(PANEL + "/Default/Confirm"));
		Assert.NotNull(GameObject.Find(PANEL + "/OutOfCoins/A"));
		tap(PANEL + "/Close");
		Assert.Equal(0, Coins);
		Assert.Equal(tray, PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleJumbledSolution);

		// The removed letters were not needed: the title can still be spelled.
		spell("ARCHMERE");
		Assert.NotNull(GameObject.Find("PopupUIManager/Success"));
	}

	[Fact]
	public void the_use_power_hint_needs_four_loads_a_wrong_answer_and_idle_time_and_shows_once()
	{
		start();
		for (int load = 1; load <= 4; load++)
		{
			reload_puzzle();
			answer_wrong();
			// The hint must not show within 3.5 idle seconds of the wrong answer, and it shows
			// after one more second only on the fourth load.
			PlayerLoop.run_seconds(3.5f);
			Assert.Null(GameObject.Find(HINTS + "UsePower"));
			PlayerLoop.run_seconds(1);
			Assert.Equal(load == 4, GameObject.Find(HINTS + "UsePower") != null);
		}
		// The loop is paused so that the shown status is saved, then the bit for the UsePower hint
		// is read from the six stored bits.
		PlayerLoop.pause();
		Assert.True(SaveSystem.get_bit_array("HintManager::m_hint_popup_shown_status", 6)[(int)PopupHint.HintType.UsePower]);
		PlayerLoop.resume();
		tap(HINTS + "UsePower");

		for (int load = 1; load <= 4; load++)
		{
			reload_puzzle();
			answer_wrong();
			// Once shown, the hint never appears again, even with six idle seconds.
			PlayerLoop.run_seconds(6);
			Assert.Null(GameObject.Find(HINTS + "UsePower"));
		}
	}

	[Fact]
	public void letters_swapped_while_a_wrong_answer_flashes_flash_once_more_and_then_show_as_answer_letters()
	{
		start();
		spell("UBNKERSUNDAY");
		// The OK tap comes while the wrong letters are still flashing, and the drag then swaps
		// sockets 2 and 3.
		PlayerLoop.run_seconds(0.3f);
		tap("PopupUIManager/TryAgain/Panel/OK");
		UICamera.drag(in_socket(2).gameObject, in_socket(3).gameObject);
		PlayerLoop.run_seconds(3);
		Assert.Equal('K', in_socket(2).CharacterOnButton);
		Assert.All(Enumerable.Range(0, 12), socket => Assert.Equal(UILetterButton.State.Solution, in_socket(socket).CurrentState));
		// After the swap every socket holds an answer letter, socket 2 holds 'K', and the shared
		// flashing counter is back to zero.
		Assert.Equal(0, SolutionUIManager.s_num_letters_flashing);
	}

	[Fact]
	public void the_half_price_offer_shows_after_six_puzzles_without_a_power_and_halves_the_next_use()
	{
		start();
		for (int puzzle = 0; puzzle < 6; puzzle++)
		{
			solve();
		}
		Assert.Equal(60, Coins);
		PlayerLoop.run_seconds(5);
		// Six puzzles solved without a power and five idle seconds bring up the special offer
		// hint.
		Assert.NotNull(GameObject.Find(HINTS + "UsePowerSpecialOffer"));
		show_panel("SolveLetter");
		// The offer halves the 25 cost to 12, rounded down, so 60 becomes 48 and the next use
		// costs 25 again.
		Assert.Equal("12", text(PANEL + "/Cost"));
		tap(PANEL + "/Default/Confirm");
		Assert.Equal(48, Coins);
		Assert.Null(GameObject.Find(HINTS + "UsePowerSpecialOffer"));
		show_panel("SolveLetter");
		Assert.Equal("25", text(PANEL + "/Cost"));
	}

	[Fact]
	public void group_2_unlocks_for_coins_once_group_1_is_completed_and_group_1_keeps_its_completed_ribbon()
	{
		start();
		tap(PUZZLE + "/Hud/Back");
		PlayerLoop.run_seconds(1);
		Assert.NotNull(GameObject.Find(GROUP_2 + "/LockedRibbon"));
		tap(GROUP_2);
		// Before group 1 is completed, the locked popup only explains and has no Unlock button.
		Assert.Equal("Complete more puzzle groups to make this group available.", text(LOCKED + "/Description"));
		Assert.Null(GameObject.Find(LOCKED + "/Unlock"));
		tap(LOCKED + "/Close");

		tap(GROUP_1);
		PlayerLoop.run_seconds(1);
		for (int puzzle = 0; puzzle < 16; puzzle++)
		{
			solve();
		}
		PuzzleGroup group = PuzzleGroupManager.Instance.get_puzzle_group(1);
		Assert.Equal(110, Coins);
		// Completing group 1 starts a 60-minute lock timer on group 2, with a balance of 110.
		Assert.Equal(60.0f, group.TotalTimeToUnlockMinutes);
		Assert.True(group.IsPuzzleGroupLocked && group.IsLockedTimerActive);
		// Setting the button up again redraws it, so the completed ribbon must be rebuilt from the
		// group's state.
		GameObject.Find(GROUP_1).GetComponent<UIPuzzleGroupSelectButton>().init(GameUIManager.MainScreen.puzzle_group_button_clicked, 0);
		Assert.NotNull(GameObject.Find(GROUP_1 + "/CompletedRibbon"));

		tap(GROUP_2);
		// Under a minute has passed, so the countdown reads 00:59 with any seconds, followed by
		// the 30-coin unlock offer.
		Assert.Matches("^This group will unlock in 00:59:[0-5][0-9]\\.\nHaving Fun\\? You can unlock this group for 30 coins\\.$", text(LOCKED + "/Description"));
		Assert.Equal("30", text(LOCKED + "/Cost"));
		tap(LOCKED + "/Unlock");
		// Unlocking costs 30 of the 110 coins, closes the popup and removes the locked ribbon;
		// tapping group 2 then plays its first puzzle.
		Assert.Equal(80, Coins);
		Assert.False(group.IsPuzzleGroupLocked);
		Assert.Null(GameObject.Find(LOCKED));
		Assert.Null(GameObject.Find(GROUP_2 + "/LockedRibbon"));
		tap(GROUP_2);
		PlayerLoop.run_seconds(1);
		Assert.Equal(PlayTests.title(2, 1), Title);
	}

	[Fact]
	public void a_jump_of_pages_loads_the_page_jumped_to_and_the_pages_show_again_once_the_scene_is_loaded_again()
	{
		start();
		tap(PUZZLE + "/Hud/Back");
		PlayerLoop.run_seconds(4);
		UISnapDragPanel panel = GameObject.Find(GROUPS).GetComponent<UISnapDragPanel>();
		panel.go_to_page(4);
		// Page objects are reused, so the page showing page number 4 is looked up by number and
		// its name is used to build the label path; its first group reads "37".
		UISnapDragPage page = panel.SnapDragPages.Single(loaded => loaded.PageNumber == 4);
		Assert.Equal("37", text(GROUPS + "/" + page.name + "/Row1/Group1/Name"));

		// Reloading the scene must rebuild the pages so that the first page's group buttons can be
		// found again.
		PlayerLoop.load_level(1);
		PlayerLoop.run_seconds(4);
		Assert.NotNull(GameObject.Find(GROUP_1));
	}

	[Fact]
	public void premium_pack_pages_not_built_yet_and_buttons_without_a_pack_are_passed_over()
	{
		start();
		GameObject packs = new GameObject("Packs");
		packs.AddComponent<UIDraggablePanel>();
		UISnapDragPanel panel = packs.AddComponent<UISnapDragPanel>();
		SpecialPuzzleGroupUIParent parent = packs.AddComponent<SpecialPuzzleGroupUIParent>();
		parent.init(GameUIManager.MainScreen);
		GameUIManager.MainScreen.PuzzleGroupStyleSelector.show_next_page_type();
		PlayerLoop.run_frame();
		// The page count is set after the next page type is shown and the special pages are
		// requested, and a pack button is refreshed without any pack; the game must still play, so
		// solving the puzzle still brings up Success.
		panel.NumTotalPages = 1;
		parent.show_special_pages(true);
		new GameObject("Pack").AddComponent<UISpecialPuzzleGroupSelectButton>().refresh_ui();
		spell(Title);
		PlayerLoop.run_seconds(1);
		Assert.NotNull(GameObject.Find("PopupUIManager/Success"));
	}

	[Fact]
	public void letters_answers_and_powers_play_their_sounds()
	{
		start();
		// A single letter tap plays LetterSelect, and a clear with placed letters plays UsePower.
		Assert.Equal(new[] { "LetterSelect" }, played(() => spell(Title.Substring(0, 1))));
		Assert.Equal(new[] { "UsePower" }, played(clear_letters));
		// A second clear with nothing placed plays no sound.
		Assert.Empty(played(clear_letters));
		Assert.Equal("GuessIncorrect", played(answer_wrong).Last());
		clear_letters();
		// The last clip of a wrong answer is GuessIncorrect and that of a right one GuessCorrect,
		// and Next on the Success popup plays ButtonClick.
		Assert.Equal("GuessCorrect", played(() => spell(Title)).Last());
		Assert.Equal(new[] { "ButtonClick" }, played(() => tap("PopupUIManager/Success/Next")));
	}
}
