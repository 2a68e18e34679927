/*
 * Tests the puzzle-screen promotion of another app: fetching the promotion list, showing its
 * banner and popup, opening the market and rewarding an install. start boots the game on a fresh
 * or given folder with standard error captured in m_log, taps through any tutorial tips and waits.
 * back_from_background pauses and resumes, the point at which these tests show installs are
 * checked. promo_shown requires the banner and the promo variant of the power buttons to appear
 * and disappear together.
 */
using System;
using System.IO;
using com.dalratec;
using UnityEngine;
using Xunit;
using static GameStart;

/// <summary>
/// The cross-promotion of the maker's other app on the puzzle screen (job J17).
/// </summary>
public class CrossPromoTests : IDisposable
{
	private const string SCREEN = "GameUIManager/Screens/PuzzleScreen/";
	private const string BUTTON = SCREEN + "DisplayRoot/CrossPromo/Promo/Button";
	private const string POPUP = "PopupUIManager/InternalCrossPromo/";
	private const string TIPS = "GameUIManager/Screens/TutorialTips/PuzzlesAndClues/Tip";
	private const string PACKAGE = "com.example.coindozer";

	private readonly TextWriter m_console = Console.Error;
	/// <summary>
	/// One writer per test instance; both starts in a test append to it.
	/// </summary>
	private readonly StringWriter m_log = new StringWriter();

	public void Dispose()
	{
		Console.SetError(m_console);
	}

	private static int Coins { get { return PowerManager.Instance.CurrentCurrency; } }

	/// <summary>
	/// A start in this process on this data folder (a new one if null), past the tutorial's tips.
	/// </summary>
	private string start(string folder = null)
	{
		// in_process always runs to reset the game; GAME_DATA_DIR is then set to the chosen
		// folder, the fresh one when none is given.
		string fresh = GameStart.in_process();
		folder = folder ?? fresh;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
		Console.SetError(m_log);
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(1);
		PlayerLoop.run_seconds(1);
		// Taps tips only while they show, so a restart past the tutorial taps none.
		for (int tip = 1; shown(TIPS + tip); tip++)
		{
			tap(TIPS + tip);
		}
		PlayerLoop.run_seconds(1.5f);
		return folder;
	}

	private static void back_from_background()
	{
		PlayerLoop.pause();
		PlayerLoop.resume();
		PlayerLoop.run_seconds(1);
	}

	private static void promo_shown(bool shown_now)
	{
		Assert.Equal(shown_now, shown(BUTTON));
		Assert.Equal(shown_now, shown(SCREEN + "PowerButtons/Center/Promo/RemoveLetter"));
		Assert.Equal(!shown_now, shown(SCREEN + "PowerButtons/Center/Default/RemoveLetter"));
	}

	private void visit_store()
	{
		tap(BUTTON);
		Assert.Contains("Coin Dozer", GameObject.Find(POPUP + "Description").GetComponent<UILabel>().text);
		tap(POPUP + "Download");
		// The market is launched with the package name as both arguments.
		Assert.Contains("com.dalratec.GCMarketUtilities.launch_application(" + PACKAGE + ", " + PACKAGE + ")", JavaCalls.recorded);
	}

	[Fact]
	public void the_fetched_promo_shows_its_banner_on_the_pictures_and_its_popup_sends_to_the_market()
	{
		start();
		Assert.Contains("GET /cdn.crosspromo.example/moviez/cross_promo.json", m_log.ToString());
		promo_shown(true);
		Texture banner = GameObject.Find(BUTTON + "/Banner").GetComponent<UITexture>().mainTexture;
		Assert.Equal(64, banner.width);
		visit_store();
		Assert.Same(banner, GameObject.Find(POPUP + "Icon").GetComponent<UITexture>().mainTexture);
		// The store visit marks the promotion in progress in PlayerPrefs and leaves it on screen.
		Assert.Equal((int)InternalCrossPromoUIStatus.IN_PROGRESS, PlayerPrefs.GetInt(InternalCrossPromoUI.PROMO_STATUS));
		promo_shown(true);

		// A list with a promotion short of its keys leaves the one shown in place.
		InternalCrossPromoUI.Instance.populate_promotion_info_from_json("{\"Timers\": [{\"StartTime\": \"2014-01-01T00:00:00\", \"TimeBetweenPromotions\": \"24\", "
			+ "\"CrossPromotions\": [{\"TextureURL\": \"http://cdn.crosspromo.example/moviez/coindozer_banner.png\"}, {}]}]}");
		PlayerLoop.run_seconds(1);
		Assert.DoesNotContain("NullReferenceException", m_log.ToString());
		promo_shown(true);
	}

	[Fact]
	public void the_reward_is_given_once_when_the_promoted_app_turns_up_installed_after_the_store_visit()
	{
		string folder = start();
		visit_store();
		// Before the app is installed, a resume pays nothing and the popup keeps its Download
		// button.
		int coins = Coins;
		back_from_background();
		Assert.Equal(coins, Coins);
		Assert.True(shown(POPUP + "Download"));

		// Once the app is installed, the next resume pays 100 coins and ends the promotion; a
		// further resume and a restart on the same folder pay nothing more.
		GCMarketUtilities.mark_installed(PACKAGE);
		back_from_background();
		Assert.Equal(coins + 100, Coins);
		Assert.False(shown(POPUP + "Download"));
		promo_shown(false);

		back_from_background();
		PlayerLoop.quit();
		start(folder);
		tap("GameUIManager/Screens/MainScreen/Groups/UIPuzzlePage0/Row1/Group1");
		PlayerLoop.run_seconds(1);
		Assert.Equal(coins + 100, Coins);
		promo_shown(false);
	}

	[Fact]
	public void an_app_installed_without_the_store_visit_ends_the_promo_without_a_reward()
	{
		start();
		int coins = Coins;
		// An install without the store visit ends the promotion but leaves coins unchanged.
		GCMarketUtilities.mark_installed(PACKAGE);
		back_from_background();
		promo_shown(false);
		Assert.Equal(coins, Coins);
	}
}
