/*
 * Plays whole levels through the host. LevelTest sets the player's stage and upgrade levels, loads
 * scene 1 and keeps its GameOnLevel. Its helpers step time, tap or drag at screen percentages, and
 * read texts, sprites and private fields. LevelJobTests checks upgrades, waves, aiming, towers,
 * special weapons, base damage, the pause menu, the summaries, the auto pilot and analytics, all
 * in counted simulated time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public abstract class LevelTest : EngineTest
{
	protected GameOnLevel game;
	protected static Player player => Player.curPlayerInstance;

	/// <summary>
	/// Stage and upgrades are written before the scene loads so the level builds from them. One
	/// step lets its start-up run before the GameOnLevel is looked up.
	/// </summary>
	protected void StartLevel(int stage, params (string prop, int level)[] upgrades)
	{
		player.stage = stage;
		foreach (var (prop, level) in upgrades) player.GetPropByName(prop).level = level;
		Host.LoadScene(1);
		Host.Step();
		game = Object.FindObjectOfType<GameOnLevel>();
	}

	/// <summary>
	/// Counts 0.02 s per step and tests done before each step and once after the last, returning
	/// true as soon as it holds; 5 seconds allow about 250 steps.
	/// </summary>
	protected static bool RunUntil(System.Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds; t += 0.02f)
		{
			if (done()) return true;
			Host.Step();
		}
		return done();
	}

	protected static string Text(string name) => GameObject.Find(name).GetComponent<TextMesh>().text;
	protected static bool Shows(string text) => Host.Controls.Any(c => c.text == text);
	protected static bool Visible(string name) => GameObject.Find(name) != null;
	protected static float Alpha(string name) => GameObject.Find(name).GetComponent<SpriteRenderer>().color.a;
	/// <summary>
	/// Reflects on the object's runtime type only, so a private field declared in a base class is
	/// not found.
	/// </summary>
	protected static T Private<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

	protected static Vector3 Body(Enemy e) => e.explosionPositionT.position;
	/// <summary>
	/// World x from -8 to 8 maps to 0..100 percent left to right, and y from 5 to -5 maps to 0..100
	/// top to bottom; for example (0, 0) gives (50, 50).
	/// </summary>
	protected static (float x, float y) Pct(Vector3 world) => ((world.x + 8) / 16 * 100, (5 - world.y) / 10 * 100);

	protected Enemy Spawn(string type, float life)
	{
		// The newly generated enemy is taken to be the last in game.Enemies.
		game.GenerateWave(new EnemyWave { enemyPrefab = Resources.Load<GameObject>(type), enemyLife = life, N = 1 });
		return game.Enemies.Last.Value;
	}

	protected static void Click(float x, float y)
	{
		Host.Tap(x, y);
		Host.Step();
	}
}

public class LevelJobTests : LevelTest
{
	static readonly (float x, float y) Explosion = (5.36f, 91.43f), Freeze = (16.07f, 91.43f), Gas = (26.79f, 91.43f), Pause = (94.64f, 8.57f);

	static void Strike((float x, float y) button, Vector3 at)
	{
		// Presses on the weapon button, drags to the target and releases, with one step after each
		// so the three fall in separate frames.
		var (x, y) = Pct(at);
		Host.MouseDown(button.x, button.y);
		Host.Step();
		Host.MouseMove(x, y);
		Host.Step();
		Host.MouseUp(x, y);
		Host.Step();
	}

	[Fact]
	public void L1_TheLevelIsSetUpFromTheUpgrades()
	{
		StartLevel(1, ("Double", 1), ("Push", 1), ("Fatal", 1), ("LaserT", 2), ("Explosion", 1), ("Life", 2));
		Assert.Equal(2, game.gun.barrel.Length);
		Assert.Equal((5f, 3f, 0.1f, 5f), (game.gun.damage, game.gun.fireRate, game.gun.push, game.gun.fatalShotProb));
		var towers = Private<Gun_LaserTower[]>(game, "LaserTowers");
		Assert.Equal(2, towers.Length);
		Assert.All(towers, t => Assert.Equal((4f, 0.5f), (t.damage, t.fireRate)));
		// Laser level 2 builds two towers, and Explosion level 1 makes only that weapon available:
		// its button is at full alpha and the others at half.
		Assert.True(game.SpecWeapons[SpecWeaponType.Explosion].isAvailable);
		Assert.False(game.SpecWeapons[SpecWeaponType.Freeze].isAvailable);
		Assert.Equal(1f, Alpha("btn_SW_Explosion_Normal"));
		Assert.Equal(0.5f, Alpha("btn_SW_Freeze_Normal"));
		Assert.Equal(0.5f, Alpha("btn_SW_Gas_Normal"));
		Assert.Equal(new[] { "120", "DAY-1", "WAVE:1/3", "$100" }, new[] { "txt_Life", "txt_Day", "txt_Wave", "txt_Money" }.Select(Text));

		// Loading again with levels 0 gives one barrel and no tower array, so nothing carries over
		// from the first load.
		StartLevel(1, ("Double", 0), ("LaserT", 0));
		Assert.Single(game.gun.barrel);
		Assert.Null(Private<Gun_LaserTower[]>(game, "LaserTowers"));
	}

	[Fact]
	public void L2_WavesComeInTurnAndTheTenthStageEndsWithTheBoss()
	{
		StartLevel(10, ("Life", 20), ("LaserT", 2), ("LaserTPower", 10), ("LaserTReload", 10));
		var waves = new List<string>();
		Assert.True(RunUntil(() =>
		{
			// Records each wave label once, when it changes, until the boss exists; the labels
			// must count 1..N, where N is the total.
			if (waves.LastOrDefault() != Text("txt_Wave")) waves.Add(Text("txt_Wave"));
			return game.bossEnemy != null;
		}, 60));
		Assert.Equal(Enumerable.Range(1, waves.Count).Select(i => "WAVE:" + i + "/" + waves.Count), waves);
		Assert.Equal("Bug_401", game.bossEnemy.name);
		Assert.Same(game.bossEnemy, game.Enemies.Last.Value);
		Assert.Contains("THE HIVE MOTHER IS COMING", Host.Texts());
	}

	[Fact]
	public void L3_PressingTheFieldAimsAndFiresAndKillsPay()
	{
		StartLevel(1);
		Assert.True(RunUntil(() => game.Enemies.Any(e => e.transform.position.x < 7.5f), 10));
		var target = game.Enemies.First(e => e.transform.position.x < 7.5f);
		var seen = new HashSet<Enemy>();
		var (x, y) = Pct(Body(target));
		// The mouse stays held and follows the target's body each step until it leaves the enemy
		// list.
		Host.MouseDown(x, y);
		Assert.True(RunUntil(() =>
		{
			seen.UnionWith(game.Enemies);
			(x, y) = Pct(Body(target));
			Host.MouseMove(x, y);
			return !game.Enemies.Contains(target);
		}, 4));
		Host.MouseUp(x, y);
		Host.Run(2.1f);
		Assert.False(Visible("Bullet"));
		// Every enemy that was seen and is gone by now counts as a kill worth 5.
		int kills = seen.Count(e => !game.Enemies.Contains(e));
		Assert.Equal(100 + 5 * kills, player.money);
		Assert.Equal("$" + player.money, Text("txt_Money"));
	}

	[Fact]
	public void L4_LaserTowerShootsTheNearestEnemyOnScreen()
	{
		StartLevel(1, ("LaserT", 1));
		var tower = Object.FindObjectOfType<Gun_LaserTower>();
		Assert.True(RunUntil(() => game.Enemies.Count > 0, 3));
		// The nearest enemy is chosen when the first one appears; it alone takes the first laser
		// damage, down to 6.
		var nearest = game.Enemies.OrderBy(e => (e.transform.position - tower.transform.position).magnitude).First();
		Assert.True(RunUntil(() => game.Enemies.Any(e => e.curLife < e.life), 15));
		Assert.Equal(6f, nearest.curLife);
		Assert.InRange(nearest.transform.position.x, 7, 8);
		Assert.All(game.Enemies.Where(e => e != nearest), e => Assert.Equal(e.life, e.curLife));
		Host.Step();
		Assert.True(tower.lbEnd.color.a > 0);
	}

	[Fact]
	public void L5_SpecialWeaponsStrikeWhereReleasedAndReload()
	{
		StartLevel(2, ("Explosion", 1), ("Freeze", 1), ("Gas", 1), ("SWReload", 10));
		var explosion = game.SpecWeapons[SpecWeaponType.Explosion];
		// A click without a drag leaves the weapon ready and shows no reload icon.
		Click(Explosion.x, Explosion.y);
		Assert.True(explosion.isReady);
		Assert.False(Visible("icon_SW_Explosion_Reload"));

		var tough = Spawn("Bug_101", 100);
		Assert.True(RunUntil(() => tough.transform.position.x < 6, 15));
		Strike(Freeze, Body(tough));
		Assert.True(Visible("icon_SW_Freeze_Reload"));
		Host.Run(0.7f);
		// Freeze takes 10 of 100 and then holds the enemy in place.
		Assert.Equal(90f, tough.curLife);
		float x = tough.transform.position.x;
		Host.Run(0.5f);
		Assert.Equal(x, tough.transform.position.x);

		Strike(Explosion, Body(tough));
		Host.Run(0.7f);
		// The explosion takes 30 more and throws the enemy one unit back.
		Assert.Equal(60f, tough.curLife);
		Assert.Equal(x + 1, tough.transform.position.x, 3);

		Strike(Gas, Body(tough));
		Host.Run(0.7f);
		float life = tough.curLife;
		x = tough.transform.position.x;
		Host.Run(1);
		// Gas takes 5 a second and halves the walk to 0.35 per second instead of 0.7.
		Assert.Equal(life - 5, tough.curLife, 1);
		Assert.Equal(0.35f, x - tough.transform.position.x, 2);

		Assert.False(explosion.isReady);
		// With SWReload at 10, the explosion is ready again within these 6.5 s.
		Host.Run(6.5f);
		Assert.True(explosion.isReady);
		Assert.False(Visible("icon_SW_Explosion_Reload"));
	}

	[Fact]
	public void L6_EnemiesAttackTheBaseAndSelfRepairRestoresIt()
	{
		StartLevel(1, ("SelfRepair", 1));
		var kamikadze = Spawn("Bug_103", 8);
		var shooter = (Enemy_Shooting)Spawn("Bug_201", 14);
		Transform bar = GameObject.Find("LifeBarFull").transform;
		Assert.True(RunUntil(() => !game.Enemies.Contains(kamikadze), 20));
		Host.Step();
		// The kamikadze's blast leaves the base at 85 and pays nothing. It also swaps the base
		// sprite, shows the slat and moves the camera off (0, 0, -10).
		Assert.Equal("85", Text("txt_Life"));
		Assert.True(Visible("KamikadzeExplosion"));
		Assert.Equal(100, player.money);
		Assert.Same(game.baseSprites[1], GameObject.Find("basePlane").GetComponent<SpriteRenderer>().sprite);
		Assert.True(Alpha("slat_Top") > 0.5f);
		Assert.NotEqual(new Vector3(0, 0, -10), Camera.main.transform.position);
		float repaired = bar.localScale.x;
		Host.Run(1);
		Assert.True(bar.localScale.x > repaired);

		Assert.True(RunUntil(() => Visible("ShootingBall_1"), 10));
		// The shooter stops at its range in front of the base, and one ball costs between 0.02 and
		// 0.03 of the bar.
		Assert.Equal(game.basePosition + shooter.range, shooter.transform.position.x, 3);
		var ball = GameObject.Find("ShootingBall_1");
		float before = bar.localScale.x;
		Assert.True(RunUntil(() => !ball.activeSelf, 3));
		Assert.InRange(before - bar.localScale.x, 0.02f, 0.03f);

		var walker = game.Enemies.First(e => e != shooter);
		Assert.True(RunUntil(() => walker.eState == Enemy.EnemyState.attacking, 30));
		Assert.Equal(game.basePosition, walker.transform.position.x);
		before = bar.localScale.x;
		Host.Step();
		// A walker at the base takes more than 0.035 of the bar in a single step.
		Assert.True(before - bar.localScale.x > 0.035f);
	}

	[Fact]
	public void L7_PauseMenuTogglesResumesRestartsAndExits()
	{
		UpgradeTreeGUIHandler.gameStarted = true;
		UpgradeTreeGUIHandler.prevLevel = 1;
		StartLevel(1);
		Host.Run(3);
		var enemy = game.Enemies.First();
		Click(Pause.x, Pause.y);
		Assert.True(new[] { "Sound off", "Music off", "Resume", "Restart", "Exit" }.All(Shows));
		float x = enemy.transform.position.x;
		Host.Run(1);
		// While paused, the enemy does not move.
		Assert.Equal(x, enemy.transform.position.x);

		// Taps on Sound off and Music off mute both and set the listener volume to 0.
		Click(39.5f, 35);
		Click(60.5f, 35);
		Assert.True(player.muteSound && player.muteMusic);
		Assert.Equal(0f, AudioListener.volume);

		Click(50, 49);
		Assert.False(Shows("Resume"));
		Host.Run(1);
		Assert.True(enemy.transform.position.x < x);

		Click(Pause.x, Pause.y);
		// The last two menu rows each lead back to the upgrade screen, one showing Continue and
		// the other Start.
		Click(50, 61);
		Host.Run(1);
		Assert.NotNull(Object.FindObjectOfType<UpgradeTreeGUIHandler>());
		Assert.True(Shows("Continue"));

		StartLevel(1);
		Click(Pause.x, Pause.y);
		Click(50, 73);
		Host.Run(1);
		Assert.NotNull(Object.FindObjectOfType<UpgradeTreeGUIHandler>());
		Assert.True(Shows("Start"));
	}

	[Fact]
	public void L8_AWinShowsTheSummarySavesTheNextStageAndBonusAndATapReturns()
	{
		UseCommaDecimals();
		StartLevel(1, ("LaserT", 2), ("LaserTPower", 10), ("LaserTReload", 10));
		game.HitBase(25);
		Assert.True(RunUntil(() => Shows("The base held!"), 60));
		Assert.False(Shows("The base has fallen"));
		// A 25 hit on the base shows 75%. 19$ and 40$ make the 59$ total, taking money from 100 to
		// 159, and stage 2 and 159 are saved in prefs under the comma culture.
		foreach (var text in new[] { "DAY - 1", "75%", "19$", "8", "40$", "59$" }) Assert.True(Shows(text), text);
		Assert.Equal((2, 159), (player.stage, player.money));
		Assert.Equal(2, PlayerPrefs.GetInt("player_stage"));
		Assert.Equal(159, PlayerPrefs.GetInt("player_money"));
		Host.Run(3);
		Host.Tap(50, 50);
		Host.Step();
		Assert.NotNull(Object.FindObjectOfType<UpgradeTreeGUIHandler>());
	}

	[Fact]
	public void L9_AutoPilotWinsTheFirstLevel()
	{
		StartLevel(1);
		// At normal speed, the auto pilot must win stage 1 within 80 s.
		game.gameObject.AddComponent<AutoPilot>().timeScale = 1;
		Assert.True(RunUntil(() => Shows("The base held!"), 80));
		Assert.Equal(2, player.stage);
	}

	[Fact]
	public void L10_AnalyticsLogTheLevelItsResultAndTheSessionEnd()
	{
		StartLevel(1, ("LaserT", 2), ("LaserTPower", 10), ("LaserTReload", 10));
		// The level's screen hit is logged at load, the result event at the end, and
		// Application.Quit adds the session end.
		Assert.Equal("screen Level_001", GoogleAnalyticsV3.hits.Last());
		game.HitBase(50);
		Assert.True(RunUntil(() => Shows("The base held!"), 60));
		Assert.Equal("event Level_001 WIN value=50 cd2=50 cd3=0 cm19=1", GoogleAnalyticsV3.hits.Last());
		Application.Quit();
		Assert.Equal("session end", GoogleAnalyticsV3.hits.Last());
	}

	[Fact]
	public void DefeatShowsTheSummaryWithoutBonusAndKeepsTheStage()
	{
		StartLevel(1);
		Assert.True(RunUntil(() => Shows("The base has fallen"), 45));
		foreach (var text in new[] { "DAY - 1", "0%", "0$" }) Assert.True(Shows(text), text);
		Assert.False(Shows("The base held!"));
		// A loss leaves stage and money as they were.
		Assert.Equal((1, 100), (player.stage, player.money));
		Assert.Equal("event Level_001 DEFEAT value=0 cd2=0 cd3=0 cm20=1", GoogleAnalyticsV3.hits.Last());
	}

	[Fact]
	public void AutoPilotTargetsKamikadzeThenShootingThenTheClosest()
	{
		StartLevel(1);
		var pilot = game.gameObject.AddComponent<AutoPilot>();
		pilot.timeScale = 1;
		var kamikadze = Spawn("Bug_103", 8);
		var shooter = Spawn("Bug_201", 14);
		var walker = Spawn("Bug_101", 10);
		Host.Step();
		// The kamikadze comes first, then the shooter, then the walker. The target is chosen again
		// each step as targets die, and the gun aims at it.
		Assert.Same(kamikadze, pilot.targetEnemy);
		kamikadze.Hit(100, 0);
		Host.Step();
		Assert.Same(shooter, pilot.targetEnemy);
		shooter.Hit(100, 0);
		Host.Step();
		Assert.Same(walker, pilot.targetEnemy);
		Assert.Same(walker.transform, game.gun.target);
	}

	[Fact]
	public void TheWinWaitsForTheBossWhoseDeathClearsIt()
	{
		StartLevel(10, ("Life", 20));
		Assert.True(RunUntil(() =>
		{
			// Every other enemy is killed each step, so only the boss keeps the level going.
			foreach (var e in game.Enemies.ToArray()) if (e != game.bossEnemy) e.Hit(1000, 0);
			return game.bossEnemy != null;
		}, 60));
		var boss = game.bossEnemy;
		Host.Run(5);
		Assert.False(Shows("The base held!"));
		boss.Hit(boss.curLife, 0);
		// The boss's death clears bossEnemy at once, and only after that can the win show.
		Assert.Null(game.bossEnemy);
		Assert.True(RunUntil(() => Shows("The base held!"), 5));
	}
}
