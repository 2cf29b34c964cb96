/*
 * Gives every test a fresh engine. The constructor clears the host and static game state and
 * points player prefs at a temp file, and Dispose tears this down and restores the culture. Tests
 * run one at a time because this state is static.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	readonly string prefs = Path.GetTempFileName();
	readonly CultureInfo culture = CultureInfo.CurrentCulture;

	protected EngineTest()
	{
		Host.Reset();
		Host.PlayerPrefsPath = prefs;
		GameScenes.Register();
		UpgradeTreeGUIHandler.gameStarted = false;
		UpgradeTreeGUIHandler.showMmenu = false;
		UpgradeTreeGUIHandler.prevLevel = 0;
		GoogleAnalyticsV3.hits.Clear();
		Time.timeScale = 1;
	}

	public void Dispose()
	{
		// Destroyed objects save on OnDestroy, so the scene goes before its prefs file.
		Host.Reset();
		File.Delete(prefs);
		CultureInfo.CurrentCulture = culture;
	}

	/// <summary>
	/// The culture stays changed for the rest of the test, and Dispose puts the saved one back.
	/// </summary>
	protected static void UseCommaDecimals()
	{
		var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		CultureInfo.CurrentCulture = comma;
	}
}
