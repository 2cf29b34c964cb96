/*
 * Drives the menu scenes through Host with taps at screen coordinates, key presses and timed runs,
 * then checks the visible control texts, the Player instance, PlayerPrefs and engine settings.
 * MenuTest holds the shared navigation. Start loads scene 0, OpenMap goes on through the intro to
 * the map, and OpenTree goes from the map to the upgrade tree, so each helper builds on the one
 * before. Several tests seed PlayerPrefs or static fields of UpgradeTreeGUIHandler before Start,
 * so that the loaded scene opens in the state under test.
 */
using System;
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;

public abstract class MenuTest : EngineTest
{
	/// <summary>
	/// Shortcut to the current player. It is read anew on each use, so it follows whatever instance
	/// exists after a scene reload or a progress reset.
	/// </summary>
	protected static Player P => Player.curPlayerInstance;

	/// <summary>
	/// Loads scene 0 and runs a tenth of a second, so the main menu has drawn its controls before
	/// the first check.
	/// </summary>
	protected static void Start()
	{
		Host.LoadScene(0);
		Host.Run(0.1f);
	}

	/// <summary>
	/// Taps through to the intro, presses a key to pass it and runs six seconds so the map is up.
	/// M1 checks each of these stages.
	/// </summary>
	protected static void OpenMap()
	{
		Start();
		Host.Tap(50, 33.5f);
		Host.Key();
		Host.Run(6);
	}

	protected static void OpenTree()
	{
		OpenMap();
		Host.Tap(89, 93);
		Host.Run(1);
	}

	protected static bool Shows(string text) => Host.Controls.Any(c => c.text == text);

	/// <summary>
	/// Returns the first control text that begins with start, skipping controls without text, or
	/// null when none matches. It is used for long texts where only the opening is fixed.
	/// </summary>
	protected static string Label(string start) => Host.Controls.Select(c => c.text).FirstOrDefault(t => t != null && t.StartsWith(start));

	/// <summary>
	/// Taps and then runs one second, which is long enough for the menu transitions these tests
	/// wait on.
	/// </summary>
	protected static void TapAndSettle(float x, float y)
	{
		Host.Tap(x, y);
		Host.Run(1);
	}
}

public class MenuJobTests : MenuTest
{
	/// <summary>
	/// The intro plays on the first visit only. After going back to the main menu, a tap at the
	/// same point must not show the intro again and must reach the map within one second.
	/// </summary>
	[Fact]
	public void M1_StartPlaysIntroOnceThenOpensMap()
	{
		Start();
		Host.Tap(50, 33.5f);
		Assert.Contains("tap to skip", Host.Texts());
		Assert.Contains(Host.Texts(), t => t.StartsWith("Day one at the outpost"));
		Host.Key();
		Host.Run(6);
		Assert.True(Shows("Play"));
		Assert.DoesNotContain("tap to skip", Host.Texts());

		TapAndSettle(11, 93);
		Assert.True(Shows("Start"));
		Host.Tap(50, 33.5f);
		Assert.DoesNotContain("tap to skip", Host.Texts());
		Host.Run(1);
		Assert.True(Shows("Play"));
		Assert.False(Shows("Start"));
	}

	[Fact]
	public void M2_MainMenuTogglesMuteAndTheChoiceIsSaved()
	{
		Start();
		Host.Tap(9, 91);
		Host.Tap(25, 91);
		// Muting both sound and music on the main menu drops the listener volume to zero.
		Assert.True(P.muteSound && P.muteMusic);
		Assert.Equal(0f, AudioListener.volume);

		// Reloading the scene checks that the choice came back from storage. After sound is
		// unmuted, PlayerPrefs holds it as the string False.
		Start();
		Assert.True(P.muteSound && P.muteMusic);
		Assert.Equal(0f, AudioListener.volume);
		Host.Tap(9, 91);
		Assert.False(P.muteSound);
		Assert.Equal(1f, AudioListener.volume);
		Assert.Equal("False", PlayerPrefs.GetString("player_muteSound"));
	}

