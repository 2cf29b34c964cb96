/*
 * Builds scene 1 object by object and wires it into one GameOnLevel: a world camera, a HUD under
 * the GUI camera, the level field and base position, the object pool, three GUI composers, three
 * special weapons and the pooled effect prefabs. The composers route their messages to the
 * GameOnLevel object, which is only assigned once that object exists. Its audio sources are added
 * before the component so that they are already in place when it looks them up.
 */
using UnityEngine;
using static GameScenes;

/// <summary>
/// Scene 1: a level. Objects are created in the order their Awake must run: the cameras and
/// the HUD, the level geometry and the ObjectPool before GameOnLevel.
/// </summary>
public static class LevelScene
{
	public static void Build()
	{
		// Shows x -8..8 and y -5..5; the field spans y -4..4 (levelGeometry's height).
		Camera cam = NewCamera("Main Camera", 0, 0, 5);
		// The tag lets Camera.main find this camera.
		cam.gameObject.tag = "MainCamera";
		cam.gameObject.AddComponent<ShakeCamera>();

		// GUICamera scales its own object, so the HUD's local units span x -5.6..5.6 and
		// y -3.5..3.5 of the screen.
		Camera guiCam = NewCamera("GUICamera", 0, 100, 4);
		guiCam.gameObject.AddComponent<GUICamera>();
		Transform hud = guiCam.transform;
		// The three groups sit 1.2 units apart at y -2.9, near the HUD's bottom edge at -3.5.
		SWButtons(hud, "Explosion", -5);
		SWButtons(hud, "Freeze", -3.8f);
		SWButtons(hud, "Gas", -2.6f);
		SpriteObj("btn_Pause_Pressed", hud, 5, 2.9f, 10);
		SpriteObj("LifeBarFull", hud, -4.6f, 3.1f, 10);
		Text("txt_Life", hud, -3.4f, 3.1f, 10, string.Empty);
		Text("txt_Day", hud, -1.4f, 3.1f, 10, string.Empty);
		Text("txt_Wave", hud, 0.6f, 3.1f, 10, string.Empty);
		Text("txt_Money", hud, 2.8f, 3.1f, 10, string.Empty);
		BaseHitGUI baseHitSlats = Obj("baseHitSlats", hud, 0, 0, 10).AddComponent<BaseHitGUI>();
		baseHitSlats.sprtesT = new Transform[] { SpriteObj("slat_Top", baseHitSlats.transform, -5, 2).transform, SpriteObj("slat_Bottom", baseHitSlats.transform, -5, -2).transform };
		GameObject bossWarning = Text("bossWarning", hud, 0, 1.5f, 10, "THE HIVE MOTHER IS COMING").gameObject;
		// The boss warning starts hidden; GameOnLevel holds it as bossWarning.
		bossWarning.SetActive(false);

		GameObject levelGeometry = Obj("levelGeometry", null, 0, 0, 10);
		// With 1-unit sprites the field becomes 30 by 8 units, and child positions scale with it,
		// so basePlane at -0.45 sits at world x -13.5 and z 9.
		levelGeometry.transform.localScale = new Vector3(30, 8, 1);
		SpriteObj("basePlane", levelGeometry.transform, -0.45f, 0, -1);
		SpriteObj("levelPlane", levelGeometry.transform);
		// The base line is at world x -6.5, inside the camera's -8..8.
		Transform basePositionT = Obj("basePosition", null, -6.5f).transform;
		ParticleSystem[] levelParticles = { Particles("levelParticles_1"), Particles("levelParticles_2") };

		Obj("ObjectPool").AddComponent<ObjectPool>();
		GoogleAnalyticsV3 analytics = Obj("analytics").AddComponent<GoogleAnalyticsV3>();

		CustomGUIComposer guiLoadingScreen = Composer(Obj("guiLoadingScreen"), null, Label("lbl_Loading", 40, 45, 20, 10, "Loading..."));
		CustomGUIComposer guiPause = Composer(Obj("guiPause"), null,
			Label("lbl_Pause", 35, 18, 30, 10, "Pause"),
			Toggle("tgl_Sound", 30, 30, 19, 10, "Sound off", "OnSoundChanged"),
			Toggle("tgl_Music", 51, 30, 19, 10, "Music off", "OnMusicChanged"),
			Button("btn_Resume", 35, 44, 30, 10, "Resume", "OnResumePressed"),
			Button("btn_Restart", 35, 56, 30, 10, "Restart", "OnRestartPressed"),
			Button("btn_Exit", 35, 68, 30, 10, "Exit", "OnExitPressed"));
		// The pause and result windows start inactive, and the loading screen starts visible.
		guiPause.gameObject.SetActive(false);
		CustomGUIComposer guiWinDefeat = Composer(Obj("guiWinDefeat"), null,
			Label("frm_Window1", 25, 8, 50, 62, string.Empty),
			Label("frm_Window2", 25, 72, 50, 14, string.Empty),
			Label("lbl_Win", 30, 10, 40, 10, "The base held!"),
			Label("lbl_Defeat", 30, 10, 40, 10, "The base has fallen"),
			Label("lbl_Stage", 30, 20, 40, 8, string.Empty),
			Label("lbl_Life", 30, 32, 16, 8, "Life"),
			Label("lbl_LifeValue", 46, 32, 12, 8, string.Empty),
			Label("lbl_LifeMoney", 58, 32, 12, 8, string.Empty),
			Label("lbl_Kills", 30, 42, 16, 8, "Kills"),
			Label("lbl_KillsValue", 46, 42, 12, 8, string.Empty),
			Label("lbl_KillsMoney", 58, 42, 12, 8, string.Empty),
			Label("lbl_Total", 30, 52, 16, 8, "Total"),
			Label("lbl_TotalValue", 58, 52, 12, 8, string.Empty),
			Label("lbl_TapScreen", 30, 74, 40, 10, "Tap the screen"));
		guiWinDefeat.gameObject.SetActive(false);

		// Each of the three weapons gets radius 1.5.
		SpecWeapon swExplosion = Prefabs.NewSpecWeapon<SW_Explosion>(Prefabs.Effect("SW_Explosion", 0.6f), 1.5f);
		SpecWeapon swFreeze = Prefabs.NewSpecWeapon<SW_Freeze>(Prefabs.Plain("SW_Freeze", true), 1.5f);
		SpecWeapon swGas = Prefabs.NewSpecWeapon<SW_Gas>(Prefabs.Plain("SW_Gas", true), 1.5f);

		// GameOnLevel reads its AudioSources by index: bug hit, base hit, music, GUI.
		GameObject go = new GameObject("GameOnLevel");
		// Only the third source, the music, starts with a clip.
		Audio(go, null);
		Audio(go, null);
		Audio(go, Clip("levelMusic"));
		Audio(go, null);
		// The composers were built before go existed, so their handlers are set here, all to the
		// same object.
		guiLoadingScreen.GUIEventHandlerObject = guiPause.GUIEventHandlerObject = guiWinDefeat.GUIEventHandlerObject = go;

		GameOnLevel game = go.AddComponent<GameOnLevel>();
		game.GUICam = guiCam;
		game.levelSprites = new Sprite[] { NewSprite(), NewSprite() };
		game.levelParticles = levelParticles;
		game.baseSprites = new Sprite[] { NewSprite(), NewSprite(), NewSprite(), NewSprite(), NewSprite() };
		game.guiLoadingScreen = guiLoadingScreen;
		game.guiPause = guiPause;
		game.guiWinDefeat = guiWinDefeat;
		game.bossWarning = bossWarning;
		game.swExplosion = swExplosion;
		game.swFreeze = swFreeze;
		game.swGas = swGas;
		game.basePositionT = basePositionT;
		game.baseHitSlats = baseHitSlats;
		game.baseHitSounds = new AudioClip[] { Clip("baseHit_1"), Clip("baseHit_2") };
		game.enemyHitSounds = new AudioClip[] { Clip("bugHit_1"), Clip("bugHit_2") };
		game.WinMusic = Clip("winMusic");
		game.DefeatMusic = Clip("defeatMusic");
		game.buttonClickSound = Clip("click");
		game.swReloadSound = Clip("swReload");
		// This is the registered Bullet prefab that the guns also load, so FatalShot, read from
		// its Gun_Bullet, is the same effect prefab the bullets hold.
		GameObject bullet = Resources.Load<GameObject>("Bullet");
		game.objectsToPool = new ObjectsToPoolStruct
		{
			Sparkles = Prefabs.Effect("Sparkles", 0.3f),
			ShootingBall_1 = Prefabs.Plain("ShootingBall_1"),
			ShootingBall_2 = Prefabs.Plain("ShootingBall_2"),
			BugExplosion = Prefabs.Effect("BugExplosion", 0.5f),
			BugExplosionFreeze = Prefabs.Effect("BugExplosionFreeze", 0.5f),
			KamikadzeExplosion = Prefabs.Effect("KamikadzeExplosion", 0.6f),
			Bullet = bullet,
			FatalShot = bullet.GetComponent<Gun_Bullet>().fatalShotPrfab.gameObject
		};
		game.analytics = analytics;
	}

	/// <summary>
	/// Bottom-left buttons. GameOnLevel dims an unavailable weapon through the parent of its
	/// normal button, so each weapon has its own group.
	/// </summary>
	private static void SWButtons(Transform hud, string name, float x)
	{
		// Each weapon's group holds its normal button, pressed button and reload icon, all at the
		// group's position.
		Transform group = Obj("grp_SW_" + name, hud, x, -2.9f, 10).transform;
		SpriteObj("btn_SW_" + name + "_Normal", group);
		SpriteObj("btn_SW_" + name + "_Pressed", group);
		// The reload icon is drawn at half the button's size.
		SpriteObj("icon_SW_" + name + "_Reload", group).transform.localScale = Vector3.one * 0.5f;
	}

	private static ParticleSystem Particles(string name)
	{
		GameObject go = Obj(name, null, 0, 0, 5);
		// The object is deactivated before the ParticleSystem is added, so nothing plays until
		// something activates it.
		go.SetActive(false);
		return go.AddComponent<ParticleSystem>();
	}
}
