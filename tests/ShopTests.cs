/*
 * Drives the shop through the running game to check coin purchases, paid entitlements, the special
 * offer popup, timed sales and theme buying. Most tests boot the scene inside this process with
 * start, which points the game at a data folder, redirects Console.Error into a fresh log and taps
 * away the tutorial tips. restart pauses or quits the game so it saves, then boots again on the
 * same folder. A few tests instead drive a separate player with send and show and read its printed
 * screen. A purchase succeeds only when pay_next_purchase runs before the tap, and time rules are
 * tested by rewriting saved dates before a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// The shop and its purchases, the special offer popup, sales and themes (jobs J8-J10).
/// </summary>
public class ShopTests : IDisposable
{
	/// <summary>
	/// Scene paths of the objects the tests tap or read. TIER, SLOT and TIPS get a number appended,
	/// as TIER + 2 for the second coin tier.
	/// </summary>
	private const string HUD = "GameUIManager/Screens/PuzzleScreen/Hud/";
	private const string SHOP = "GameUIManager/Screens/ShopScreen/";
	private const string TIER = SHOP + "Coins/Buttons/CoinsTier";
	private const string SPECIALS = SHOP + "Specials/";
	private const string SLOT = SHOP + "Themes/Slots/Slot";
	private const string THEME_POPUP = "PopupUIManager/Theme/";
	private const string ERROR = "PopupUIManager/ErrorMessage";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";
	private const string MAIN = "GameUIManager/Screens/MainScreen/";
	private const string SALE = "PopupUIManager/Sale/";
	private const string SALE_BUTTON = "GameUIManager/Screens/SaleButtons/SaleButton";
	private const string SPECIAL = "PopupUIManager/SpecialIAP";
	/// <summary>
	/// Save keys for how often and when the special offer last showed and for when the game first
	/// ran; tests rewrite them to move time.
	/// </summary>
	private const string TIMES_SHOWN = "SpecialIAP::TimesPopupShown";
	private const string LAST_SHOWN = "SpecialIAP::LastTimePopupShown";
	private const string FIRST_RUN = "PuzzleMain::FirstRunTime";

	/// <summary>
	/// Captured when the test class is built, before any start redirects Console.Error, so Dispose
	/// can put the real error stream back after each test.
	/// </summary>
	private readonly TextWriter m_console = Console.Error;
	private StringWriter m_log;

	public void Dispose()
	{
		Console.SetError(m_console);
	}

	/// <summary>
	/// Holds only output since the latest start, because each start, and so each restart, replaces
	/// m_log; nothing logged before a restart can be asserted on.
	/// </summary>
	private string Log { get { return m_log.ToString(); } }

	private static int Coins { get { return PowerManager.Instance.CurrentCurrency; } }

	/// <summary>
	/// A start in this process on this data folder (a new one if null), the game's log kept, with the
	/// tutorial's tips tapped away if they show and tips is set.
	/// </summary>
	private string start(string folder = null, bool online = true, bool tips = true)
	{
		// in_process is always called, even when a folder is passed, and its result is used only
		// when folder is null; the environment variable is set before the level loads so the game
		// works in that folder.
		string fresh = GameStart.in_process();
		folder = folder ?? fresh;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
		m_log = new StringWriter();
		Console.SetError(m_log);
		// Reachability is cut before the level loads, so billing sets up without a network;
		// restart always calls start with online left true, so it never cuts the network itself.
		if (!online)
		{
			Application.set_internet_reachability(NetworkReachability.NotReachable);
		}
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(1);
		PlayerLoop.run_seconds(1);
		// Only the first tip is checked, one second in; if it shows, all four are tapped in order.
		if (tips && shown(TIPS + 1))
		{
			tap_tips();
		}
		PlayerLoop.run_seconds(1.5f);
		return folder;
	}

	private static void tap_tips()
	{
		for (int tip = 1; tip <= 4; tip++)
		{
			tap(TIPS + tip);
		}
	}

	/// <summary>
	/// Quits as the host does (the game saves) and starts again on the same data; killed, the game
	/// only goes to the background (it saves) before it is dropped.
	/// </summary>
	private string restart(string folder, bool killed = false)
	{
		// Pausing sends the game to the background, which saves it without quitting; either way
		// start then boots a new game on the same folder, with tips tapped.
		if (killed)
		{
			PlayerLoop.pause();
		}
		else
		{
			PlayerLoop.quit();
		}
		return start(folder);
	}

	private static string text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	private static void buy(string path)
	{
		// The payment must be armed before the tap that starts the purchase; half a second of
		// frames lets it complete, so the caller can check coins or entitlements right after.
		GoogleIAB.pay_next_purchase();
		tap(path);
		PlayerLoop.run_seconds(0.5f);
	}

	/// <summary>
	/// The metric the game logs for a step of an offer's purchase.
	/// </summary>
	private static string metric(string offer, string label)
	{
		// The JSON is left unclosed after the label so Contains still matches whatever fields
		// follow, such as a failure's parameters; metric("Coins Tier 1", "PurchaseFailed") ends
		// with "label":"PurchaseFailed".
		return "{\"name\":\"" + offer + "\",\"category\":\"Monetization\",\"action\":\"IAP\",\"label\":\"" + label + "\"";
	}

	private static IAPOffer offer(string name)
	{
		return IAPManager.Instance.get_offer_by_name(name);
	}

	private static void near_now(DateTime date, double days = 0)
	{
		// A tolerance of 0.01 days is about 14.4 minutes either side; with days set to 1 the date
		// must lie about a day after now.
		Assert.InRange((date - DateTime.Now).TotalDays, days - 0.01, days + 0.01);
	}

	[Fact]
	public void the_coin_label_opens_the_shop_on_its_coin_tiers_and_an_unpaid_purchase_fails_without_coins()
	{
		// Runs the game as a separate player already past the tutorial, so the screen is read as
		// printed lines of path and label text.
		GameStart.Player player = PlayTests.start_past_tutorial(GameStart.new_data_folder());
		player.send("tap " + HUD + "CoinShop", "wait 1");
		string screen = player.show();
		int[] tiers = { 250, 750, 2000, 5000 };
		for (int tier = 1; tier <= 4; tier++)
		{
			// Each tier label is expected to show its amount, an escaped newline and COINS, for
			// tiers of 250, 750, 2000 and 5000.
			Assert.Contains(TIER + tier + "/Label  \"" + tiers[tier - 1] + "\\nCOINS\"", screen);
		}
		// The coin label opens the Coins tab only, so no theme slot is on screen.
		Assert.DoesNotContain(SHOP + "Themes/", screen);

		player.send("tap " + TIER + "1", "wait 1");
		// No payment was armed in this player, so the purchase fails and the starting 30 coins
		// stay.
		Assert.Contains(HUD + "CoinCounter  \"30\"", player.show());
		Assert.Equal(0, player.quit());
		Assert.Contains(metric("Coins Tier 1", "PurchaseFailed") + ",\"parameters\":{\"reason\":\"Purchase of com.example.moviez.coins_tier_1 was not paid\"", player.Log);
		// The multiline pattern fails the test if any log line starts with Exception:.
		Assert.DoesNotMatch("(?m)^Exception:", player.Log);
	}

	[Fact]
	public void a_paid_coin_tier_adds_its_coins_with_the_success_sound_and_a_second_tap_waits_for_the_first()
	{
		start();
		tap(HUD + "CoinShop");
		for (int tier = 1; tier <= 4; tier++)
		{
			// Each tier button carries an offer named after its tier, a float price, and an offer
			// price of a dollar sign followed by that number.
			UIShopButton button = GameObject.Find(TIER + tier).GetComponent<UIShopButton>();
			Assert.Equal("Coins Tier " + tier, button.Offer.Name);
			Assert.Equal(new[] { 0.99f, 2.99f, 4.99f, 9.99f }[tier - 1], button.Price);
			Assert.Equal("$" + button.Price, button.Offer.Price);
		}

		GoogleIAB.pay_next_purchase();
		// Tier 3 is tapped twice before any frame runs, the first time through UICamera directly,
		// with one payment armed. Exactly one PurchaseInitiated metric must appear, and 30 + 2000
		// gives 2030 coins.
		UICamera.tap(GameObject.Find(TIER + "3"));
		tap(TIER + "3");
		PlayerLoop.run_seconds(0.5f);
		Assert.Equal(2030, Coins);
		Assert.Equal("IAPSuccessful", AudioSource.played_clips.Last());
		Assert.Single(Regex.Matches(Log, Regex.Escape(metric("Coins Tier 3", "PurchaseInitiated"))));
		Assert.True(IAPManager.Instance.MadePurchaseEver);
		Assert.Equal(1, PlayerPrefs.GetInt("LIFETIME_PURCHASE_MADE"));

		// No payment is armed this time, so tier 1 fails and the total stays 2030.
		tap(TIER + "1");
		PlayerLoop.run_seconds(0.5f);
		Assert.Equal(2030, Coins);
		Assert.Contains(metric("Coins Tier 1", "PurchaseFailed"), Log);
	}

	[Fact]
	public void with_no_network_the_shop_asks_for_a_connection_before_buying_or_restoring()
	{
		start();
		// The network is cut after start, so billing was already set up; the error must come
		// before any purchase starts and hide itself within three seconds.
		Application.set_internet_reachability(NetworkReachability.NotReachable);
		tap(HUD + "CoinShop");
		tap(TIER + "1");
		Assert.Equal("Internet Connection Required", text(ERROR + "/Label"));
		Assert.DoesNotContain("PurchaseInitiated", Log);
		PlayerLoop.run_seconds(3);
		Assert.False(shown(ERROR));

		tap(SHOP + "Tabs/Specials");
		tap(SPECIALS + "Restore");
		Assert.Equal("Internet Connection Required", text(ERROR + "/Label"));
		PlayerLoop.run_seconds(3);
		// With the network back, the restore runs without the error.
		Application.set_internet_reachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		tap(SPECIALS + "Restore");
		PlayerLoop.run_seconds(1);
		Assert.False(shown(ERROR));
		Assert.DoesNotMatch("(?m)^Exception:", Log);
	}

	[Fact]
	public void paid_entitlements_unlock_all_themes_and_infinite_coins_and_stay_bought_after_a_restart()
	{
		string folder = start();
		tap(HUD + "Shop");
		tap(SHOP + "Tabs/Specials");
		// The bought offer shows its Purchased mark in place of its Buy button.
		buy(SPECIALS + "Offers/BuyAllThemes");
		Assert.True(ThemeManager.are_all_themes_purchased());
		Assert.True(shown(SPECIALS + "Offers/BuyAllThemes/Purchased"));
		Assert.False(shown(SPECIALS + "Offers/BuyAllThemes/Buy"));
		Assert.Equal("IAPSuccessful", AudioSource.played_clips.Last());

		GoogleIAB.pay_next_purchase();
		// Infinite coins is bought through the offer's purchase call rather than a button, so the
		// payment still has to be armed first.
		offer("Infinite Coins").purchase();
		PlayerLoop.run_seconds(0.5f);
		Assert.True(PowerManager.Instance.InfiniteCoinsEnabled);

		// A plain quit saves the game; after the restart both entitlements are read back from
		// saves and neither offer can be bought again.
		restart(folder);
		Assert.True(PowerManager.Instance.InfiniteCoinsEnabled);
		Assert.True(SaveSystem.get_bool("THEME::iap_purchased", false));
		Assert.True(IAPOfferUnlockThemes.HasPurchased && IAPOfferUnlockInfiniteCoins.HasPurchased);
		Assert.False(offer("Buy Themes").available_for_purchase());
		Assert.False(offer("Infinite Coins").available_for_purchase());
		// The shop opened from the main screen lands on Coins, and slot 4, which a new player sees
		// locked, offers Select because all themes are owned.
		tap(MAIN + "Hud/Shop");
		Assert.True(shown(SHOP + "Coins"));
		tap(SHOP + "Tabs/Themes");
		Assert.True(shown(SLOT + "4/Select"));
	}

	[Fact]
	public void billing_started_off_the_network_waits_for_it_and_then_initialises_with_prices()
	{
		// Billing cannot initialise while offline. A tier tapped right after the network returns
		// hits the not-yet-available error; within ten seconds billing initialises and every offer
		// has a dollar price.
		start(online: false);
		Assert.False(IAPManager.Instance.Initialized);
		tap(HUD + "CoinShop");
		Application.set_internet_reachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		tap(TIER + "1");
		Assert.Equal("Billing is not yet available.", text(ERROR + "/Label"));
		PlayerLoop.run_seconds(10);
		Assert.True(IAPManager.Instance.Initialized && IAPManager.Instance.ReadyForPurchases);
		Assert.All(IAPManager.Instance, priced => Assert.StartsWith("$", priced.Price));
		Assert.Contains("PuzzleMain.show_iap_popup: IAPManager initialized, do we show?", Log);
	}

	[Fact]
	public void the_special_offer_shows_at_start_a_day_after_the_first_launch_past_the_tutorial_once_a_day_three_times()
	{
		// The tips are left showing here, so this first run is not past the tutorial and no offer
		// shows.
		string folder = start(tips: false);
		Assert.False(shown(SPECIAL));
		// The first run is now two days back, but the game being restarted never tapped its tips,
		// so this launch is not past the tutorial and no offer shows; this restart taps the tips
		// away.
		TimeUtility.save_date_with_key(FIRST_RUN, DateTime.Now.AddDays(-2));
		restart(folder, killed: true);
		Assert.False(shown(SPECIAL));
		// The game is past the tutorial now, but 23 hours since the first run is still under a
		// day, so no offer.
		TimeUtility.save_date_with_key(FIRST_RUN, DateTime.Now.AddHours(-23));
		restart(folder);
		Assert.False(shown(SPECIAL));

		// Two days after the first run and past the tutorial, the ad remover offer shows at $1.99,
		// the showing count becomes one and the time is stamped.
		TimeUtility.save_date_with_key(FIRST_RUN, DateTime.Now.AddDays(-2));
		restart(folder);
		Assert.True(shown(SPECIAL + "/AdRemover"));
		Assert.False(shown(SPECIAL + "/WaitRemover"));
		Assert.Equal("$1.99!", text(SPECIAL + "/AdRemover/Price"));
		Assert.Equal("Ad Disabler", GameObject.Find(SPECIAL + "/Buy").GetComponent<UIShopButton>().Offer.Name);
		Assert.Equal(1, PlayerPrefs.GetInt(TIMES_SHOWN));
		near_now(TimeUtility.get_date_from_key(LAST_SHOWN, DateTime.MinValue));
		// An immediate restart is within a day of the last showing, so nothing shows; moving the
		// stamp 25 hours back brings a second showing.
		restart(folder);
		Assert.False(shown(SPECIAL));
		TimeUtility.save_date_with_key(LAST_SHOWN, DateTime.Now.AddHours(-25));
		restart(folder);
		Assert.True(shown(SPECIAL));
		Assert.Equal(2, PlayerPrefs.GetInt(TIMES_SHOWN));
		// With the count forced to 3, the offer stays hidden even a day on, so it shows at most
		// three times.
		PlayerPrefs.SetInt(TIMES_SHOWN, 3);
		TimeUtility.save_date_with_key(LAST_SHOWN, DateTime.Now.AddHours(-25));
		restart(folder);
		Assert.False(shown(SPECIAL));
	}

	[Fact]
	public void after_the_tutorial_and_three_days_the_sale_swaps_tier_2_shows_its_popup_and_a_purchase_ends_it()
	{
		string folder = start();
		// A reset 3.1 days back passes the three-day wait, and start taps the tips, so the sale
		// starts: tier 2 is swapped for its sale offer of 1500 coins at $2.99, ending about a day
		// later.
		TimeUtility.save_date_with_key(IAPSaleGeneric.LAST_SALE_RESET_TIME, DateTime.Now.AddDays(-3.1));
		restart(folder);
		Assert.NotNull(IAPManager.Instance.CurrentSale);
		Assert.False(offer("Coins Tier 2").OfferEnabled);
		Assert.True(offer("Coins Tier 2 Sale").OfferEnabled);
		Assert.Equal("GET 1500 COINS FOR", text(SALE + "Amount"));
		Assert.Equal("$2.99!", text(SALE + "Buy/Price"));
		Assert.Equal("SALE", text(SALE_BUTTON + "/Label"));
		near_now(TimeUtility.get_date_from_key(IAPSaleGeneric.SALE_EXPIRATION_TIME_KEY, DateTime.MinValue), 1);

		tap(SALE + "Close");
		PlayerLoop.run_seconds(1);
		Assert.False(shown(SALE));
		// The Coins tab shows the tier 2 sale face, 750 against 1500, instead of the default face.
		tap(MAIN + "Hud/Coins");
		Assert.Equal("1500", text(TIER + "2/Sale/NewAmount"));
		Assert.Equal("750", text(TIER + "2/Sale/OldAmount"));
		Assert.False(shown(TIER + "2/Default"));
		tap(SALE_BUTTON);
		// Buying through the sale popup gives 30 + 1500 = 1530 coins, ends the sale, restores the
		// normal tier 2, restarts the three-day clock from now and removes the expiry key.
		buy(SALE + "Buy");
		Assert.Equal(1530, Coins);
		Assert.Null(IAPManager.Instance.CurrentSale);
		Assert.True(offer("Coins Tier 2").OfferEnabled);
		Assert.False(offer("Coins Tier 2 Sale").OfferEnabled);
		Assert.False(shown(SALE));
		near_now(TimeUtility.get_date_from_key(IAPSaleGeneric.LAST_SALE_RESET_TIME, DateTime.MinValue));
		Assert.False(TimeUtility.has_key(IAPSaleGeneric.SALE_EXPIRATION_TIME_KEY));
	}

	[Fact]
	public void a_sale_waits_for_the_tutorial_and_three_days_from_its_first_check_and_not_past_its_end()
	{
		start(tips: false);
		// should_activate is called directly, so each check reads the saved dates and tutorial
		// state as they stand at that moment.
		IAPSaleGeneric sale = IAPManager.Instance.GetComponent<IAPSaleGeneric>();
		TimeUtility.save_date_with_key(IAPSaleGeneric.LAST_SALE_RESET_TIME, DateTime.Now.AddDays(-4));
		// Four days have passed, but the tips were never tapped, so the tutorial condition fails.
		Assert.False(sale.should_activate());
		tap_tips();
		Assert.True(sale.should_activate());
		// 2.9 days is under the three-day wait.
		TimeUtility.save_date_with_key(IAPSaleGeneric.LAST_SALE_RESET_TIME, DateTime.Now.AddDays(-2.9));
		Assert.False(sale.should_activate());
		// With no reset time saved, the check refuses and saves now as the reset time, so the
		// three days count from the first check.
		TimeUtility.delete_date_with_key(IAPSaleGeneric.LAST_SALE_RESET_TIME);
		Assert.False(sale.should_activate());
		near_now(TimeUtility.get_date_from_key(IAPSaleGeneric.LAST_SALE_RESET_TIME, DateTime.MinValue));
		// Even past three days, an expiry saved one minute in the past keeps the sale off.
		TimeUtility.save_date_with_key(IAPSaleGeneric.LAST_SALE_RESET_TIME, DateTime.Now.AddDays(-4));
		TimeUtility.save_date_with_key(IAPSaleGeneric.SALE_EXPIRATION_TIME_KEY, DateTime.Now.AddMinutes(-1));
		Assert.False(sale.should_activate());
	}

	[Fact]
	public void the_shop_button_lists_themes_by_state_and_matinee_bought_for_25_coins_becomes_current_and_stays()
	{
		string folder = GameStart.new_data_folder();
		// The separate player finishes the tutorial with 30 coins, and the theme prices are
		// checked against that amount.
		GameStart.Player player = PlayTests.start_past_tutorial(folder);
		player.send("tap " + HUD + "Shop", "wait 1");
		string screen = player.show();
		// Slot 1 is current, slots 2 and 3 cost 25 and 100 coins, slot 4 needs one record, and
		// slot 7 is marked coming soon.
		Assert.Contains(SLOT + "1/Current/Label  \"CURRENT\"", screen);
		Assert.Contains(SLOT + "2/Buy/Price  \"25\"", screen);
		Assert.Contains(SLOT + "3/Buy/Price  \"100\"", screen);
		Assert.Contains(SLOT + "4/Locked/Records  \"1\"", screen);
		Assert.Contains(SLOT + "7/ComingSoon/Label  \"COMING SOON\"", screen);

		player.send("tap " + SLOT + "2", "wait 1");
		Assert.Contains(THEME_POPUP + "Message  \"Are you sure you want to purchase this theme for 25 coins?\"", player.show());
		// Confirming takes 25 of the 30 coins, leaving 5, makes slot 2 current, turns slot 1 into
		// Select and swaps in the matinee background.
		player.send("tap " + THEME_POPUP + "Buttons/Confirm", "wait 3");
		screen = player.show();
		Assert.Contains(HUD + "CoinCounter  \"5\"", screen);
		Assert.Contains(SLOT + "2/Current/Label", screen);
		Assert.Contains(SLOT + "1/Select/Label  \"SELECT\"", screen);
		Assert.Contains("GameUIManager/Background/MatineeBackground(Clone)", screen);
		Assert.Equal(0, player.quit());

		// A second run on the same folder confirms the quit saved both the theme and the 5 coins.
		GameStart.Run again = GameStart.example(folder, "wait 3", "show");
		Assert.Contains("GameUIManager/Background/MatineeBackground(Clone)", again.Screen);
		Assert.Contains(MAIN + "Hud/Coins/Amount  \"5\"", again.Screen);
		Assert.DoesNotMatch("(?m)^Exception:", player.Log + again.Log);
	}

	[Fact]
	public void coins_buy_a_theme_that_recolours_the_themed_widgets_and_is_saved_too_few_take_nothing_and_a_locked_one_sells_by_purchase()
	{
		start();
		tap(HUD + "Shop");
		UISprite backdrop = GameObject.Find(SHOP + "Backdrop").GetComponent<UISprite>();
		UILabel title = GameObject.Find(SHOP + "Title").GetComponent<UILabel>();
		// The default theme's backdrop colour, recorded so that the change and the later return to
		// it can be checked.
		Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 1f), backdrop.color);

		// Slot 4 is locked behind records, so its popup shows neither Confirm nor GetCoins.
		tap(SLOT + "4");
		Assert.Equal("You need 1 Platinum Records to unlock this theme!", text(THEME_POPUP + "Message"));
		Assert.False(shown(THEME_POPUP + "Buttons/Confirm"));
		Assert.False(shown(THEME_POPUP + "Buttons/GetCoins"));
		tap(THEME_POPUP + "Close");
		// Slot 3 costs 100 against 30 coins, so there is no Confirm, and GetCoins switches to the
		// Coins tab without spending anything.
		tap(SLOT + "3");
		Assert.Equal("You need more coins to buy this theme!", text(THEME_POPUP + "Message"));
		Assert.False(shown(THEME_POPUP + "Buttons/Confirm"));
		tap(THEME_POPUP + "Buttons/GetCoins");
		Assert.True(shown(SHOP + "Coins"));
		Assert.Equal(30, Coins);

		tap(SHOP + "Tabs/Themes");
		Assert.True(shown(SLOT + "3/Buy") && shown(SLOT + "4/Locked"));
		// Slot 2 costs 25 coins, leaving 5. The purchase plays the success sound, recolours the
		// themed widgets at once and saves theme 1 as current and owned, so slot numbers run one
		// above theme indexes.
		tap(SLOT + "2");
		tap(THEME_POPUP + "Buttons/Confirm");
		Assert.Equal(5, Coins);
		Assert.Equal("IAPSuccessful", AudioSource.played_clips.Last());
		Assert.Equal(new Color(0.6f, 0.1f, 0.1f, 1f), backdrop.color);
		Assert.Equal(new Color(1f, 0.9f, 0.6f, 1f), title.color);
		Assert.Equal(1, SaveSystem.get_int("THEME::Current", 0));
		Assert.True(SaveSystem.get_bool("THEME::1", false));

		// Selecting slot 1, already owned, is free: coins stay at 5 and the current index returns
		// to 0. The get_int default of 1 makes sure a 0 was actually written.
		tap(SLOT + "1");
		Assert.Equal(5, Coins);
		Assert.Equal(0, SaveSystem.get_int("THEME::Current", 1));
		Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 1f), backdrop.color);

		// Locked slot 4 can be bought outright through BuyTheme with a paid purchase, which makes
		// theme 3 current.
		tap(SLOT + "4");
		buy(THEME_POPUP + "Buttons/BuyTheme");
		Assert.Equal(3, SaveSystem.get_int("THEME::Current", 0));
	}

	[Fact]
	public void a_bought_theme_recolours_a_widget_with_only_a_default_colour_and_fills_an_empty_screenshot()
	{
		start();
		tap(HUD + "Shop");
		// Emptying the private colour list by reflection leaves the widget with only its default
		// colour; if the field is renamed, GetField returns null and the test throws.
		ThemeWidget widget = GameObject.Find(SHOP + "Title").GetComponent<ThemeWidget>();
		((List<Color>)typeof(ThemeWidget).GetField("m_theme_colors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget)).Clear();
		// The slot's screenshot is cleared so the test can check that buying fills it from the
		// theme's own screenshot.
		UITexture screen_shot = GameObject.Find(SLOT + "2/ScreenShot").GetComponent<UITexture>();
		screen_shot.mainTexture = null;
		tap(SLOT + "2");
		tap(THEME_POPUP + "Buttons/Confirm");
		// The title still takes the same colour as it does when the list is full.
		Assert.Equal(new Color(1f, 0.9f, 0.6f, 1f), GameObject.Find(SHOP + "Title").GetComponent<UILabel>().color);
		Assert.Equal(ThemeManager.get_theme(1).ScreenShot, screen_shot.mainTexture);
	}
}