	[Fact]
	public void M3_SettingsSwitchSoundMusicQualityAndCloseAppliesIt()
	{
		Start();
		TapAndSettle(50, 46.5f);
		Host.Tap(78, 23);
		Host.Tap(78, 35);
		Host.Tap(78, 47);
		// A single step lets the settings labels redraw without closing the window.
		Host.Step();
		Assert.Equal(2, Host.Controls.Count(c => c.text == "off"));
		Assert.True(Shows("low"));
		Assert.True(P.muteSound && P.muteMusic);
		// Quality already shows as low but is not yet applied. The texture limit stays 0 until the
		// close tap, then becomes 2.
		Assert.Equal(0, QualitySettings.masterTextureLimit);

		TapAndSettle(83, 75);
		Assert.Equal(2, QualitySettings.masterTextureLimit);
		Assert.False(Shows("Reset progress"));
		Assert.True(Shows("Start"));
	}

	[Fact]
	public void M4_ResetAsksAndYesWipesProgressKeepingSettings()
	{
		Start();
		P.SetMoney(999);
		P.SetPropLevel(P.GetPropByName("Damage"), 4);
		// Muting here and lowering quality below lets the end of the test prove that the reset
		// keeps settings.
		Host.Tap(9, 91);
		TapAndSettle(50, 46.5f);
		Host.Tap(78, 47);
		TapAndSettle(83, 61);
		Assert.True(Shows("Reset all progress?"));
		// The first dialog choice closes it without changes, so money stays 999. The confirming
		// choice below brings money back to 100 and Damage back to level 1.
		TapAndSettle(25, 57);
		Assert.False(Shows("Reset all progress?"));
		Assert.Equal(999, P.money);

		TapAndSettle(83, 61);
		TapAndSettle(9, 57);
		Assert.Equal(100, P.money);
		Assert.Equal(1, P.GetPropByName("Damage").level);
		Assert.True(P.muteSound);
		Assert.Equal(2, P.quality);
		Assert.True(Shows("Start"));
		Assert.False(Shows("Reset progress"));
	}

