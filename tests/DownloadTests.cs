/*
 * Checks groups beyond the packaged ones: a manifest served at start adds them to the main screen
 * and is saved in the data folder, and each group's bundle is fetched through a signing request
 * followed by the bundle request. Most tests drive a player process and count requests in its log
 * with count; one runs the game in this process and uses reflection through handlers to count
 * event subscriptions on PuzzleGroup. start_at_new_groups gets past the tutorial, returns to the
 * main screen and pages forward to the page holding groups 46 to 48. Covered here are the download
 * popup, auto-download on resume, the cache across restarts, retries for a missing bundle and two
 * downloads running together.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Groups past the packaged 45, from the server's manifest, downloaded as bundles through signed URLs.
/// </summary>
public class DownloadTests
{
	private const string GROUPS = "GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage2/Row1/Group";
	private const string POPUP = "PopupUIManager/DownloadGroup/";
	private const string PUZZLE = "GameUIManager/Screens/PuzzleScreen/";
	private const string BUNDLE = "GET /cdn-access.example/moviez/bundle_Puzzles";

	/// <summary>
	/// A first start past the tutorial, back on the main screen at the page with groups 46 to 48.
	/// </summary>
	private static GameStart.Player start_at_new_groups(string folder)
	{
		// Uses the shared start from PlayTests, which ends on the first puzzle screen, so Back is
		// tapped to reach the main screen.
		GameStart.Player player = PlayTests.start_past_tutorial(folder);
		player.send("tap " + PUZZLE + "Hud/Back", "wait 1");
		return to_new_groups(player);
	}

	private static GameStart.Player to_new_groups(GameStart.Player player)
	{
		// Five Next taps page from the first page to the one whose first row shows groups 46 to 48
		// under the UIPuzzlePage2 object.
		for (int page = 0; page < 5; page++)
		{
			player.send("tap GameUIManager/Screens/MainScreen/PageArrows/Next", "wait 1");
		}
		return player;
	}

	private static int count(string log, string text)
	{
		// The text is escaped so that dots and slashes in request paths match literally; matches
		// do not overlap.
		return Regex.Matches(log, Regex.Escape(text)).Count;
	}

	private static void assert_plays_group_46(GameStart.Player player)
	{
		// Group1 on this page is group 46; a counter of "1/16" and the four puzzle textures show
		// that its first puzzle was loaded from the bundle.
		player.send("tap " + GROUPS + "1", "wait 1");
		string screen = player.show();
		Assert.Contains(PUZZLE + "Hud/PuzzleCounter  \"1/16\"", screen);
		for (int picture = 1; picture <= 4; picture++)
		{
			Assert.Contains("texture=Puzzle46_01_" + picture, screen);
		}
	}

	[Fact]
	public void the_start_adds_the_manifests_groups_and_saves_it_and_auto_download_fetches_the_unlocked_one_on_resume()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player player = start_at_new_groups(folder);
		string screen = player.show();
		for (int group = 1; group <= 3; group++)
		{
			// The names are built as "4" followed by 5 + group, so groups 1, 2 and 3 on the page
			// read "46", "47" and "48".
			Assert.Contains(GROUPS + group + "/Name  \"4" + (5 + group) + "\"", screen);
			Assert.Contains(GROUPS + group + "/DownloadArrow", screen);
		}
		Assert.Contains(GROUPS + "2/LockedRibbon", screen);
		Assert.DoesNotContain(GROUPS + "1/LockedRibbon", screen);
		// The saved manifest must match the server's copy byte for byte, as shown by comparing the
		// two files' text.
		Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerData", "download", "manifest.json")),
			File.ReadAllText(Path.Combine(folder, "manifest.json")));

		// Pausing and resuming starts auto-download, which is expected to fetch only the unlocked
		// group 46; the locked 47 keeps its arrow and is never requested.
		player.send("pause", "resume", "wait 1");
		screen = player.show();
		Assert.DoesNotContain(GROUPS + "1/DownloadArrow", screen);
		Assert.Contains(GROUPS + "2/DownloadArrow", screen);
		Assert.Equal(0, player.quit());
		// The time request is expected in the log as part of the resume.
		Assert.Contains("GET /cdn-access.example/time.php", player.Log);
		Assert.Equal(1, count(player.Log, BUNDLE + "46"));
		Assert.Equal(0, count(player.Log, BUNDLE + "47"));
	}

	[Fact]
	public void tapping_a_new_group_asks_to_download_it_then_it_plays_and_after_a_restart_loads_from_the_cache()
	{
		string folder = GameStart.new_data_folder();
		GameStart.Player player = start_at_new_groups(folder);
		player.send("tap " + GROUPS + "1");
		string screen = player.show();
		Assert.Contains(POPUP + "Message  \"Sixteen new movies to guess!\"", screen);
		Assert.Contains(POPUP + "Size  \"The download is 96 KB.\"", screen);
		Assert.Contains(POPUP + "Confirm  \"Would you like to download?\"", screen);
		player.send("tap " + POPUP + "Download", "wait 1");
		assert_plays_group_46(player);
		Assert.Equal(0, player.quit());
		string log = player.Log;
		int signing = log.IndexOf("GET /cdn-access.example/songz.php");
		// The signing request must appear in the log before the bundle request, so the bundle is
		// fetched with a signed URL.
		Assert.True(signing >= 0 && signing < log.IndexOf(BUNDLE + "46"), log);
		Assert.Contains("download of Group46 succeeded!", log);

		// A second player on the same folder restarts with the saved manifest and cached bundle,
		// so no bundle request may appear in its log.
		GameStart.Player again = new GameStart.Player(folder);
		again.send("wait 2");
		assert_plays_group_46(to_new_groups(again));
		Assert.Equal(0, again.quit());
		Assert.Equal(0, count(again.Log, BUNDLE));
		// Both logs are checked together so that an exception in either run fails the test.
		Assert.DoesNotMatch("(?m)^Exception:", log + again.Log);
	}

	private static void tap(string path)
	{
		// Each tap is followed by a second of player loop so that the tap's effects finish before
		// the next step.
		UICamera.tap(GameObject.Find(path));
		PlayerLoop.run_seconds(1);
	}

	/// <summary>
	/// How many handlers on this event (a static one when source is null) belong to the owner.
	/// </summary>
	private static int handlers(object source, string name, Func<object, bool> owner)
	{
		// Reads the private backing field of a PuzzleGroup event by name; with a null source only
		// a static field yields a value.
		Delegate list = (Delegate)typeof(PuzzleGroup).GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(source);
		// A null delegate means no handlers; otherwise only handlers whose Target passes the owner
		// test are counted.
		return list == null ? 0 : list.GetInvocationList().Count(handler => owner(handler.Target));
	}

	[Fact]
	public void a_group_button_set_up_again_hears_downloads_once_and_unhooks_its_progress_display_from_the_group_it_showed()
	{
		GameStart.in_process_game();
		PlayerLoop.run_seconds(1);
		for (int tip = 1; tip <= 4; tip++)
		{
			tap("GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip" + tip);
		}
		tap(PUZZLE + "Hud/Back");
		for (int page = 0; page < 5; page++)
		{
			tap("GameUIManager/Screens/MainScreen/PageArrows/Next");
		}
		UIPuzzleGroupSelectButton button = GameObject.Find(GROUPS + "1").GetComponent<UIPuzzleGroupSelectButton>();
		// The button was already set up when its page was built; setting it up again for index 45
		// (group 46) must still leave exactly one of its handlers on the static event.
		button.init(GameUIManager.MainScreen.puzzle_group_button_clicked, 45);
		Assert.Equal(1, handlers(null, "s_started_loading_asset_bundle_event", target => target == button));

		PuzzleGroup group = button.PuzzleGroup;
		UICamera.tap(GameObject.Find(GROUPS + "1"));
		UICamera.tap(GameObject.Find(POPUP + "Download"));
		// Runs at most 30 frames, stopping as soon as the group reports that its bundle is loading
		// and its progress event has a subscriber.
		for (int frame = 0; frame < 30 && !group.CurrentlyLoadingAssetBundle; frame++)
		{
			PlayerLoop.run_frame();
		}
		// Matches handlers whose target is a component placed directly under the button, which is
		// how the progress display is identified.
		Func<object, bool> display = target => ((Component)target).transform.parent == button.transform;
		Assert.Equal(1, handlers(group, "m_update_download_progress_event", display));
		// Setting the button up for another group (index 18) must unhook that display from group
		// 46's progress event.
		button.init(GameUIManager.MainScreen.puzzle_group_button_clicked, 18);
		Assert.Equal(0, handlers(group, "m_update_download_progress_event", display));
	}

	[Fact]
	public void a_bundle_missing_on_the_server_is_asked_for_three_more_times_with_new_signed_urls_then_left()
	{
		GameStart.Player player = start_at_new_groups(GameStart.new_data_folder());
		player.send("tap " + GROUPS + "3");
		// Group 48 is locked, so the popup asks to download anyway.
		Assert.Contains(POPUP + "Confirm  \"This group is locked. Would you like to download anyways?\"", player.show());
		player.send("tap " + POPUP + "Download", "wait 3");
		string screen = player.show();
		Assert.Contains(GROUPS + "3/DownloadArrow", screen);
		Assert.Equal(0, player.quit());
		// One request plus three retries gives four bundle requests, each preceded by its own
		// signing request and followed by a failure line; the group keeps its download arrow.
		Assert.Equal(4, count(player.Log, BUNDLE + "48"));
		Assert.Equal(4, count(player.Log, "GET /cdn-access.example/songz.php"));
		Assert.Equal(4, count(player.Log, "failed to load Group48"));
	}

	[Fact]
	public void two_downloads_asked_for_together_are_each_reported_once_and_the_failed_one_can_be_asked_for_again()
	{
		GameStart.Player player = start_at_new_groups(GameStart.new_data_folder());
		// Both downloads are requested before any wait, so they run together; afterwards group 48
		// is tapped again to check that it can be retried.
		player.send("tap " + GROUPS + "3", "tap " + POPUP + "Download", "tap " + GROUPS + "1", "tap " + POPUP + "Download", "wait 3", "tap " + GROUPS + "3");
		// The popup's Download button is listed as tappable, so the failed group can be downloaded
		// again.
		Assert.Contains(POPUP + "Download  [tap]", player.show());
		Assert.Equal(0, player.quit());
		Assert.Equal(1, count(player.Log, "download of Group46 succeeded!"));
		Assert.Equal(1, count(player.Log, "download of Group48 failed!"));
	}
}
