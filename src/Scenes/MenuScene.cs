using UnityEngine;
using System.Collections.Generic;
using static GameScenes;

/// <summary>
/// Scene 0: main menu, settings, map, tutorial, upgrade tree, credits store and final screen.
/// Composers that can show at once keep their buttons apart, since all enabled composers draw
/// and the first control drawn takes the click.
/// </summary>
public static class MenuScene
{
	// Sector points in world units; the map camera (size 6.25 at y -3.75) shows x -10..10 and
	// y -10..2.5, and the map's buttons cover only its bottom tenth.
	private static readonly Vector2[] PointPositions = { new Vector2(-6, -6), new Vector2(-1, -2), new Vector2(4, -5), new Vector2(7.5f, 0) };

	public static void Build()
	{
		NewCamera("Main Camera", 0, -3.75f, 6.25f).gameObject.tag = "MainCamera";

		Transform mapPath = SpriteObj("map_Path", null, 0, -4, 5).transform;
		GameObject[] mapPoints = new GameObject[PointPositions.Length];
		for (int i = 0; i < mapPoints.Length; i++)
		{
			// The handler reads the sector from the last character of the collider's object name.
			mapPoints[i] = SpriteObj("point_" + i, null, PointPositions[i].x, PointPositions[i].y, 2).gameObject;
			SpriteObj("pointGlow", mapPoints[i].transform);
			mapPoints[i].AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
		}
		mapPoints[mapPoints.Length - 1].GetComponent<BoxCollider2D>().enabled = false;

		SpriteRenderer traectory = SpriteObj("traectory", null, 0, -2, 4);
		SpriteRenderer shipPoint = SpriteObj("shipPoint", null, PointPositions[0].x, PointPositions[0].y, 1);
		TextMesh startTextMesh = Text("startTextMesh", null, 0, 6, 0, string.Empty);
		TextMesh tapToSkip = Text("tapToSkip", null, 0, 1.5f, 0, "tap to skip");
		GameObject loadingScreen = Text("LoadingScreen", null, 0, -3.75f, -1, "Loading...").gameObject;
		loadingScreen.SetActive(false);
		GoogleAnalyticsV3 analytics = Obj("analytics").AddComponent<GoogleAnalyticsV3>();

		// UpgradeTreeGUIHandler finds its composers by index, in this order.
		GameObject go = new GameObject("GUI");
		Composer(go, go, UpgradeTree());
		Composer(go, go, MainMenu());
		Composer(go, go, Credits());
		Composer(go, go,
			Button("btn_MainMenu", 2, 88, 18, 10, "Menu", "OnMainMenuPressed"),
			Button("btn_Tutorial", 22, 88, 18, 10, "Help", "OnShowTutorial"),
			Button("btn_Play", 80, 88, 18, 10, "Play", "OnPlayPressed"));
		Composer(go, go,
			Label("lbl_Final", 10, 10, 80, 50, "The relief ship has landed and the outpost is safe. Well held, commander!"),
			Button("btn_FinBack", 20, 70, 25, 12, "New game", "OnFinBack"),
			Button("btn_GetFullVersion", 55, 70, 25, 12, "Full version", "OnGetFullVersion"));
		Composer(go, go,
			Label("frm_lvlDescriptionWindow", 10, 10, 80, 62, string.Empty),
			Button("btn_DescriptionClose", 40, 76, 20, 12, "Close", "OnLvlDescriptionClose"));
		Composer(go, go,
			Label("frm_Tutorial1", 10, 10, 80, 62, "Press the field to aim the gun and fire at the bugs. Keep pressing: it fires while you hold."),
			Label("frm_Tutorial2", 10, 10, 80, 62, "Press a bomb button, drag to the bugs and let go: the bombs land around that spot. Let go on the button to cancel."),
			Label("frm_Tutorial3", 10, 10, 80, 62, "Each day won pays a bonus. Spend your money in the upgrade tree before the next day."),
			Button("btn_TutorialSkip", 20, 76, 20, 12, "Skip", "OnTutorialSkip"),
			Button("btn_TutorialNext", 60, 76, 20, 12, "Next", "OnTutorialNext"));
		// Settings open over the main menu, so they keep to the right of its column.
		Composer(go, go,
			Label("lbl_Settings", 68, 8, 30, 8, "Settings"),
			Button("btn_Sound", 68, 18, 20, 10, "Sound", "OnSoundChanged"),
			Label("lbl_SoundOn", 89, 18, 9, 10, "on"),
			Button("btn_Music", 68, 30, 20, 10, "Music", "OnMusicChanged"),
			Label("lbl_MusicOn", 89, 30, 9, 10, "on"),
			Button("btn_Quality", 68, 42, 20, 10, "Quality", "OnQualityChanged"),
			Label("lbl_QualityOn", 89, 42, 9, 10, "high"),
			Button("btn_ResetProgress", 68, 56, 30, 10, "Reset progress", "OnResetGameProgress"),
			Button("btn_SettingsClose", 68, 70, 30, 10, "Close", "OnSettingsClose"));
		// The reset confirmation opens over the menu and the settings: left of both.
		Composer(go, go,
			Label("lbl_ResetQuestion", 2, 40, 30, 10, "Reset all progress?"),
			Button("btn_ResetYes", 2, 52, 14, 10, "Yes", "OnConfirmResetGamePeogress"),
			Button("btn_ResetNo", 18, 52, 14, 10, "No", "OnConfirmResetGamePeogressNot"));
		foreach (CustomGUIComposer gui in go.GetComponents<CustomGUIComposer>())
			gui.enabled = false;

		Audio(go, Clip("menuMusic"));
		Audio(go, null);

		UpgradeTreeGUIHandler handler = go.AddComponent<UpgradeTreeGUIHandler>();
		handler.LoadingScreen = loadingScreen;
		handler.clickItemSound = Clip("click");
		handler.upgradeClickSound = Clip("upgrade");
		handler.completeGameMusic = Clip("completeGame");
		handler.textsFile = LoadTexts();
		handler.startTextMesh = startTextMesh;
		handler.tapToSkip = tapToSkip;
		handler.map_Path = mapPath;
		handler.mapPathPercentage = new float[] { 0.1f, 0.4f, 0.7f, 1f };
		handler.map_Points = mapPoints;
		handler.traectory = traectory.transform;
		handler.shipPoint = shipPoint;
		handler.analytics = analytics;
	}