	[Fact]
	public void M5_RateAndFullVersionOpenTheStoreAndExitQuits()
	{
		Start();
		// OpenURL output is read from the console. Stdout is swapped for a buffer and put back in
		// finally, even when a tap throws, so later tests still write to the real console.
		TextWriter stdout = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Host.Tap(50, 59.5f);
			Host.Tap(50, 72.5f);
		}
		finally { Console.SetOut(stdout); }
		// Only lines with the market link count. The first tap must give the lite id and the
		// second the full id.
		string[] urls = output.ToString().Split('\n').Where(line => line.StartsWith("OpenURL: market://details?id=")).ToArray();
		Assert.Equal(2, urls.Length);
		Assert.EndsWith("_lite", urls[0].Trim());
		Assert.EndsWith("_full", urls[1].Trim());
		Assert.False(Host.QuitRequested);
		Host.Tap(50, 85.5f);
		Assert.True(Host.QuitRequested);
		// Quitting is expected to record a session end hit.
		Assert.Contains("session end", GoogleAnalyticsV3.hits);
	}

	[Fact]
	public void M6_SectorPointShowsItsStoryCloseReturnsToMapMenuToMainMenu()
	{
		OpenMap();
		TapAndSettle(20, 68);
		Assert.NotNull(Label("Day one at the outpost"));
		Assert.False(Shows("Play"));
		TapAndSettle(50, 82);
		Assert.Null(Label("Day one at the outpost"));
		Assert.True(Shows("Play"));
		TapAndSettle(11, 93);
		Assert.True(Shows("Start"));
		Assert.False(Shows("Play"));
	}

	[Fact]
	public void M7_TutorialNextCyclesThreePagesAndSkipReturnsToMap()
	{
		OpenMap();
		TapAndSettle(31, 93);
		// The fourth entry repeats the first to prove that Next wraps round after the third page.
		string[] pages = { "Press the field", "Press a bomb button", "Each day won", "Press the field" };
		for (int i = 0; i < pages.Length; i++)
		{
			if (i > 0) Host.Tap(70, 82);
			Host.Step();
			// Exactly one distinct page text may be on screen at each step.
			Assert.Single(pages.Distinct(), p => Label(p) != null);
			Assert.NotNull(Label(pages[i]));
		}
		TapAndSettle(30, 82);
		Assert.Null(Label("Press the field"));
		Assert.True(Shows("Play"));
	}

	[Fact]
	public void M8_NewSectorRevealsPathAndStoryOnReturn()
	{
		// Seeds stage 21, with prevLevel 20 and gameStarted set, so the map opens as it does on
		// return from a finished level.
		PlayerPrefs.SetInt("player_stage", 21);
		UpgradeTreeGUIHandler.gameStarted = true;
		UpgradeTreeGUIHandler.prevLevel = 20;
		Start();
		Material path = GameObject.Find("map_Path").renderer.material;
		// The path cutout starts at 0.1 and reaches 0.4 after five seconds, by which time point_1
		// is active and the sector story shows.
		Assert.Equal(0.1f, path.GetFloat("_CutOut"), 3);
		Assert.Null(Label("Sector 1"));
		Host.Run(5);
		Assert.Equal(0.4f, path.GetFloat("_CutOut"), 3);
		Assert.True(GameObject.Find("point_1").activeSelf);
		Assert.NotNull(Label("Sector 1: the Dry Canyons"));
		TapAndSettle(50, 82);
		Assert.True(Shows("Play"));
	}

	[Fact]
	public void M9_TreeShowsNodeValuesOrLockAndUpgradeTakesThePrice()
	{
		OpenTree();
		// Money shows as "$ 100" with a space, while node prices show as "$60" without one. The
		// last check in this test relies on that difference to prove that a locked node shows no
		// price.
		Assert.True(Shows("$ 100"));
		TapAndSettle(35.5f, 19.5f);
		Assert.True(Shows("$60"));
		Assert.True(Shows("Damage of each bullet.\ncurrent:5; next:6.5"));

		TapAndSettle(85, 77);
		// Buying Damage at 60 leaves 40 and raises the next price to 80. The description moves
		// from current 5, next 6.5 to current 6.5, next 8.
		Assert.Equal(40, P.money);
		Assert.Equal(2, P.GetPropByName("Damage").level);
		Assert.True(Shows("$ 40"));
		Assert.True(Shows("$80"));
		Assert.True(Shows("Damage of each bullet.\ncurrent:6.5; next:8"));

		TapAndSettle(12, 29);
		Assert.True(Shows("Air strike"));
		Assert.False(Shows("Damage"));
		TapAndSettle(58.5f, 19.5f);
		Assert.True(Shows("locked"));
		Assert.True(Shows("Bombs in each air strike.\nneed: <color=#ff0000ff>Air strike=1; </color>"));
		Assert.DoesNotContain(Host.Controls, c => c.text.StartsWith("$") && !c.text.StartsWith("$ "));
	}

	[Fact]
	public void M9_UpgradeIsRefusedWhenLockedShortOfMoneyOrAtTheCap()
	{
		// With 10000 in money, price cannot cause the first two refusals. Double is locked, and
		// FireRate is seeded at level 15, where the tree shows max.
		PlayerPrefs.SetInt("player_money", 10000);
		PlayerPrefs.SetInt("player_FireRate_level", 15);
		OpenTree();
		TapAndSettle(35.5f, 37.5f);
		TapAndSettle(85, 77);
		Assert.Equal(0, P.GetPropByName("Double").level);
		Assert.Equal(10000, P.money);

		TapAndSettle(58.5f, 19.5f);
		TapAndSettle(85, 77);
		Assert.Equal(15, P.GetPropByName("FireRate").level);
		Assert.Equal(10000, P.money);
		Assert.True(Shows("max"));
		Assert.EndsWith("/s <color=#00ee00ff>Max level achieved.</color>", Label("Shots per second."));

		// With 59, one short of Damage's price of 60, the purchase is refused and money is
		// unchanged.
		P.SetMoney(59);
		TapAndSettle(35.5f, 19.5f);
		TapAndSettle(85, 77);
		Assert.Equal(1, P.GetPropByName("Damage").level);
		Assert.Equal(59, P.money);
	}

	[Fact]
	public void M10_ContinueLoadsTheLevel()
	{
		OpenTree();
		Host.Tap(87, 91);
		Host.Step();
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<GameOnLevel>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<UpgradeTreeGUIHandler>());
		// Continue loads the level scene in one step and records level 1 as prevLevel.
		Assert.Equal(1, UpgradeTreeGUIHandler.prevLevel);
	}

	[Fact]
	public void M11_CreditsStoreShowsMarketPricesAndOnlyAPaidBuyAddsCredits()
	{
		OpenTree();
		UpgradeTreeGUIHandler handler = UnityEngine.Object.FindObjectOfType<UpgradeTreeGUIHandler>();
		// Sends the handler's message directly with its button element instead of tapping.
		handler.SendMessage("OnGetCreditsPressed", handler.GetComponent<CustomGUIComposer>().GetGUIElementByName("btn_GetCredits"));
		Host.Run(1);
		Assert.All(new[] { "$1.00", "$2.00", "$3.00", "$4.00" }, price => Assert.True(Shows(price)));
		Assert.True(Shows("10000 credits"));

		TapAndSettle(80.5f, 29);
		Assert.Equal(100, P.money);
		try
		{
			// SetPays(true) lets the purchase go through, and finally resets it so a failing tap
			// cannot leave later tests paying. The earlier tap, with paying off, had to leave
			// money at 100.
			Billing.SetPays(true);
			TapAndSettle(80.5f, 29);
		}
		finally { Billing.SetPays(false); }
		Assert.Equal(10100, P.money);

		TapAndSettle(60.5f, 91);
		Assert.False(Shows("$1.00"));
		UpgradeTreeGUIHandler.gameStarted = false;
		Start();
		// After a restart the store's credits balance is 0, while the 10000 bought stay in money.
		Assert.Equal(0, StoreInventory.GetItemBalance("credits"));
		Assert.Equal(10100, P.money);
	}

	[Fact]
	public void QualityCyclesThroughTheScreensLimitAndASavedOneIsKept()
	{
		Start();
		TapAndSettle(50, 46.5f);
		Assert.True(Shows("high"));
		foreach (string label in new[] { "low", "mid", "high", "low" })
		{
			Host.Tap(78, 47);
			Host.Step();
			Assert.True(Shows(label));
		}
		// After cycling to low, the saved quality is 2, but the texture limit stays 0 while the
		// window is open. Reloading the scene applies the saved value.
		Assert.Equal(2, P.quality);
		Assert.Equal(0, QualitySettings.masterTextureLimit);

		Start();
		Assert.Equal(2, QualitySettings.masterTextureLimit);
	}

	[Fact]
	public void Stage41ShowsTheFinalScreenWhoseBackResetsProgress()
	{
		// Stage 41 opens the final screen and logs the Game Final event. Its back tap resets stage
		// to 1, money to 100 and gameStarted to false.
		PlayerPrefs.SetInt("player_stage", 41);
		PlayerPrefs.SetInt("player_money", 5000);
		Start();
		Host.Run(1);
		Assert.NotNull(Label("The relief ship has landed"));
		Assert.Contains("event Game Final value=0", GoogleAnalyticsV3.hits);
		Assert.False(Shows("Start"));
		TapAndSettle(32.5f, 76);
		Assert.Equal(1, P.stage);
		Assert.Equal(100, P.money);
		Assert.False(UpgradeTreeGUIHandler.gameStarted);
		Assert.True(Shows("Start"));
		Assert.Null(Label("The relief ship has landed"));
	}
}
