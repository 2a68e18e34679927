/*
 * Exercises the game's ads, rewarded video, offer wall and metrics by booting the game in this
 * process, driving it with UI taps and simulated time, and checking the Java bridge calls in
 * JavaCalls.recorded and the metrics text written to standard error. Every test begins with start
 * or start_past_tutorial. These capture Console.Error into m_log and run hook delegates before the
 * scene loads, so request fills and event handlers are in place when the ad system initialises.
 * day_later builds one data folder on first use, which later tests start from. Dispose puts the
 * real error writer back after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// Ads (profile Moviez.GooglePlay), rewarded video, the Tapjoy offer wall and metrics (jobs J15, J16,
/// J23), in this process: the ad networks never fill unless a test gives a fill.
/// </summary>
public class AdTests : IDisposable
{
	/// <summary>
	/// Hierarchy paths passed to tap and GameObject.Find; SHOW is the recorded text of an
	/// interstitial request, so prefixing a network class gives that network's request call.
	/// </summary>
	private const string SCREENS = "GameUIManager/Screens/";
	private const string HUD = SCREENS + "PuzzleScreen/Hud/";
	private const string MAIN = SCREENS + "MainScreen/";
	private const string ERROR = "PopupUIManager/ErrorMessage";
	private const string SHOW = "request_interstitial(False)";

	/// <summary>
	/// A data folder where the tutorial is done, 15 puzzles of group 1 are solved and the first start
	/// was two days ago.
	/// </summary>
	private static string s_day_later;

	/// <summary>
	/// Kept so Dispose can restore the process's error writer after start has redirected it.
	/// </summary>
	private readonly TextWriter m_console = Console.Error;
	/// <summary>
	/// Replaced on every start, so it holds only output since the most recent start; the metrics
	/// assertions search it.
	/// </summary>
	private StringWriter m_log;

	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so the redirect never
	/// outlives its test.
	/// </summary>
	public void Dispose()
	{
		Console.SetError(m_console);
	}

	/// <summary>
	/// Read through PowerManager on each access, so it reflects currency after the latest frames
	/// have run.
	/// </summary>
	private static int Coins { get { return PowerManager.Instance.CurrentCurrency; } }

	/// <summary>
	/// A start in this process on a copy of this data folder (a new one if null), the given stand-in
	/// hooks called before the scene loads.
	/// </summary>
	private void start(string folder = null, Action hooks = null)
	{
		// Hooks run after in_process and before load_level, so handlers and fills they register
		// already exist when the scene's objects start.
		GameStart.in_process(folder);
		Console.SetError(m_log = new StringWriter());
		if (hooks != null)
		{
			hooks();
		}
		// Scene 1 is the game scene, read from Scene.json beside the test binaries. Three
		// simulated seconds let startup work, such as network initialisation, finish before any
		// assertion.
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(1);
		PlayerLoop.run_seconds(3);
	}

	private void start_past_tutorial(Action hooks = null)
	{
		start(null, hooks);
		// The four tips of the first tutorial screen are tapped Tip1 to Tip4, so this needs a
		// folder where the tutorial is still showing.
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(SCREENS + "TutorialTips/PuzzlesAndClues/Tip" + tip);
		}
		PlayerLoop.run_seconds(1);
	}

	private string day_later()
	{
		// Cached in a static so the slow setup runs once per test process; the loop solves 15
		// puzzles, puzzle 1 up to 15.
		if (s_day_later == null)
		{
			start_past_tutorial();
			for (int puzzle = 1; puzzle < 16; puzzle++)
			{
				solve();
			}
			// Backdates the first start by two days; the interstitial tests show that requests are
			// held back before a day has passed.
			TimeUtility.save_date_with_key("ASS::m_first_start_date", DateTime.Now.AddDays(-2));
			PlayerLoop.quit();
			s_day_later = Application.persistentDataPath;
		}
		return s_day_later;
	}

	private static void solve()
	{
		// Upper-cases the title and keeps letters only. For each letter it taps the first active
		// Jumbled tile with that character, so a repeated letter depends on the tapped tile
		// leaving the Jumbled state; First throws when no tile matches.
		foreach (char letter in PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleSolution.ToUpper().Where(char.IsLetter))
		{
			UICamera.tap(SolutionUIManager.Instance.UILetterButtonPool.First(tile => tile.gameObject.activeInHierarchy
				&& tile.CurrentState == UILetterButton.State.Jumbled && tile.CharacterOnButton == letter).gameObject);
			PlayerLoop.run_frame();
		}
		PlayerLoop.run_seconds(1);
		// Taps Next when the success popup has it, otherwise Finished.
		tap("PopupUIManager/Success/" + (GameObject.Find("PopupUIManager/Success/Next") != null ? "Next" : "Finished"));
		PlayerLoop.run_seconds(1);
	}

	/// <summary>
	/// The Java calls recorded since this index whose text contains part, without "com.dalratec.".
	/// </summary>
	private static List<string> calls(string part, int from = 0)
	{
		// from is a count of calls to skip, usually JavaCalls.recorded.Count taken before an
		// action, so only later calls match; an empty part matches every call.
		return JavaCalls.recorded.Skip(from).Where(call => call.Contains(part)).Select(call => call.Replace("com.dalratec.", "")).ToList();
	}

	/// <summary>
	/// The last show or hide of the AdMob banner.
	/// </summary>
	private static string Banner { get { return calls("GCAdMobAndroid.banner_").Last(call => call.Contains("show") || call.Contains("hide")); } }

	/// <summary>
	/// One AdMob fill before load gives the banner its first network. The expected list fixes both
	/// the order in which networks initialise and the banner_enable arguments.
	/// </summary>
	[Fact]
	public void the_profile_initialises_each_network_with_its_ids_and_the_banner_shows_on_the_main_screen_only()
	{
		start_past_tutorial(() => AdNetworkStandIn.fill_next_request("AdMob"));
		Assert.Equal(new[] { "GCPluginUtilities.set_default_message_target(AdSystem)", "GCAdMobAndroid.init_banner(ca-app-pub-0000000000000000/1111111111)",
			"GCMoPubAndroid.init(mopub-interstitial-moviez)", "GCMoPubAndroid.init_banner(mopub-banner-moviez)",
			"GCInMobiAndroid.init(inmobi-interstitial-moviez)", "GCInMobiAndroid.init_banner(inmobi-banner-moviez)",
			"GCChartboostAndroid.init(chartboost-app-moviez, chartboost-sig-moviez)",
			"GCPlayHavenAndroid.init(playhaven-secret-moviez, playhaven-token-moviez)", "GCAdMobAndroid.banner_enable(30, 0)" },
			calls("").Where(call => call.Contains(".init") || call.Contains("target") || call.Contains("banner_enable")));
		// The puzzle screen shows after the tutorial, so the banner starts hidden; Back to the
		// main screen shows it and opening a group hides it again.
		Assert.Equal("GCAdMobAndroid.banner_hide()", Banner);
		tap(HUD + "Back");
		Assert.Equal("GCAdMobAndroid.banner_show()", Banner);
		tap(MAIN + "Groups/UIPuzzlePage0/Row1/Group1");
		Assert.Equal("GCAdMobAndroid.banner_hide()", Banner);
	}

	[Fact]
	public void interstitials_wait_a_day_then_game_start_and_group_completion_try_their_networks_in_order_and_the_banner_returns()
	{
		// A first-day start makes no interstitial request.
		start_past_tutorial();
		Assert.Empty(calls(SHOW));

		int failed = 0;
		// The failure counter is registered before load, so failures in the startup attempt are
		// counted.
		start(day_later(), () =>
		{
			AdNetworkStandIn.fill_next_request("AdMob");
			AdSystemCore.interstitial_failed_event += () => failed++;
		});
		// At game start the networks are asked in the order Chartboost, MoPub, InMobi, each after
		// the previous one fails. With none filled, no interstitial is active and the banner
		// hidden for the attempt is shown again.
		Assert.Equal(new[] { "GCChartboostAndroid." + SHOW, "GCMoPubAndroid." + SHOW, "GCInMobiAndroid." + SHOW }, calls(SHOW));
		Assert.True(failed > 0);
		Assert.False(AdSystem.is_interstitial_active());
		Assert.Equal(new[] { "GCAdMobAndroid.banner_hide()", "GCAdMobAndroid.banner_show()" },
			calls("").SkipWhile(call => !call.Contains(SHOW)).Where(call => call.StartsWith("GCAdMobAndroid.banner_")));

		int before = JavaCalls.recorded.Count;
		tap(MAIN + "Groups/UIPuzzlePage0/Row1/Group1");
		PlayerLoop.run_seconds(1);
		// day_later solved 15 puzzles, so this one completes the group; its request order puts
		// InMobi before MoPub.
		solve();
		Assert.Equal(new[] { "GCChartboostAndroid." + SHOW, "GCInMobiAndroid." + SHOW, "GCMoPubAndroid." + SHOW }, calls(SHOW, before));
	}

	[Fact]
	public void a_filled_interstitial_hides_the_banner_until_dismissed_holds_the_next_two_minutes_and_none_follow_a_purchase()
	{
		// Counters fed by the core events, registered before load so the startup interstitial is
		// seen.
		int displayed = 0, dismissed = 0;
		start(day_later(), () =>
		{
			AdNetworkStandIn.fill_next_request("AdMob");
			AdNetworkStandIn.fill_next_request("Chartboost");
			AdSystemCore.interstitial_displayed_event += () => displayed++;
			AdSystemCore.interstitial_dismissed_event += () => dismissed++;
		});
		// Chartboost comes first in the game-start order, so its fill is the one displayed, and
		// the banner stays hidden while it is up.
		Assert.Equal(1, displayed);
		Assert.True(AdSystem.is_interstitial_active());
		Assert.Equal("GCAdMobAndroid.banner_hide()", Banner);
		// The dismissal is delivered on the next frame; only then is the banner shown again.
		AdNetworkStandIn.dismiss_interstitial("Chartboost");
		PlayerLoop.run_frame();
		Assert.Equal(1, dismissed);
		Assert.False(AdSystem.is_interstitial_active());
		Assert.Equal("GCAdMobAndroid.banner_show()", Banner);

		tap(MAIN + "Groups/UIPuzzlePage0/Row1/Group1");
		PlayerLoop.run_seconds(1);
		solve();
		// The group completion comes seconds after the first interstitial, so no network is asked
		// and the startup request stays the only one.
		Assert.Single(calls(SHOW));

		// A paid purchase; after a restart on the same folder no interstitial is requested, so the
		// purchase's effect is kept in the data folder.
		GoogleIAB.pay_next_purchase();
		IAPManager.Instance.get_offer_by_name("Coins Tier 1").purchase();
		PlayerLoop.run_seconds(1);
		PlayerLoop.quit();
		start(Application.persistentDataPath);
		Assert.Empty(calls(SHOW));
	}

	[Fact]
	public void an_interstitial_request_waits_out_the_busy_window_and_every_disable_until_its_enable()
	{
		start_past_tutorial();
		int before = JavaCalls.recorded.Count;
		// Two disables need two enables. Rounds of 0 and 1 enables make no request; the round with
		// 3 enables makes one attempt that runs through the three networks.
		AdSystem.disable_interstitials();
		AdSystem.disable_interstitials();
		foreach (int enables in new[] { 0, 1, 3 })
		{
			for (int enable = 0; enable < enables; enable++)
			{
				AdSystem.enable_interstitials();
			}
			AdSystem.show_interstitial("GameStart");
			AdSystem.show_interstitial("GameStart");
			// 4.1 seconds per round keeps each round out of the busy window of the one before; the
			// second show_interstitial in a round adds no attempt.
			PlayerLoop.run_seconds(4.1f);
		}
		Assert.Equal(new[] { "GCChartboostAndroid." + SHOW, "GCMoPubAndroid." + SHOW, "GCInMobiAndroid." + SHOW }, calls(SHOW, before));
		// The total stays at three after one more disable, so the surplus enable from the last
		// round does not cancel it.
		AdSystem.disable_interstitials();
		AdSystem.show_interstitial("GameStart");
		PlayerLoop.run_seconds(1);
		Assert.Equal(3, calls(SHOW, before).Count);
	}

	[Fact]
	public void a_banner_that_fails_to_load_passes_to_the_next_network_and_a_network_change_starts_again()
	{
		start_past_tutorial();
		// Lists the enable and disable calls after index from, showing which network holds the
		// banner slot in turn.
		Func<int, string[]> cycle = from => calls("").Skip(from).Where(call => call.Contains("banner_enable") || call.Contains("banner_disable")).ToArray();
		// With nothing filled, each network is enabled and then disabled: AdMob, MoPub, InMobi.
		Assert.Equal(new[] { "GCAdMobAndroid.banner_enable(30, 0)", "GCAdMobAndroid.banner_disable()", "GCMoPubAndroid.banner_enable(30, 0)",
			"GCMoPubAndroid.banner_disable()", "GCInMobiAndroid.banner_enable(30, 0)", "GCInMobiAndroid.banner_disable()" }, cycle(0));

		int before = JavaCalls.recorded.Count;
		// Losing the connection restarts the cycle from AdMob, and this pass goes from AdMob
		// straight to InMobi.
		Application.set_internet_reachability(NetworkReachability.NotReachable);
		PlayerLoop.run_seconds(1);
		Assert.Equal(new[] { "GCAdMobAndroid.banner_enable(30, 0)", "GCAdMobAndroid.banner_disable()", "GCInMobiAndroid.banner_enable(30, 0)",
			"GCInMobiAndroid.banner_disable()" }, cycle(before));

		// One AdMob fill, then reconnect, so AdMob holds the banner when the direct calls below
		// run.
		AdNetworkStandIn.fill_next_request("AdMob");
		Application.set_internet_reachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		PlayerLoop.run_seconds(1);
		before = JavaCalls.recorded.Count;
		AdSystem.show_banner();
		AdSystem.hide_banner();
		AdSystem.next_banner();
		PlayerLoop.run_frame();
		AdSystem.set_banner_position(AdSystemBannerPosition.Top);
		AdSystem.enable_banner("default");
		// next_banner disables AdMob and gives MoPub the slot, hidden because hide came last.
		// Moving the banner to Top and enabling it re-enables AdMob with second argument 1 instead
		// of 0.
		Assert.Equal(new[] { "GCAdMobAndroid.banner_show()", "GCAdMobAndroid.banner_hide()", "GCAdMobAndroid.banner_next()",
			"GCAdMobAndroid.banner_disable()", "GCMoPubAndroid.banner_enable(30, 0)", "GCMoPubAndroid.banner_hide()",
			"GCMoPubAndroid.banner_disable()", "GCAdMobAndroid.banner_enable(30, 1)", "GCAdMobAndroid.banner_hide()" }, calls("banner_", before));
	}

	[Fact]
	public void quitting_asks_for_the_games_exit_ad_and_ends_five_seconds_later_at_its_dismissal_or_at_once_offline()
	{
		start_past_tutorial();
		// Escape on the main screen opens the exit screen. Quit asks Chartboost and then MoPub for
		// the exit ad, and the game still runs at 4.5 seconds but has ended by 5.5.
		tap(HUD + "Back");
		Input.feed_key(KeyCode.Escape);
		PlayerLoop.run_seconds(1);
		tap(SCREENS + "ExitScreen/Default/Quit");
		PlayerLoop.run_seconds(4.5f);
		Assert.True(PlayerLoop.IsRunning);
		Assert.Equal(new[] { "GCChartboostAndroid." + SHOW, "GCMoPubAndroid." + SHOW }, calls(SHOW));
		PlayerLoop.run_seconds(1);
		Assert.False(PlayerLoop.IsRunning);

		// With a Chartboost fill, the game waits on the shown ad and ends in the frame after it is
		// dismissed.
		start_past_tutorial(() => AdNetworkStandIn.fill_next_request("Chartboost"));
		AdSystem.quit_game();
		PlayerLoop.run_seconds(1);
		Assert.True(AdSystem.is_interstitial_active() && PlayerLoop.IsRunning);
		AdNetworkStandIn.dismiss_interstitial("Chartboost");
		PlayerLoop.run_frame();
		Assert.False(PlayerLoop.IsRunning);

		start_past_tutorial();
		// Offline, quit_game ends the game on the next frame without asking any network.
		Application.set_internet_reachability(NetworkReachability.NotReachable);
		AdSystem.quit_game();
		PlayerLoop.run_frame();
		Assert.False(PlayerLoop.IsRunning);
		Assert.Empty(calls(SHOW));
	}

	[Fact]
	public void the_shop_video_pays_10_coins_when_watched_and_opens_the_offer_wall_when_none_loads()
	{
		start_past_tutorial();
		tap(HUD + "CoinShop");
		tap(SCREENS + "ShopScreen/Coins/Buttons/FreeCoinsVideo");
		// No video has been fetched, so the button opens the offer wall instead and coins stay at
		// the starting 30.
		PlayerLoop.run_seconds(1);
		Assert.Equal(1, TapjoyPlugin.offer_walls_shown());
		Assert.Equal(30, Coins);

		PlayerLoop.run_seconds(4);
		// With a fetch and a completed video queued, the next tap pays 10 coins (30 to 40) and
		// logs VideoAd_Completed with value 10, without opening the wall again.
		FlurryAndroid.fill_next_fetch();
		FlurryAndroid.complete_next_video();
		tap(SCREENS + "ShopScreen/Coins/Buttons/FreeCoinsVideo");
		PlayerLoop.run_seconds(1);
		Assert.Equal(40, Coins);
		Assert.Equal(1, TapjoyPlugin.offer_walls_shown());
		Assert.Contains("Metrics: {\"name\":\"VideoAd_Completed\",\"category\":\"Monetization\",\"action\":\"VideoAd\",\"value\":10}", m_log.ToString());
	}

	[Fact]
	public void free_coins_buttons_open_the_offer_wall_with_the_banner_hidden_or_ask_for_a_connection_offline()
	{
		// The HUD button opens the wall once and the main-screen button opens it a second time;
		// around that second opening the AdMob banner is hidden and then shown within one frame.
		start_past_tutorial(() => AdNetworkStandIn.fill_next_request("AdMob"));
		tap(HUD + "FreeCoins/Button");
		tap(HUD + "Back");
		int before = JavaCalls.recorded.Count;
		tap(MAIN + "BottomBar/FreeCoins/Button");
		PlayerLoop.run_frame();
		Assert.Equal(2, TapjoyPlugin.offer_walls_shown());
		Assert.Equal(new[] { "GCAdMobAndroid.banner_hide()", "GCAdMobAndroid.banner_show()" }, calls("GCAdMobAndroid.banner_", before));

		// Offline, the button shows the connection error instead and the wall count stays at 2.
		Application.set_internet_reachability(NetworkReachability.NotReachable);
		tap(MAIN + "BottomBar/FreeCoins/Button");
		Assert.Equal("Internet Connection Required", GameObject.Find(ERROR + "/Label").GetComponent<UILabel>().text);
		Assert.Equal(2, TapjoyPlugin.offer_walls_shown());
	}

	[Fact]
	public void tapjoy_points_become_coins_at_connect_and_at_each_resume()
	{
		// Points awarded before load are converted at connect: 30 starting coins plus 50 is 80.
		// Twenty more, turned into coins after a pause and resume, make 100 and are logged as
		// Offer_Completed with value 20.
		start(null, () => TapjoyPlugin.award_tap_points(50));
		Assert.Equal(80, Coins);
		TapjoyPlugin.award_tap_points(20);
		PlayerLoop.pause();
		PlayerLoop.resume();
		PlayerLoop.run_seconds(1);
		Assert.Equal(100, Coins);
		Assert.Contains("\"name\":\"Offer_Completed\",\"category\":\"Monetization\",\"action\":\"OfferWall\",\"value\":20,", m_log.ToString());
	}

	[Fact]
	public void the_internal_banner_follows_the_failed_networks_cycles_its_apps_and_a_touch_opens_the_store_page_of_the_one_shown()
	{
		// With every network failing, the internal banner holds the slot on the main screen. Three
		// touches 15 seconds apart produce exactly two click metrics, one naming the promoted app
		// and one None, and only one store page opens.
		start_past_tutorial();
		tap(HUD + "Back");
		foreach (float y in new[] { 50f, 50f, 150f })
		{
			Input.feed_touch(new Vector2(320f, y));
			PlayerLoop.run_seconds(15);
		}
		Assert.Equal(new[] { "CoinDozer", "None" }, Regex.Matches(m_log.ToString(), "Metrics: \\{\"name\":\"(\\w+)\",\"category\":\"Ads\",\"action\":\"InternalBannerClicked\"\\}")
			.Select(match => match.Groups[1].Value).OrderBy(name => name));
		Assert.Equal(new[] { "GCMarketUtilities.open_market(http://store.example/apps/com.example.coindozer, False)" }, calls("open_market"));
	}

	[Fact]
	public void metrics_start_with_the_game_and_record_puzzles_powers_purchases_and_ads_in_metrics_data()
	{
		start_past_tutorial();
		string title = PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleSolution;
		string powers = SCREENS + "PuzzleScreen/PowerButtons/Center/";
		// Uses remove-letter from whichever power panel, Promo or Default, the cross promotion
		// left on screen.
		tap(powers + (GameObject.Find(powers + "Promo") != null ? "Promo" : "Default") + "/RemoveLetter");
		tap("PopupUIManager/PowerPanel/Default/Confirm");
		solve();
		// No payment is queued for this purchase, and the expected PurchaseFailed record shows it
		// fails.
		IAPManager.Instance.get_offer_by_name("Coins Tier 1").purchase();
		PlayerLoop.run_seconds(1);
		// Every line of MetricsData.txt must also have been echoed to the error log after
		// "Metrics: ". Records are matched by prefix because later fields, such as elapsed times,
		// vary.
		string[] lines = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "MetricsData.txt"));
		Assert.Contains("Metrics: initialized, first run: True", m_log.ToString());
		Assert.All(lines, line => Assert.Contains("Metrics: " + line, m_log.ToString()));
		foreach (string record in new[] { "{\"name\":\"RemoveLetter_Used\",\"category\":\"Powers\",\"action\":\"RemoveLetter\",\"value\":15,\"parameters\":{\"MovieName\":\"" + title + "\"}}",
			"{\"name\":\"Puzzle00_Guessed\",\"category\":\"Puzzles\",\"action\":\"SuccessRate\",\"label\":\"Group00\",\"value\":1,\"parameters\":{\"MovieName\":\"" + title + "\",",
			"{\"name\":\"Puzzle00_Solved\",\"category\":\"Puzzles\",\"action\":\"ElapsedTime\",\"label\":\"Group00\",\"value\":",
			"{\"name\":\"com.example.moviez.coins_tier_1_Initiated\",\"category\":\"Monetization\",",
			"{\"name\":\"PurchaseFailed\",\"category\":\"Monetization\",",
			"{\"name\":\"PlayHaven: more-games-settings\",\"category\":\"Ads\",\"action\":\"InterstitialFailedToLoad\"}" })
		{
			Assert.Contains(lines, line => line.StartsWith(record));
		}
	}
}
