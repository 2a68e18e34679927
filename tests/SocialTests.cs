/*
 * Checks posting to Facebook and Twitter from the puzzle screen, the signed achievement post, and
 * the scheduling of local notifications. Tests either boot the scene in this process with start,
 * optionally launched from a notification, or drive a separate player and read its printed screen
 * and log. Achievement posts and picture downloads go over HTTP, so run_until runs frames in real
 * time until a condition holds. scheduled reads the notifications file in the game's data folder
 * after the game is paused or quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// Facebook and Twitter posts from the puzzle screen, the achievement post, and the local
/// notifications (jobs J13, J14).
/// </summary>
public class SocialTests
{
	private const string PUZZLE = "GameUIManager/Screens/PuzzleScreen/";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";
	private const string POPUP = "PopupUIManager/SocialNetworking/";
	/// <summary>
	/// Launch payload of the reward notification, carrying a reward of 20 coins.
	/// </summary>
	private const string REWARD = "{\"name\":\"RewardNotification\",\"custom_data\":{\"reward\":\"20\"}}";

	/// <summary>
	/// A start in this process on this data folder (a new one if null), launched from this
	/// notification if given, with the tutorial's tips tapped away when they show.
	/// </summary>
	private static string start(string folder = null, string launch = null)
	{
		// Here in_process takes the folder and returns the one in use, so callers pass the result
		// back to restart on it; the launch notification is set before the level loads so the game
		// sees it at startup.
		string fresh = GameStart.in_process(folder);
		if (launch != null)
		{
			com.dalratec.GCLocalNotifications.launch_from(launch);
		}
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(1);
		PlayerLoop.run_seconds(1);
		// The loop stops at the first tip missing from the scene, so a finished tutorial taps
		// nothing.
		for (int tip = 1; tip <= 4 && GameObject.Find(TIPS + tip) != null; tip++)
		{
			tap(TIPS + tip);
		}
		PlayerLoop.run_seconds(1.5f);
		return fresh;
	}

	/// <summary>
	/// Runs frames, with real time passing, until the condition holds (HTTP answers take real time).
	/// </summary>
	private static void run_until(Func<bool> condition)
	{
		// Gives up after five seconds of wall-clock time, sleeping 20 ms between frames; the
		// condition is checked once more at the end, so a timeout fails the test.
		DateTime end = DateTime.Now.AddSeconds(5);
		while (!condition() && DateTime.Now < end)
		{
			PlayerLoop.run_frame();
			Thread.Sleep(20);
		}
		Assert.True(condition());
	}

	/// <summary>
	/// The notifications scheduled with the device stand-in: name and local fire time.
	/// </summary>
	private static Dictionary<string, DateTime> scheduled()
	{
		// Each entry holds a name and a fire_time in Unix seconds, converted to local time;
		// ToDictionary throws if two entries share a name.
		using (JsonDocument file = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Notifications.json"))))
		{
			return file.RootElement.EnumerateArray().ToDictionary(notification => notification.GetProperty("name").GetString(),
				notification => DateTimeOffset.FromUnixTimeSeconds(notification.GetProperty("fire_time").GetInt64()).LocalDateTime);
		}
	}

	/// <summary>
	/// Asserts the notification fires at the code's time for this ideal time, inside 09:00-17:59.
	/// </summary>
	private static void fires_at(DateTime fire, DateTime ideal)
	{
		// The window is built from today's 09:00 and 17:00. Sixty seconds either side allows for
		// time passing between scheduling and this check, and any hour from 9 to 17 passes, so
		// times up to 17:59 are accepted.
		DateTime expected = NotificationUtility.get_ideal_notification_fire_time(ideal, DateTime.Parse("09:00:00"), DateTime.Parse("17:00:00"));
		Assert.InRange((fire - expected).TotalSeconds, -60, 60);
		Assert.InRange(fire.Hour, 9, 17);
	}

	private static int Coins { get { return PowerManager.Instance.CurrentCurrency; } }

	private static int png_width(byte[] png)
	{
		// Reads bytes 16 to 19 as a big-endian integer, which is the width field of the PNG header
		// chunk that follows the 8-byte signature and the chunk's length and type.
		return (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
	}

	[Fact]
	public void with_nobody_signed_in_facebook_and_twitter_logins_fail_facebook_quietly_and_twitter_with_a_message()
	{
		GameStart.Player player = PlayTests.start_past_tutorial(GameStart.new_data_folder());
		// With nobody signed in, each of the two Facebook taps must fail without opening a popup.
		player.send("tap " + PUZZLE + "Social/Facebook", "wait 0.5", "tap " + PUZZLE + "Social/Facebook", "wait 0.5");
		Assert.DoesNotContain("PopupUIManager/", player.show());
		player.send("tap " + PUZZLE + "Social/Twitter", "wait 0.5");
		string screen = player.show();
		Assert.Contains("PopupUIManager/ErrorMessage/Label  \"We're sorry. Twitter has had an error logging in.\"", screen);
		Assert.DoesNotContain(POPUP, screen);
		Assert.Equal(0, player.quit());
		// Splitting on the message gives one more piece than there are occurrences, so subtracting
		// one counts the failures, which must be exactly two.
		Assert.Equal(2, player.Log.Split("SocialNetworkingManager::facebook_login_failed: Nobody signed in to Facebook").Length - 1);
		Assert.DoesNotContain("Facebook stand-in:", player.Log);
		Assert.DoesNotContain("Twitter stand-in:", player.Log);
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void signed_in_the_facebook_button_posts_the_puzzle_for_help_and_an_achievement_reaches_the_server_with_its_key()
	{
		start();
		PuzzleGroupManager manager = PuzzleGroupManager.Instance;
		// solve_letter is called until it returns false, solving the puzzle; Next moves on,
		// leaving each counter at one puzzle.
		while (manager.solve_letter())
		{
		}
		PlayerLoop.run_seconds(1);
		tap("PopupUIManager/Success/Next");
		PlayerLoop.run_seconds(1);
		Assert.Equal(1, SocialNetworkingManager.NumPuzzlesWithoutLoggingIntoFacebook);
		Assert.Equal(1, SocialNetworkingManager.NumPuzzlesWithoutAskingAFriend);
		// This achievement is posted before anyone signs in, and it must never reach the server.
		string dropped = "http://social.example/achievement/" + Guid.NewGuid().ToString("N");
		GCFacebook.post_achievement(dropped);

		GCFacebook.set_process_friends(true);
		// The next login signs in user 1001, so the Facebook tap logs in and opens a single feed
		// dialog asking for help.
		FacebookAndroid.sign_in_next_login("1001", "Pat Viewer");
		tap(PUZZLE + "Social/Facebook");
		PlayerLoop.run_seconds(2.5f);
		Puzzle puzzle = manager.CurrentPuzzle;
		string title = PlayTests.title(1, 2);
		var dialog = Assert.Single(FacebookAndroid.dialogs_shown());
		Assert.Equal("feed", dialog.dialog);
		Assert.Equal("Do you know this movie?", dialog.parameters["name"]);
		Assert.Equal("4 Pics 1 Movie!", dialog.parameters["caption"]);
		Assert.Equal("https://play.google.com/store/apps/details?id=com.example.moviez", dialog.parameters["link"]);
		// Letters become underscores and every character is joined with a space, so a title AB C
		// reads as "_ _   _".
		string blank = string.Join(" ", title.Select(c => char.IsLetter(c) ? '_' : c));
		string[] description = dialog.parameters["description"].Split(". Possible letters: ");
		Assert.Equal(blank, description[0]);
		// The possible letters are compared, spaces removed and sorted, against the jumbled tiles
		// still shown in the tray, so their order in the text does not matter.
		string tray = new string(SolutionUIManager.Instance.UILetterButtonPool.Where(tile => tile.gameObject.activeInHierarchy
			&& tile.CurrentState == UILetterButton.State.Jumbled).Select(tile => tile.CharacterOnButton).OrderBy(c => c).ToArray());
		Assert.Equal(tray, new string(description[1].Replace(". Think you know film? Play for free today!", "").Where(c => c != ' ').OrderBy(c => c).ToArray()));
		Assert.Equal("http://moviez-images.example/Puzzles01/" + puzzle.name + ".png", dialog.parameters["picture"]);
		// The picture link must load without error into a texture one pixel wide.
		WWW picture = new WWW(dialog.parameters["picture"]);
		run_until(() => picture.isDone);
		Assert.Null(picture.error);
		Assert.Equal(1, picture.texture.width);
		// Asking for help resets both counters and records that Facebook was used.
		Assert.Equal(0, SocialNetworkingManager.NumPuzzlesWithoutLoggingIntoFacebook);
		Assert.Equal(0, SocialNetworkingManager.NumPuzzlesWithoutAskingAFriend);
		Assert.True(SocialNetworkingManager.HasEverLoggedIntoFacebook);

		Assert.Equal("1001", GCFacebook.get_current_user_id());
		FacebookAndroid.decline_next_reauthorization();
		Assert.True(GCFacebook.reauthorize_with_publish_permissions());
		PlayerLoop.run_frame();
		string url = "http://social.example/achievement/" + Guid.NewGuid().ToString("N");
		// The server records posts on its own thread, so its list is read under a lock; the key
		// must equal gc_hash_crypt over F1, the app id, user 1001 and the URL.
		GCFacebook.post_achievement(url);
		run_until(() => { lock (SocialRoutes.s_achievements) { return SocialRoutes.s_achievements.Any(post => post.m_url == url); } });
		SocialRoutes.Achievement achievement;
		lock (SocialRoutes.s_achievements)
		{
			Assert.DoesNotContain(SocialRoutes.s_achievements, post => post.m_url == dropped);
			achievement = SocialRoutes.s_achievements.Single(post => post.m_url == url);
		}
		Assert.Equal("100200300400500", achievement.m_app);
		Assert.Equal("1001", achievement.m_user);
		Assert.Equal(RenleRia.Crypto.gc_hash_crypt("F1", "100200300400500", "1001", url), achievement.m_key);
		Assert.Contains("publish_actions", FacebookAndroid.getSessionPermissions());
		// post_to_facebook(false) opens no second dialog, so the count stays at one.
		SocialNetworkingManager.Instance.post_to_facebook(false);
		PlayerLoop.run_frame();
		Assert.Single(FacebookAndroid.dialogs_shown());

		// Pausing saves the game, so the ever-logged-in flag can be read from the save.
		PlayerLoop.pause();
		Assert.True(SaveSystem.get_bool("PGM::m_has_ever_logged_into_facebook", false));
	}

	[Fact]
	public void signed_in_the_twitter_button_previews_the_tweet_and_posts_it_with_a_halved_screenshot()
	{
		start();
		TwitterAndroid.sign_in_next_login("moviefan");
		tap(PUZZLE + "Social/Twitter");
		PlayerLoop.run_frame();
		// The preview shows the tweet text ending in two spaces, and the login name is stored
		// under Twit::login.
		Assert.Equal("Do you know film? Help me figure out this puzzle!  ", GameObject.Find(POPUP + "Description").GetComponent<UILabel>().text);
		Assert.Equal("moviefan", PlayerPrefs.GetString("Twit::login"));
		tap(POPUP + "Post");
		PlayerLoop.run_seconds(0.5f);
		Assert.Null(GameObject.Find(POPUP));
		var post = Assert.Single(TwitterAndroid.posts());
		// The posted status adds the store link and a hashtag, and the attached screenshot is half
		// the screen's width.
		Assert.Equal("Do you know film? Help me figure out this puzzle! https://play.google.com/store/apps/details?id=com.example.moviez #4pics1movie", post.status);
		Assert.Equal(Screen.width / 2, png_width(post.image));

		tap(PUZZLE + "Social/Twitter");
		PlayerLoop.run_frame();
		// Cancelling closes the popup and posts nothing, and post_to_twitter(false) opens no
		// popup.
		tap(POPUP + "Cancel");
		PlayerLoop.run_seconds(0.5f);
		Assert.Null(GameObject.Find(POPUP));
		Assert.Single(TwitterAndroid.posts());
		SocialNetworkingManager.Instance.post_to_twitter(false);
		PlayerLoop.run_frame();
		Assert.Null(GameObject.Find(POPUP));
	}

	[Fact]
	public void notifications_are_scheduled_for_the_games_state_inside_the_day_window_and_cancelled_when_turned_off()
	{
		start();
		// Pausing leaves the schedule in the file. A fresh game expects the next-day notification
		// a day on and the reward notification three days on, each moved into the day window.
		PlayerLoop.pause();
		Dictionary<string, DateTime> notifications = scheduled();
		Assert.Equal(new[] { "NextDayNotification", "RewardNotification" }, notifications.Keys.OrderBy(name => name));
		fires_at(notifications["NextDayNotification"], DateTime.Now.AddDays(1));
		fires_at(notifications["RewardNotification"], DateTime.Now.AddDays(3));

		// Every puzzle of group 0 is marked solved, group 1 is unlocked and three rewards are
		// recorded, then the game is saved. The next start should then schedule a timed unlock and
		// the three-day reminder, with no reward notification.
		SaveSystem.set_bit_array("PG_0::puzzle_status", new System.Collections.BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true));
		SaveSystem.set_int("PG_1::is_locked", 0);
		SaveSystem.set_int(RewardNotification.REWARD_SAVE_STRING, 3);
		SaveSystem.save_game_state();
		start(Application.persistentDataPath);
		TimeSpan wait = PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock;
		// The wait must be positive and finite, so the unlock notification can be checked against
		// now plus the wait.
		Assert.True(wait > TimeSpan.Zero && wait < TimeSpan.MaxValue);
		PlayerLoop.pause();
		notifications = scheduled();
		Assert.Equal(new[] { "ThreeDayNotification", "TimedUnlockNotification" }, notifications.Keys.OrderBy(name => name));
		fires_at(notifications["TimedUnlockNotification"], DateTime.Now + wait);
		fires_at(notifications["ThreeDayNotification"], DateTime.Now.AddDays(3));

		// Turning notifications off empties the file at once, without another pause.
		NotificationsManager.Instance.NotificationsEnabled = false;
		Assert.Empty(scheduled());
	}

	[Fact]
	public void the_fire_time_moves_into_9_to_17_comparing_hours_only()
	{
		DateTime nine = DateTime.Parse("09:00:00");
		DateTime five = DateTime.Parse("17:00:00");
		// Only hours are compared. 22:30 is past 17, so it moves to 9:30 the next day, keeping its
		// minutes; 06:15 moves to 9:15 the same day; 17:45 stays, since its hour is not past 17.
		Assert.Equal(new DateTime(2030, 5, 2, 9, 30, 0), NotificationUtility.get_ideal_notification_fire_time(new DateTime(2030, 5, 1, 22, 30, 0), nine, five));
		Assert.Equal(new DateTime(2030, 5, 1, 9, 15, 0), NotificationUtility.get_ideal_notification_fire_time(new DateTime(2030, 5, 1, 6, 15, 0), nine, five));
		Assert.Equal(new DateTime(2030, 5, 1, 17, 45, 0), NotificationUtility.get_ideal_notification_fire_time(new DateTime(2030, 5, 1, 17, 45, 0), nine, five));
	}

	[Fact]
	public void starting_from_the_reward_notification_gives_its_coins_and_after_three_rewards_it_is_no_longer_scheduled()
	{
		string folder = GameStart.new_data_folder();
		// The player is launched with the reward notification in GAME_LAUNCH_NOTIFICATION, so the
		// starting 30 coins plus 20 make 50.
		GameStart.Player player = new GameStart.Player(folder, "GAME_LAUNCH_NOTIFICATION", REWARD);
		player.send("wait 1", "tap " + TIPS + "1", "tap " + TIPS + "2", "tap " + TIPS + "3", "tap " + TIPS + "4", "wait 3");
		Assert.Contains(PUZZLE + "Hud/CoinCounter  \"50\"", player.show());
		Assert.Equal(0, player.quit());

		// A launch from the next-day notification adds no coins even though it carries reward
		// data, and the count stays at one.
		folder = start(folder, "{\"name\":\"NextDayNotification\",\"custom_data\":{\"reward\":\"20\"}}");
		Assert.Equal(50, Coins);
		Assert.Equal(1, SaveSystem.get_int(RewardNotification.REWARD_SAVE_STRING, 0));
		// Each reward launch adds 20 coins, giving 70 after the second and 90 after the third, and
		// the saved count follows.
		for (int reward = 2; reward <= 3; reward++)
		{
			PlayerLoop.quit();
			Assert.Contains("RewardNotification", scheduled().Keys);
			folder = start(folder, REWARD);
			Assert.Equal(30 + 20 * reward, Coins);
			Assert.Equal(reward, SaveSystem.get_int(RewardNotification.REWARD_SAVE_STRING, 0));
		}
		// After three rewards, quitting no longer schedules the reward notification.
		PlayerLoop.quit();
		Assert.DoesNotContain("RewardNotification", scheduled().Keys);
	}
}