	private static CustomGUIElement[] UpgradeTree()
	{
		CustomGUIElement pwNodes = TreeNodes("grp_PWNodes", "Damage", "Damage", "FireRate", "Fire rate", "Double", "Double barrel", "Push", "Push",
			"Fatal", "Fatal shot", "LaserT", "Laser tower", "LaserTPower", "Laser power", "LaserTReload", "Laser reload");
		CustomGUIElement swNodes = TreeNodes("grp_SWNodes", "Explosion", "Air strike", "ExplCount", "Strike bombs", "Freeze", "Freeze bomb",
			"FreezeCount", "Freeze bombs", "Gas", "Gas cloud", "GasCount", "Gas bombs", "SWReload", "Bomb reload");
		CustomGUIElement defNodes = TreeNodes("grp_DefNodes", "Life", "Base armour", "SelfRepair", "Self-repair");
		// Start shows the first category without calling OnSelectCategory.
		swNodes.isEnabled = defNodes.isEnabled = false;
		CustomGUIElement pwButton = Toggle("btn_PWNodes", 2, 12, 20, 10, "Guns", "OnSelectCategory", 1);
		pwButton.toggleState = true;

		return new CustomGUIElement[]
		{
			Label("frm_Money", 2, 2, 20, 8, "$ 0"),
			Label("lbl_Stage", 25, 2, 20, 8, "DAY - 1"),
			pwButton,
			Toggle("btn_SWNodes", 2, 24, 20, 10, "Bombs", "OnSelectCategory", 1),
			Toggle("btn_DefNodes", 2, 36, 20, 10, "Base", "OnSelectCategory", 1),
			pwNodes, swNodes, defNodes,
			Label("frm_Description", 72, 12, 26, 48, "Description"),
			Label("lbl_Price", 72, 62, 26, 8, string.Empty),
			Button("btn_Upgrade", 72, 72, 26, 10, "Upgrade", "OnUpgradePressed"),
			Button("btn_Map", 2, 86, 20, 10, "Map", "OnMapPressed"),
			Button("btn_GetCredits", 25, 86, 20, 10, "Get credits", "OnGetCreditsPressed"),
			Button("btn_Continue", 76, 86, 22, 10, "Continue", "OnContinuePressed")
		};
	}

	/// <summary>
	/// Tree nodes in two columns between the category buttons and the description; each node's
	/// first child is its level label.
	/// </summary>
	private static CustomGUIElement TreeNodes(string groupName, params string[] propsAndTexts)
	{
		CustomGUIElement group = Group(groupName);
		for (int i = 0; i < propsAndTexts.Length / 2; i++)
		{
			group.chidren.Add(Toggle("tn_" + propsAndTexts[2*i], 25 + 23*(i%2), 12 + 18*(i/2), 21, 15, propsAndTexts[2*i + 1], "OnTNSelected", 2,
				Label(string.Empty, 75, 0, 25, 100, "0")));
		}
		return group;
	}

	private static CustomGUIElement[] MainMenu()
	{
		return new CustomGUIElement[]
		{
			Button("btn_Start", 35, 28, 30, 11, "Start", "OnStartGame"),
			Button("btn_Settings", 35, 41, 30, 11, "Settings", "OnShowSettings"),
			Button("btn_Rate", 35, 54, 30, 11, "Rate", "OnRateGame"),
			Button("btn_GetFullVersion", 35, 67, 30, 11, "Full version", "OnGetFullVersion"),
			Button("btn_Exit", 35, 80, 30, 11, "Exit", "OnExitGame"),
			Toggle("tgl_Sound", 2, 86, 14, 10, "Sound off", "OnSoundChanged"),
			Toggle("tgl_Music", 18, 86, 14, 10, "Music off", "OnMusicChanged")
		};
	}

	/// <summary>
	/// Opens over the upgrade tree: in its right column, where the tree has only labels, with
	/// close in the free middle of its bottom row.
	/// </summary>
	private static CustomGUIElement[] Credits()
	{
		List<CustomGUIElement> elements = new List<CustomGUIElement>();
		elements.Add(Label("lbl_Credits", 72, 2, 26, 8, "Credits"));
		for (int i = 1; i <= 4; i++)
		{
			elements.Add(Button("btn_Buy_" + i, 72, 12*i, 17, 10, (5000*i) + " credits", "OnBuyCredits"));
			elements.Add(Label("lbl_Buy_" + i, 90, 12*i, 8, 10, "-"));
		}
		elements.Add(Button("btn_CreditsClose", 48, 86, 25, 10, "Close", "OnCreditsClose"));
		return elements.ToArray();
	}
}
