/*
 * Runs one level of a lane defence game in which enemies spawn off the right edge and move toward
 * a base on the left. Awake measures the screen, loads the player's upgrades into the gun, laser
 * towers and three special weapons, picks wave templates, sizes object pools and precomputes bomb
 * patterns. Update turns taps into gun fire, pause and special-weapon drops, regenerates and
 * displays base life, reloads weapons and drives UpdateGenerator, which spawns waves one after
 * another. GenerateWave adds enemies to Enemies and KilledEnemy removes them, while HitBase lowers
 * curPlayerLife. An empty Enemies list after the last wave, or zero life, starts WinDefeat, which
 * shows results and reloads scene 0.
 */
#region usings
 
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
 
#endregion
public class GameOnLevel : MonoBehaviour{
#region Cached variables
	/// <summary>
	/// World x of the base transform, read on every access.
	/// </summary>
	public float basePosition
	{
	    get
	    {
	        return basePositionT.position.x;
	    }
	}

    /// <summary>
    /// True on every tenth stage: stage 20 gives true, stage 25 gives false.
    /// </summary>
    private bool isBossStage
    {
        get { return (curStage % 10 == 0); }
    }

	#endregion
	/// <summary>
	/// Seconds a special weapon needs to reload. LoadPlayerData replaces the default 1 with the
	/// SWReload upgrade value.
	/// </summary>
	private float swReloadTime = 1f;
	[HideInInspector]
	public const float enemyYtoZCoef = 0.1f;
	public Camera GUICam;
	
	/// <summary>
	/// Seconds between successive bombs of one special-weapon volley.
	/// </summary>
	private const float swShotsDelay = 0.15f;
	/// <summary>
	/// Seconds between triggering a special weapon and its first bomb.
	/// </summary>
	private const float swTimeOfFly = 0.3f;
	private const float tangentOfRotation = 1.732f;
	private const float randomPosOffset = 0.4f;
	/// <summary>
	/// Spawn slots form a grid of 6 rows by 5 columns, 30 slots in all, and GenerateWave places
	/// each enemy of a wave in one of them.
	/// </summary>
	private const int enemiesInColumn = 6;
	private const int numOfColumns = 5;
	/// <summary>
	/// Gap beyond the right screen edge. It sets where the spawn grid starts and the x the trailing
	/// enemy must pass before the next wave is due.
	/// </summary>
	private const float xOffset = 3.5f;
	
	[HideInInspector]
	public bool							gamePaused = true;
	
	[HideInInspector]
	public Vector3[]		ScreenPositions;
	[HideInInspector]
	public Camera			Cam;
	public Sprite[] levelSprites;
	public ParticleSystem[] levelParticles;
	public Sprite[] baseSprites;
	private Transform levelGeometry;
	private SpriteRenderer levelPlane;
	private SpriteRenderer basePlane;
	public CustomGUIComposer guiLoadingScreen;
	public CustomGUIComposer guiPause;
	public CustomGUIComposer guiWinDefeat;
	
	public GameObject bossWarning;
	#region GO & structs
	
	//GUI BUTTON_PAUSE
	private GameObject btn_Pause;
	/// <summary>
	/// Pause button bounds in GUI space (y counted down from the top), to match tapPos.
	/// </summary>
	private Rect btnPause_Rect;
	
	//UI_PLAYER PARAMS
	private Transform					lifeBar;

	private TextMesh				txt_Life;
	private TextMesh				txt_Stage;
	private TextMesh				txt_Waves;
	private TextMesh				txt_Money;

	public Gun 							gun;
	private Gun_LaserTower[] 			LaserTowers;
	/// <summary>
	/// Drives the UpdateGenerator cycle. When true, the next wave may spawn once its delay has
	/// passed. When false, the current wave's trailing enemy has not yet crossed into view.
	/// </summary>
	private bool						readyToGenNextWave = true;
	/// <summary>
	/// Time at the end of Awake. UpdateGenerator spawns nothing until 2 seconds after it.
	/// </summary>
	private float						generatorStartedTime = -1;
	
	/// <summary>
	/// Pointer position with y flipped to GUI space, for tests against button rects.
	/// </summary>
	private Vector3 					tapPos;
	/// <summary>
	/// Unflipped pointer position at release, passed to Cam.ScreenToWorldPoint to get the drop
	/// point.
	/// </summary>
	private Vector3 					tapPos2;
	private Vector3						swPos;
	
	//Spec action params 
	public SpecWeapon swExplosion;
	public SpecWeapon swFreeze;
	public SpecWeapon swGas;
	
	private bool swExplosionActive;
	private bool swFreezeActive;
	private bool swGasActive;

	/// <summary>
	/// Holds the same three SpecWeapon objects as the fields above, so a change made through either
	/// is seen by both.
	/// </summary>
	public Dictionary<SpecWeaponType, SpecWeapon> SpecWeapons;
	
	private Vector3 			actionPos;

	/// <summary>
	/// Records what the current touch began on. Mouse-down sets it, mouse-up acts on it and resets
	/// it to none.
	/// </summary>
	private ButtonPressed						buttonPressed;
	
	
	
	/// <summary>
	/// Set by the defeat branch of WinDefeat before its first wait, so Update stops at once.
	/// </summary>
	private bool defeated = false;
	
	//LEVEL PARAMS
	private int					curStage;
	/// <summary>
	/// Kill count and kill money collected this level, shown on the results screen.
	/// </summary>
	private int kills;
	private int killsMoney;
	
	
	//PLAYER PARAMS
	private float				startPlayerLife;
	/// <summary>
	/// Kept between 0 (by HitBase) and startPlayerLife (by the regeneration cap in Update).
	/// </summary>
	private float				curPlayerLife;
	/// <summary>
	/// Life regained per second. It is set to zero once defeat begins.
	/// </summary>
	private float				selfRepair;
	public Transform			basePositionT;
	
	//INSTANCES
	private Player				player;
	private WaveTemplatesMGR	waveMgr;
	private WaveTemplate		wavesTemplate;
	[HideInInspector]
	public WaveTemplate			bossTemplate;
	[HideInInspector]
	public LinkedList<Enemy>	Enemies;
	
	/// <summary>
	/// Enemy of the latest wave with the largest x. The wave logic waits for it to move inside the
	/// screen.
	/// </summary>
	private Enemy trailingEnemy;
	[HideInInspector]
	public Enemy bossEnemy;
	
	
	/// <summary>
	/// Index of the next normal wave to spawn, and the Time.time at which the previous wave was
	/// judged inside the screen.
	/// </summary>
	int waveIndex;
	float lastWaveTime;

	/// <summary>
	/// The spawn grid, a small random offset per slot, the identity slot order, and a working copy
	/// of that order that GenerateWave shuffles.
	/// </summary>
	private Vector3[] Positions;
	private Vector3[] PositionsRandomOffsets;
	private int[] PositionIndeces;
	private int[] PositionIndecesShuffled;

	private bool allWavesAreGenerated = false;
	private bool winCoroutineStarted = false;
	
	//AUDIO
	private AudioSource				audioSourceMusic;
	[HideInInspector]
	public AudioSource				audioSourceBugHit;
	private AudioSource				audioSourceBaseHit;
	private AudioSource				audioSourceGUI;
	public AudioClip[]				baseHitSounds;
	public AudioClip[]				enemyHitSounds;
	public AudioClip				WinMusic;
	public AudioClip				DefeatMusic;
	public AudioClip				buttonClickSound;
	public AudioClip				swReloadSound;
	
	//OBJECTS POOL
	public ObjectsToPoolStruct		objectsToPool;
	
	//BASE HIT GUI
	public BaseHitGUI baseHitSlats;
	#endregion

	/// <summary>
	/// Which normal template was chosen (0 or 1). It is sent with the result event to analytics.
	/// </summary>
	private int templIndex;
	
	#region GoogleAnalytics
	/// <summary>
	/// Every analytics call below sits in an empty catch, so a failure there never stops the game.
	/// </summary>
	public GoogleAnalyticsV3 analytics;
	#endregion

    /// <summary>
    /// Merges the bounds of all child renderers, projects the top-left and bottom-right corners
    /// through GUICam and flips y, so the result matches tapPos. On an 800 px high screen, corners
    /// at screen y 700 and 600 give rect y 100 and height 100. The object needs at least one child
    /// Renderer.
    /// </summary>
    Rect GetBoundsInScreenSpace(Transform obj)
	{
		Bounds coliderBounds = obj.GetComponentInChildren<Renderer>().bounds;
		foreach( Renderer r in obj.GetComponentsInChildren<Renderer>()) coliderBounds.Encapsulate(r.bounds);
		var v3BoxMin = GUICam.WorldToScreenPoint(new Vector3(coliderBounds.min.x, coliderBounds.max.y, 0));
		var v3BoxMax = GUICam.WorldToScreenPoint(new Vector3(coliderBounds.max.x, coliderBounds.min.y, 0));
		return new Rect(v3BoxMin.x, (Screen.height-v3BoxMin.y), v3BoxMax.x-v3BoxMin.x, v3BoxMin.y-v3BoxMax.y);
	}


	/// <summary>
	/// Copies the current player's upgrade values into the gun, laser towers and special weapons,
	/// and sets reload time, starting life and self-repair. Awake must call it after
	/// ScreenPositions and the special-weapon buttons are set, because both are used here.
	/// </summary>
	void LoadPlayerData()
	{
		player = Player.curPlayerInstance;
		curStage = player.stage;
		
		// Double is a percentage. Zero selects the Gun_1 prefab and any other value selects Gun_2.
		// Zero is then changed to 1 so that it leaves fireRate as it is: FireRate 4 with Double 50
		// gives 4 × 0.5 = 2.
		float doubleShot = player.GetPropByName("Double").GetValues()[0]/100f;
        if (doubleShot == 0)
        {
            gun = ((GameObject)Instantiate(Resources.Load<GameObject>("Gun_1"))).GetComponent<Gun>();
        }
        else
        {
            gun = ((GameObject)Instantiate(Resources.Load<GameObject>("Gun_2"))).GetComponent<Gun>();
        }
		
		if (doubleShot == 0) doubleShot = 1;
		gun.transform.position = new Vector3(ScreenPositions[0].x + 0.4f, (ScreenPositions[1].y - ScreenPositions[1].y) / 2, -5);
		gun.Init();
		gun.damage = player.GetPropByName("Damage").GetValues()[0];
		gun.fireRate = player.GetPropByName("FireRate").GetValues()[0] * doubleShot;
		gun.push = player.GetPropByName("Push").GetValues()[0];
		gun.fatalShotProb = player.GetPropByName("Fatal").GetValues()[0];
		
		// Towers go 0.5 right of the left edge. Mathf.Sign(0) is 1, so tower 0 sits 1.5 above the
		// bottom and tower 1 sits 1.5 below the top. ScreenPositions has only four entries.
		int numLaserTowers = (int)player.GetPropByName("LaserT").GetValues()[0];
		if(numLaserTowers > 0) 
		{
			LaserTowers = new Gun_LaserTower[numLaserTowers];
			for(int i = 0; i < numLaserTowers; i++)
			{
				LaserTowers[i] = ((GameObject)Instantiate(Resources.Load<GameObject>("LaserTower"))).GetComponent<Gun_LaserTower>();
				LaserTowers[i].transform.position = new Vector3(ScreenPositions[0].x + 0.5f, ScreenPositions[i].y - Mathf.Sign(i-1)*1.5f, -5);
				LaserTowers[i].Init();
				LaserTowers[i].game = this;
				LaserTowers[i].damage = player.GetPropByName("LaserTPower").GetValues()[0];
				// Reload time becomes shots per second: a reload of 0.5 gives fireRate 2.
				LaserTowers[i].fireRate = 1f/player.GetPropByName("LaserTReload").GetValues()[0];
			}
		}
		
		// A weapon with upgrade level 0 is not made available, and every sprite under its button's
		// parent drops to alpha 0.5.
		if(player.GetPropByName("Explosion").level != 0)
		{
			swExplosion.isAvailable = true;
			swExplosion.prefab.GetComponent<SW_Explosion>().damage = player.GetPropByName("Explosion").GetValues()[0];
			swExplosion.prefab.GetComponent<SW_Explosion>().push = player.GetPropByName("Explosion").GetValues()[1];
			swExplosion.numOfBombs = (int)player.GetPropByName("ExplCount").GetValues()[0];
			// The tail object is told which prefab it carries.
			swExplosion.tail.GetChild(0).GetComponent<SW_Tail>().sw = swExplosion.prefab;
		}
		else // Making button transparent
		{
			foreach(SpriteRenderer sr in swExplosion.btn_Button.transform.parent.GetComponentsInChildren<SpriteRenderer>())
			{
				sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0.5f);
			}
		}
		
		if(player.GetPropByName("Freeze").level != 0)
		{
			swFreeze.isAvailable = true;
			swFreeze.prefab.GetComponent<SW_Freeze>().damage = player.GetPropByName("Freeze").GetValues()[0];
			swFreeze.prefab.GetComponent<SW_Freeze>().freezeTime = player.GetPropByName("Freeze").GetValues()[1];
			swFreeze.prefab.GetComponent<SW_Freeze>().freezeDamageMult = player.GetPropByName("Freeze").GetValues()[2];
			swFreeze.numOfBombs = (int)player.GetPropByName("FreezeCount").GetValues()[0];
			swFreeze.tail.GetChild(0).GetComponent<SW_Tail>().sw = swFreeze.prefab;
		}
		else // Making button transparent
		{
			foreach(SpriteRenderer sr in swFreeze.btn_Button.transform.parent.GetComponentsInChildren<SpriteRenderer>())
			{
				sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0.5f);
			}
		}
		
		if(player.GetPropByName("Gas").level != 0)
		{
			swGas.isAvailable = true;
			swGas.prefab.GetComponent<SW_Gas>().damage = player.GetPropByName("Gas").GetValues()[0];
			swGas.prefab.GetComponent<SW_Gas>().slowDownMult = player.GetPropByName("Gas").GetValues()[1];
			swGas.prefab.GetComponent<SW_Gas>().gasTime = player.GetPropByName("Gas").GetValues()[2];
			swGas.numOfBombs = (int)player.GetPropByName("GasCount").GetValues()[0];
			swGas.tail.GetChild(0).GetComponent<SW_Tail>().sw = swGas.prefab;
		}
		else // Making button transparent
		{
			foreach(SpriteRenderer sr in swGas.btn_Button.transform.parent.GetComponentsInChildren<SpriteRenderer>())
			{
				sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0.5f);
			}
		}

		swReloadTime = player.GetPropByName("SWReload").GetValues()[0];
		startPlayerLife = curPlayerLife = player.GetPropByName("Life").GetValues()[0];
		selfRepair = player.GetPropByName("SelfRepair").GetValues()[0];
	}
	
	/// <summary>
	/// The order of steps matters. Screen geometry comes first, then the button lookups, then
	/// LoadPlayerData (which sets curStage and uses both), then the wave templates, the pools and
	/// the bomb patterns.
	/// </summary>
	void Awake()
	{
		gamePaused = false; defeated = false; winCoroutineStarted = false;

		kills = 0; killsMoney = 0; // for animation KILLS N $-
		ScreenPositions = new Vector3[4];
		Cam = Camera.main;
		
		// Enlarges the orthographic view on screens narrower than 3:2. At 4:3 the ratio is 1.333,
		// so the size grows by 1.5/1.333 = 1.125. At 16:9, Max(1, 0.84) leaves it unchanged.
		float screenRatio = Screen.width*1.0f/(Screen.height*1.0f);
		Camera.main.orthographicSize = Camera.main.orthographicSize * Mathf.Max(1f, 1.5f / screenRatio) ;

		levelGeometry = GameObject.Find("levelGeometry").transform;
		ScreenPositions[0] = new Vector3(Cam.ScreenToWorldPoint(new Vector3(0, 0, 0)).x, -levelGeometry.localScale.y/2f + 0.25f, 0);
		ScreenPositions[1] = new Vector3(Cam.ScreenToWorldPoint(new Vector3(0, 0, 0)).x, levelGeometry.localScale.y/2f - 0.25f, 0);
		ScreenPositions[2] = new Vector3(Cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height,0)).x, levelGeometry.localScale.y/2f - 0.25f, 0);
		ScreenPositions[3] = new Vector3(Cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height,0)).x, -levelGeometry.localScale.y/2f + 0.25f, 0);
		
		basePlane = GameObject.Find("basePlane").GetComponent<SpriteRenderer>();
		levelPlane = GameObject.Find("levelPlane").GetComponent<SpriteRenderer>();
		// Settings Level position
		levelGeometry.position = new Vector3(ScreenPositions[0].x + levelGeometry.localScale.x - 0.25f, 0, 10);
		
		// Settings Up&Down borders
		GameObject go = new GameObject();
		BoxCollider bBorder = go.AddComponent<BoxCollider>();
		bBorder.size = new Vector3(ScreenPositions[2].x - ScreenPositions[1].x, 0.4f, 2);
		bBorder.center = new Vector3(0, ScreenPositions[1].y + 0.2f);
		bBorder.gameObject.layer = LayerMask.NameToLayer("Bullets_Explosions");
		
		GameObject go2 = new GameObject();
		BoxCollider bBorder2 = go2.AddComponent<BoxCollider>();
		bBorder2.size = new Vector3(ScreenPositions[2].x - ScreenPositions[1].x, 0.4f, 2);
		bBorder2.center = new Vector3(0, ScreenPositions[0].y - 0.2f);
		bBorder2.gameObject.layer = LayerMask.NameToLayer("Bullets_Explosions");
		
		GameObject go3 = new GameObject();
		BoxCollider bBorder3 = go3.AddComponent<BoxCollider>();
		bBorder3.size = new Vector3(0.4f, ScreenPositions[1].y - ScreenPositions[0].y, 2);
		bBorder3.center = new Vector3(ScreenPositions[2].x + 0.2f, 0);
		bBorder3.gameObject.layer = LayerMask.NameToLayer("Bullets_Explosions");

		SpecWeapons = new Dictionary<SpecWeaponType, SpecWeapon>(3);
		SpecWeapons.Add(SpecWeaponType.Explosion, swExplosion);
		SpecWeapons.Add(SpecWeaponType.Freeze, swFreeze);
		SpecWeapons.Add(SpecWeaponType.Gas, swGas);

		// Buttons are found by scene name. Each hit rect comes from the normal sprite, and the
		// pressed sprite and reload icon start hidden.
		swExplosion.btn_Button = GameObject.Find("btn_SW_Explosion_Normal");
		swExplosion.btn_Button_Pressed = GameObject.Find("btn_SW_Explosion_Pressed");
		swExplosion.btnRect = GetBoundsInScreenSpace(swExplosion.btn_Button.transform);
		swExplosion.btn_Button_Pressed.SetActive(false);
		swExplosion.btn_Reload = GameObject.Find("icon_SW_Explosion_Reload").GetComponent<SpriteRenderer>();
		swExplosion.btn_Reload.gameObject.SetActive(false);

		swFreeze.btn_Button = GameObject.Find("btn_SW_Freeze_Normal");
		swFreeze.btn_Button_Pressed = GameObject.Find("btn_SW_Freeze_Pressed");
		swFreeze.btnRect = GetBoundsInScreenSpace(swFreeze.btn_Button.transform);
		swFreeze.btn_Button_Pressed.SetActive(false);
		swFreeze.btn_Reload = GameObject.Find("icon_SW_Freeze_Reload").GetComponent<SpriteRenderer>();
		swFreeze.btn_Reload.gameObject.SetActive(false);

		swGas.btn_Button = GameObject.Find("btn_SW_Gas_Normal");
		swGas.btn_Button_Pressed = GameObject.Find("btn_SW_Gas_Pressed");
		swGas.btnRect = GetBoundsInScreenSpace(swGas.btn_Button.transform);
		swGas.btn_Button_Pressed.SetActive(false);
		swGas.btn_Reload = GameObject.Find("icon_SW_Gas_Reload").GetComponent<SpriteRenderer>();
		swGas.btn_Reload.gameObject.SetActive(false);

		LoadPlayerData();
		// One background per 20 stages: stages 1 to 20 use index 0 and stages 21 to 40 use index
		// 1. The particle object for that index is turned on if it exists.
		levelPlane.sprite = levelSprites[(curStage-1)/20];
        if (levelParticles[(curStage - 1) / 20] != null)
        {
            levelParticles[(curStage - 1) / 20].gameObject.SetActive(true);
        }
		
		btn_Pause = GameObject.Find("btn_Pause_Pressed");
		btnPause_Rect = GetBoundsInScreenSpace(btn_Pause.transform);
		btn_Pause.SetActive(false);
		
		lifeBar = GameObject.Find("LifeBarFull").transform;
		txt_Life  =	GameObject.Find("txt_Life").GetComponent<TextMesh>();
		txt_Stage =	GameObject.Find("txt_Day").GetComponent<TextMesh>();
		txt_Stage.text = "DAY-" + curStage;
		txt_Waves =	GameObject.Find("txt_Wave").GetComponent<TextMesh>();
		txt_Money = GameObject.Find("txt_Money").GetComponent<TextMesh>();
		txt_Money.text = "$" + Player.curPlayerInstance.money;

		Enemies = new LinkedList<Enemy>();
		waveMgr = (WaveTemplatesMGR) Instantiate(Resources.Load<WaveTemplatesMGR>("WaveTemplatesMGR"));
		
		allWavesAreGenerated = false;
		List<WaveTemplate> normalTemplatesForTheCurrentStage = waveMgr.GetTemplatesForStage(curStage, false);

        // Range(0,100) yields 0 to 99, so 50 to 99 picks template 0 and 0 to 49 picks template 1:
        // an even split between the first two templates only.
        if (normalTemplatesForTheCurrentStage.Count > 1)
        {
            templIndex = UnityEngine.Random.Range(0, 100) > 49 ? 0 : 1;
        }
        else
        {
            templIndex = 0;
        }

		if (normalTemplatesForTheCurrentStage.Count != 0)
			wavesTemplate = normalTemplatesForTheCurrentStage[templIndex];
		else wavesTemplate = null;

		bossTemplate = null;

		// Boss stages pick one boss template at random from those the manager returns.
		if(isBossStage)
		{
			List<WaveTemplate> bossTemplatesForTheCurrentStage = waveMgr.GetTemplatesForStage(curStage, true);

			if (bossTemplatesForTheCurrentStage.Count != 0)
            {
                bossTemplate = bossTemplatesForTheCurrentStage[UnityEngine.Random.Range(0, bossTemplatesForTheCurrentStage.Count)];
            }
		}


		// Parallel lists indexed by position in enemyPrefabsInCurWave: the total count of each
		// prefab across all waves and its largest single wave. Both size the object pools.
		List<GameObject> enemyPrefabsInCurWave = new List<GameObject>();
		List<int> NofOneEnemyPrefabInCurWave = new List<int>();
		List<int> maxWaveOfOneEnemyPrefabInCurWave = new List<int>();
		int numOfParticles_Bug_201 = 0;
		int numOfParticles_Bug_202 = 0;
		int numOfParticles_Bug_103 = 0;
		                                                                                                
		// Loads each wave's prefab by its enum name and computes enemy life by text substitution
		// into the manager's equation. The invariant culture keeps the decimal separator a point
		// for the parser.
		for(int i = 0; i < wavesTemplate.EnemyWaves.Count; i++)
		{
			wavesTemplate.EnemyWaves[i].enemyPrefab = Resources.Load<GameObject>(wavesTemplate.EnemyWaves[i].enemyType.ToString());
			wavesTemplate.EnemyWaves[i].enemyLife = EquationParser.parseMathString(waveMgr.enemyLifeEquation.Replace("stage", curStage.ToString()).Replace("life", wavesTemplate.EnemyWaves[i].enemyPrefab.GetComponent<Enemy>().life.ToString(CultureInfo.InvariantCulture)));

			// Two waves of the same prefab with N 5 and 8 give a total of 13 and a maximum of 8.
			int index = enemyPrefabsInCurWave.IndexOf(wavesTemplate.EnemyWaves[i].enemyPrefab);
			if(index == -1)
			{
				enemyPrefabsInCurWave.Add(wavesTemplate.EnemyWaves[i].enemyPrefab);
				NofOneEnemyPrefabInCurWave.Add(wavesTemplate.EnemyWaves[i].N);
				maxWaveOfOneEnemyPrefabInCurWave.Add(wavesTemplate.EnemyWaves[i].N);
			}else
			{
				NofOneEnemyPrefabInCurWave[index] += wavesTemplate.EnemyWaves[i].N;
				if(wavesTemplate.EnemyWaves[i].N > maxWaveOfOneEnemyPrefabInCurWave[index])
				{
					maxWaveOfOneEnemyPrefabInCurWave[index] = wavesTemplate.EnemyWaves[i].N;
				}
			}
			
			// Projectile and kamikaze-explosion pools are sized by how many enemies of these types
			// appear.
			if(wavesTemplate.EnemyWaves[i].enemyType == EnemyWave.EnemyType.Bug_201) numOfParticles_Bug_201 += wavesTemplate.EnemyWaves[i].N;
			if(wavesTemplate.EnemyWaves[i].enemyType == EnemyWave.EnemyType.Bug_202) numOfParticles_Bug_202 += wavesTemplate.EnemyWaves[i].N;
			if(wavesTemplate.EnemyWaves[i].enemyType == EnemyWave.EnemyType.Bug_103) numOfParticles_Bug_103 += wavesTemplate.EnemyWaves[i].N;
		}
		
		if(bossTemplate != null)
		{
			for(int i = 0; i < bossTemplate.EnemyWaves.Count; i++)
			{
				bossTemplate.EnemyWaves[i].enemyPrefab = Resources.Load<GameObject>(bossTemplate.EnemyWaves[i].enemyType.ToString());
				bossTemplate.EnemyWaves[i].enemyLife = EquationParser.parseMathString(waveMgr.enemyLifeEquation.Replace("stage", curStage.ToString()).Replace("life", bossTemplate.EnemyWaves[i].enemyPrefab.GetComponent<Enemy>().life.ToString(CultureInfo.InvariantCulture)));

				int index = enemyPrefabsInCurWave.IndexOf(bossTemplate.EnemyWaves[i].enemyPrefab);
				if(index == -1)
				{
					enemyPrefabsInCurWave.Add(bossTemplate.EnemyWaves[i].enemyPrefab);
					NofOneEnemyPrefabInCurWave.Add(bossTemplate.EnemyWaves[i].N);
					maxWaveOfOneEnemyPrefabInCurWave.Add(bossTemplate.EnemyWaves[i].N);
				}else
				{
					NofOneEnemyPrefabInCurWave[index] += bossTemplate.EnemyWaves[i].N;
					if(bossTemplate.EnemyWaves[i].N > maxWaveOfOneEnemyPrefabInCurWave[index])
					{
						maxWaveOfOneEnemyPrefabInCurWave[index] = bossTemplate.EnemyWaves[i].N;
					}
				}
			
				if(bossTemplate.EnemyWaves[i].enemyType == EnemyWave.EnemyType.Bug_201) numOfParticles_Bug_201 += bossTemplate.EnemyWaves[i].N;
				if(bossTemplate.EnemyWaves[i].enemyType == EnemyWave.EnemyType.Bug_202) numOfParticles_Bug_202 += bossTemplate.EnemyWaves[i].N;
				if(bossTemplate.EnemyWaves[i].enemyType == EnemyWave.EnemyType.Bug_103) numOfParticles_Bug_103 += bossTemplate.EnemyWaves[i].N;
			}
			
			// The boss (the first boss wave) gets its life from bossLifeEquation, which replaces
			// the value set in the loop.
			bossTemplate.EnemyWaves[0].enemyLife = EquationParser.parseMathString(waveMgr.bossLifeEquation.Replace("stage", curStage.ToString()).Replace("life", bossTemplate.EnemyWaves[0].enemyPrefab.GetComponent<Enemy>().life.ToString(CultureInfo.InvariantCulture)));
		}
		
		txt_Waves.text = "WAVE:1/" + wavesTemplate.EnemyWaves.Count;
		PrepearEemyGenerator();
		
		// UpdateGenerator measures its 2 second start delay from here.
		generatorStartedTime = Time.time;
		
		// Listener volume is zero while the pools are filled and back to 1 after them. The player's
		// mute setting is applied only after that.
		AudioListener.volume = 0f;
		//Setting object's capacity
		for(int i = 0; i < enemyPrefabsInCurWave.Count; i++)
		{
			// Capacity is the larger of total/1.4 and the largest wave: a total of 13 and a
			// maximum of 8 give Max(9, 8) = 9.
			ObjectPool.SetObjectCapacity(enemyPrefabsInCurWave[i], Mathf.Max((int)(NofOneEnemyPrefabInCurWave[i]/1.4), maxWaveOfOneEnemyPrefabInCurWave[i]));
		}
		// Explosion effects are sized to the average enemies per wave times 1.8, rounded up.
		// Sparkles below use times 4.
		ObjectPool.SetObjectCapacity(objectsToPool.BugExplosion, Mathf.CeilToInt(wavesTemplate.summOfEnemies/wavesTemplate.EnemyWaves.Count * 1.8f));
		ObjectPool.SetObjectCapacity(objectsToPool.BugExplosionFreeze, Mathf.CeilToInt(wavesTemplate.summOfEnemies/wavesTemplate.EnemyWaves.Count * 1.8f));

        ObjectPool.SetObjectCapacity(objectsToPool.ShootingBall_1, numOfParticles_Bug_201);
        ObjectPool.SetObjectCapacity(objectsToPool.ShootingBall_2, numOfParticles_Bug_202);
        ObjectPool.SetObjectCapacity(objectsToPool.Sparkles, (int)(wavesTemplate.summOfEnemies / wavesTemplate.EnemyWaves.Count * 4.0));
		ObjectPool.SetObjectCapacity(objectsToPool.KamikadzeExplosion, numOfParticles_Bug_103);
		
		// One pooled bomb and one tail for each bomb a weapon drops.
		ObjectPool.SetObjectCapacity(swExplosion.prefab.gameObject, swExplosion.numOfBombs);
		ObjectPool.SetObjectCapacity(swExplosion.tail.gameObject, swExplosion.numOfBombs);
		ObjectPool.SetObjectCapacity(swGas.prefab.gameObject, swGas.numOfBombs);
		ObjectPool.SetObjectCapacity(swGas.tail.gameObject, swGas.numOfBombs);
		ObjectPool.SetObjectCapacity(swFreeze.prefab.gameObject, swFreeze.numOfBombs);
		ObjectPool.SetObjectCapacity(swFreeze.tail.gameObject, swFreeze.numOfBombs);
		
		//calculating number of bullets contained in Viewport
		float timeOfBulletFly = Mathf.Abs(ScreenPositions[0].x - ScreenPositions[2].x)/gun.bulletSpeed;
		int numOfBulletsInScene = Mathf.CeilToInt(timeOfBulletFly * gun.fireRate);
		ObjectPool.SetObjectCapacity(objectsToPool.Bullet, numOfBulletsInScene);
		ObjectPool.SetObjectCapacity(objectsToPool.FatalShot, Mathf.CeilToInt(numOfBulletsInScene*gun.fatalShotProb));


		AudioListener.volume = 1f;
		
		// Builds four bomb layouts per available weapon so each volley can use a different one. It
		// also sizes the aiming gizmo to cover the area.
		foreach(SpecWeapon sw in SpecWeapons.Values)
		{
			sw.gizmo.gameObject.SetActive(false);
			
			if(!sw.isAvailable) continue;
			
			sw.PrefabPositions = new Vector3[4][];

			// A single bomb keeps one offset, the default zero, so it lands exactly at the drop
			// point. The gizmo's scale equals its diameter.
			if(sw.numOfBombs == 1) // circular explosions
			{
				for(int j = 0; j < 4; j++) 
				{	
					sw.PrefabPositions[j] = new Vector3[1];
					float r = sw.prefab.GetComponent<SW_Weapon>().radius * 2f;
                    sw.gizmo.localScale = new Vector3(r, r, r);
				}
			}
			else
			{
				float minR = sw.prefab.GetComponent<SW_Weapon>().radius;
				// Ring radius is 0.9·r + 0.2·r·(n−3). With radius 1 and 5 bombs this is 1.3, with
				// 4 on the ring 90° apart. For more than 4 bombs the last slot stays at the
				// centre. The gizmo becomes 2·(1.3+1) = 4.6 wide.
				float maxR = minR - minR*0.1f + 0.2f*minR*(sw.numOfBombs-3);
				
				int numOfBombs_ = sw.numOfBombs;
				if(sw.numOfBombs > 4) numOfBombs_--;
				
				for(int i = 0; i < 4; i++)
				{
					// Layout i is rotated 45·i degrees plus 0 to 13 random degrees, then shuffled
					// so bombs land in random order.
					int rAngle = 45 * i + UnityEngine.Random.Range(0, 14);
					sw.PrefabPositions[i] = new Vector3[sw.numOfBombs];
					
					for(int j = 0; j < numOfBombs_; j++)   // Circle
					{
						sw.PrefabPositions[i][j].x = maxR * Mathf.Cos(j * 360f/numOfBombs_ * Mathf.PI/180f + Mathf.PI/180f * rAngle);
						sw.PrefabPositions[i][j].y = maxR * Mathf.Sin(j * 360f/numOfBombs_ * Mathf.PI/180f + Mathf.PI/180f * rAngle);
					}
					
					RandomizeArray(sw.PrefabPositions[i]); 
				}

                sw.gizmo.localScale = new Vector3((2f * ( maxR + minR)), (2f * (maxR + minR)), (2f * (maxR + minR)));
			}
		}
		
		// Takes four AudioSource components in a fixed order: enemy hits, base hits, music, GUI.
		audioSourceBugHit = GetComponents<AudioSource>()[0];
		audioSourceBaseHit = GetComponents<AudioSource>()[1];
		audioSourceMusic = GetComponents<AudioSource>()[2];
		audioSourceGUI = GetComponents<AudioSource>()[3];
		// The saved mute choices apply only now, after the pools are filled. Music ignores
		// listener volume, so sound mute leaves it playing. Music and GUI ignore listener pause,
		// so they still play on the pause screen.
		if(player.muteMusic) audioSourceMusic.mute = true;
		if(player.muteSound) AudioListener.volume = 0f;

		audioSourceMusic.ignoreListenerVolume = true;
		audioSourceMusic.ignoreListenerPause = true;
		audioSourceGUI.ignoreListenerPause = true;
		
		audioSourceMusic.Play();
		
		guiLoadingScreen.gameObject.SetActive(false);
		
		#region Analytics
		try 
		{
			analytics.LogScreen(new AppViewHitBuilder()
			    .SetScreenName("Level_"+curStage.ToString("000")));
		}
		catch{}
		#endregion
		
		
		gamePaused = false;
	}
	
	void OnApplicationQuit()
	{
		try
		{analytics.StopSession();}catch{}
	}
	
	private int curLvlInd;
	/// <summary>
	/// Moves to the next background sprite, going back to the first after the last.
	/// </summary>
	private void ChangeLevel()
	{
		curLvlInd++;
		if(curLvlInd >= levelSprites.Length) curLvlInd = 0;
		levelPlane.GetComponent<SpriteRenderer>().sprite = levelSprites[curLvlInd];
	}
	
	/// <summary>
	/// Time.timeScale 0 freezes Time.time, Time.deltaTime and WaitForSeconds, so the generator,
	/// regeneration and weapon timers stop. The toggles are set from the saved mute flags.
	/// </summary>
	void Pause()
	{
		guiPause.gameObject.SetActive(true);

        guiPause.GetGUIElementByName("tgl_Music").toggleState = player.muteMusic;
        guiPause.GetGUIElementByName("tgl_Sound").toggleState = player.muteSound;

		gamePaused = true;

		Time.timeScale = 0f;
		
		AudioListener.pause = true;
		AudioTools.PlaySound(audioSourceGUI, buttonClickSound);
	}
	/// <summary>
	/// Undoes Pause: hides the menu, restores time scale and unpauses audio.
	/// </summary>
	void Play()
	{
		guiPause.gameObject.SetActive(false);

		gamePaused = false;

		Time.timeScale = 1f;
		AudioListener.pause = false;
	}

#region Update - SW
	#region Temp variables
	private int curBaseSpriteIndex;
	#endregion

	/// <summary>
	/// Per frame: touch handling, defeat check, life regeneration and display, weapon volleys and
	/// reloads, wave generation, win check, money text.
	/// </summary>
	void Update()
	{
		if(gamePaused || defeated) return;
        #region Touches
        // On press, buttons are tested in this order: explosion, freeze, gas, pause. A weapon
        // button counts only if the weapon is available and reloaded. A press anywhere else starts
        // the gun.
        if (Input.GetMouseButtonDown(0))
		{
			tapPos =  Input.mousePosition;
			tapPos.y = Screen.height - tapPos.y;
			
			if(swExplosion.isAvailable && swExplosion.isReady && swExplosion.btnRect.Contains(tapPos))
			{
				
				buttonPressed = ButtonPressed.swExplosion;
				swExplosion.btn_Button_Pressed.SetActive(true);
			}else
			if(swFreeze.isAvailable && swFreeze.isReady && swFreeze.btnRect.Contains(tapPos))
			{
				buttonPressed = ButtonPressed.swFreeze;
				swFreeze.btn_Button_Pressed.SetActive(true);
			}else
			if(swGas.isAvailable && swGas.isReady && swGas.btnRect.Contains(tapPos))
			{
				buttonPressed = ButtonPressed.swGas;
				swGas.btn_Button_Pressed.SetActive(true);
			}else
			if(btnPause_Rect.Contains(tapPos))
			{
				buttonPressed = ButtonPressed.pause;
				btn_Pause.SetActive(true);
			}else
			{
				buttonPressed = ButtonPressed.field;
				gun.StartShooting();
			}
		}
		
		// On release, a weapon fires only if the pointer is released outside its button. Dragging
		// off the button aims it, and releasing over the button cancels. The pause button acts
		// only if the release is still inside it.
		if(Input.GetMouseButtonUp(0))
		{
			tapPos = tapPos2 = Input.mousePosition;
			tapPos.y = Screen.height - tapPos.y;
			if(buttonPressed == ButtonPressed.field)
			{
				gun.StopShooting();
			}else if(buttonPressed == ButtonPressed.pause)
			{
				btn_Pause.SetActive(false);
				if(btnPause_Rect.Contains(tapPos))
				{
					Pause();
				}
			}else if(buttonPressed == ButtonPressed.swExplosion) 
			{
				swExplosion.btn_Button_Pressed.SetActive(false);
				HideActionGizmo(SpecWeaponType.Explosion);
				if(!swExplosion.btnRect.Contains(tapPos)) 
				{
					swExplosion.isShooted = true;
					UpdateSWAction(swExplosion, Cam.ScreenToWorldPoint(tapPos2));
				}
			}else if(buttonPressed == ButtonPressed.swFreeze) 
			{
				swFreeze.btn_Button_Pressed.SetActive(false);
				HideActionGizmo(SpecWeaponType.Freeze);
				if(!swFreeze.btnRect.Contains(tapPos)) 
				{
					swFreeze.isShooted = true;
					UpdateSWAction(swFreeze, Cam.ScreenToWorldPoint(tapPos2));
				}
			}else if(buttonPressed == ButtonPressed.swGas) 
			{
				swGas.btn_Button_Pressed.SetActive(false);
				HideActionGizmo(SpecWeaponType.Gas);
				if(!swGas.btnRect.Contains(tapPos)) 
				{
					swGas.isShooted = true;
					UpdateSWAction(swGas, Cam.ScreenToWorldPoint(tapPos2));
				}
			}
				
			buttonPressed = ButtonPressed.none;
		}
		
		// While a weapon button is held, its aiming gizmo follows the pointer.
		switch(buttonPressed)
		{
			
			case ButtonPressed.none : break;
			case ButtonPressed.field : break;
			case ButtonPressed.swExplosion : DrawSWGizmo(SpecWeaponType.Explosion); break;
			case ButtonPressed.swFreeze : DrawSWGizmo(SpecWeaponType.Freeze); break;
			case ButtonPressed.swGas : DrawSWGizmo(SpecWeaponType.Gas); break;
			default : break;
		}
		#endregion
		
		// WinDefeat sets defeated before its first wait, so the next frame returns early and this
		// branch starts only one coroutine. selfRepair is zeroed so regeneration cannot lift life
		// back above 0.
		if(curPlayerLife <= 0)
		{
			selfRepair = 0;
            StartCoroutine(WinDefeat(false));
			winCoroutineStarted = true;
		}
		
		// Regeneration capped at the starting life: 2 per second over a 0.016 s frame adds 0.032.
		curPlayerLife = Mathf.Min(curPlayerLife + selfRepair * Time.deltaTime, startPlayerLife);
		lifeBar.localScale = new Vector3(curPlayerLife / startPlayerLife, 1, 1);
		txt_Life.text = ((int)curPlayerLife).ToString();
		
		// Full life picks sprite 0 and zero life picks the last one. With 5 sprites at 50% life: 4
		// − round(2) = 2.
		curBaseSpriteIndex = (baseSprites.Length-1) - Mathf.RoundToInt((baseSprites.Length-1)*curPlayerLife / startPlayerLife);
		if(basePlane.sprite != baseSprites[curBaseSpriteIndex])
		{
			basePlane.sprite = baseSprites[curBaseSpriteIndex];
		}
		
		// Advances any volley in flight. The zero position is never used as a target, because a
		// volley takes its position on the first call made at release.
		UpdateSWAction(swExplosion, Vector3.zero);
		UpdateSWAction(swFreeze, Vector3.zero);
		UpdateSWAction(swGas, Vector3.zero);
		
		foreach(SpecWeapon sw in SpecWeapons.Values)
		{
			if(sw.isAvailable && !sw.isReady)
			{
                // The reload icon's red channel grows from 0 to 1, so it changes from cyan to
                // white. When the elapsed time passes swReloadTime the weapon is ready again and a
                // sound plays.
                sw.btn_Reload.color = new Color(((Time.time - sw.StartTime) / swReloadTime), 1, 1);
                if ((Time.time - sw.StartTime) / swReloadTime > 1f)
				{
					sw.isReady = true;
					sw.btn_Reload.gameObject.SetActive(false);
					
					AudioTools.PlaySound(audioSourceGUI, swReloadSound);
				}
			}
		}
		
		UpdateGenerator();
		// Win starts once all waves are spawned and every enemy is gone. winCoroutineStarted stops
		// it starting again, and WinDefeat clears the flag if enemies reappear.
		if(allWavesAreGenerated && Enemies.Count == 0 && !winCoroutineStarted)
		{
			StartCoroutine(WinDefeat(true));
			winCoroutineStarted = true;
		}
		
		txt_Money.text = "$" + Player.curPlayerInstance.money;
		// Long amounts are cut to 9 characters: "$1234567890" becomes "$12345678...".
		if(txt_Money.text.Length > 9) txt_Money.text = txt_Money.text.Substring(0, 9)  + "...";
	}
	
	void DrawSWGizmo(SpecWeaponType sWeapon)
	{
		// The gizmo follows the pointer in world space at a fixed z of −12.
		tapPos = Cam.ScreenToWorldPoint(Input.mousePosition);
		tapPos.z = -12f;
        SpecWeapons[sWeapon].gizmo.gameObject.SetActive(true);
		SpecWeapons[sWeapon].gizmo.position = tapPos;
	}
	
	void HideActionGizmo(SpecWeaponType sWeapon)
	{
		SpecWeapons[sWeapon].gizmo.gameObject.SetActive(false);
    }
    /// <summary>
    /// Runs one volley step by step, called on release and then every frame. The first call records
    /// the start time, target and a random layout, and starts the reload. After swTimeOfFly, at
    /// most one tail spawns per call, each once swShotsDelay × index has passed. With 3 bombs they
    /// fall about 0.3, 0.45 and 0.6 s after release, and isShooted clears after the last.
    /// </summary>
    public void UpdateSWAction(SpecWeapon sw, Vector3 pos)
    {
        if (!sw.isShooted) return;
        if (sw.isReady)
        {
            pos.z = 0;
            sw.StartTime = Time.time;
            sw.position = pos;

            sw.prefabPosIndx = UnityEngine.Random.Range(0, 4);
            sw.curValeyIndex = 0;

            sw.isReady = false;
            sw.btn_Reload.gameObject.SetActive(true);
        }
        if ((Time.time - sw.StartTime) < swTimeOfFly) return;

        if ((Time.time - (sw.StartTime + swTimeOfFly)) > swShotsDelay * sw.curValeyIndex)
        {
            ObjectPool.InstantiateObjectInPool(sw.tail.gameObject, sw.PrefabPositions[sw.prefabPosIndx][sw.curValeyIndex] + sw.position, Quaternion.identity);
            sw.curValeyIndex++;
        }

        if (sw.curValeyIndex >= sw.numOfBombs)
        {
            sw.isShooted = false;
        }
	}

	/// <summary>
	/// A coroutine form of a volley, sharing the weapon's reload start. One random value 0 to 3
	/// picks the layout and also rotates it by that many degrees. The drop point is kept in
	/// actionPos for the whole volley.
	/// </summary>
	public IEnumerator SWAction(SpecWeaponType sWeaponType, Vector3 pos)
	{
		actionPos = pos;
		SpecWeapons[sWeaponType].StartTime = Time.time;
		SpecWeapons[sWeaponType].isReady = false;
		SpecWeapons[sWeaponType].btn_Reload.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(swTimeOfFly);
		
		int rAngle = UnityEngine.Random.Range(0, 4);
		for(int i=0;i < SpecWeapons[sWeaponType].numOfBombs; i++)
		{
			ObjectPool.InstantiateObjectInPool(SpecWeapons[sWeaponType].tail.gameObject, Quaternion.Euler(0, 0, rAngle) * SpecWeapons[sWeaponType].PrefabPositions[rAngle][i] + new Vector3(actionPos.x, actionPos.y, -0f), Quaternion.identity);
			yield return new WaitForSeconds(swShotsDelay);
		}
	}
#endregion
	
	#region Actions
	/// <summary>
	/// Shows the hit display, lowers life to no less than 0, plays a random hit sound and shakes
	/// the camera. Shake grows linearly from 5 at damage 2 to 15 at damage 15: damage 8.5 gives
	/// 10·6.5/13 + 5 = 10.
	/// </summary>
	public void HitBase(float damage)
	{
		baseHitSlats.ShowHitGUI(damage);
		
		curPlayerLife = Mathf.Max(0, curPlayerLife - damage);
		
		AudioTools.PlayRandomSound(audioSourceBaseHit, baseHitSounds);
		
		Cam.GetComponent<ShakeCamera>().ShakeCameraNow(10*(damage - 2)/(15f - 2) + 5);
	}
	
	/// <summary>
	/// Pays the manager's enemy price at once and counts it for the results screen. Removing the
	/// enemy from Enemies is what lets the win check see the field empty.
	/// </summary>
	public void KilledEnemy(Enemy enemy)
	{
		kills++;
		
		player.SetMoney(player.money + waveMgr.enemyPrice);
		killsMoney += waveMgr.enemyPrice;
		
		Enemies.Remove(enemy);
	}
	#endregion

    void OnResumePressed(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceGUI, buttonClickSound);

        Play();
    }
    /// <summary>
    /// Sets the static flag before taking the same path as restart.
    /// </summary>
    void OnExitPressed(CustomGUIElement element)
    {
        UpgradeTreeGUIHandler.showMmenu = true;
        OnRestartPressed(null);
    }
    /// <summary>
    /// Play restores Time.timeScale before the load, because the time scale is global and would
    /// stay at 0 in the loaded scene.
    /// </summary>
    void OnRestartPressed(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceGUI, buttonClickSound);

        Play();

        UnityEngine.AudioListener.pause = true;
        guiLoadingScreen.gameObject.SetActive(true);

		Application.LoadLevel(0);
    }

    /// <summary>
    /// A toggle state of false sets the listener volume to 0 and saves the muted state. True
    /// restores full volume.
    /// </summary>
    void OnSoundChanged(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceGUI, buttonClickSound);
		if (!element.toggleState)
        {
            UnityEngine.AudioListener.volume = 0f;
			player.MuteSound(true);
        }else
        {
            UnityEngine.AudioListener.volume = 1f;
			player.MuteSound(false);
        }
    }
    /// <summary>
    /// Same pattern for music, applied through the music source's mute flag.
    /// </summary>
    void OnMusicChanged(CustomGUIElement element)
    {
        AudioTools.PlaySound(audioSourceGUI, buttonClickSound);
        if (!element.toggleState)
        {
            audioSourceMusic.mute = true;
			player.MuteMusic(true);
        }else
        {
			audioSourceMusic.mute = false;
			player.MuteMusic(false);
        }
    }
	
	/// <summary>
	/// Fills the 30-slot spawn grid. Columns start at the right edge plus xOffset and are 3 units
	/// apart. Six rows run up from 2 above the bottom in steps of dy. With the bottom at −4.75 and
	/// the top at 4.75, dy = |−2.75 − 1.25|/5 = 0.8. Each slot also gets a random offset of length
	/// 0.4.
	/// </summary>
	void PrepearEemyGenerator()
	{
		float xOffsetFromSrc = 2;
		
		Positions = new Vector3[enemiesInColumn * numOfColumns];
		PositionsRandomOffsets = new Vector3[enemiesInColumn * numOfColumns];
		PositionIndeces = new int[enemiesInColumn * numOfColumns];
		PositionIndecesShuffled = new int[enemiesInColumn * numOfColumns];
		
		float dy = Mathf.Abs(ScreenPositions[0].y + xOffsetFromSrc - (ScreenPositions[1].y - xOffset))/(enemiesInColumn-1);
		float dx = 3f;
		int index = 0;
		for(int i = 0; i < numOfColumns; i++)
		{
			float x = ScreenPositions[3].x + xOffset + dx*i;
			for(int j = 0; j < enemiesInColumn; j++)
			{
				Positions[index] = new Vector3(x, ScreenPositions[0].y + xOffsetFromSrc + dy*j, (ScreenPositions[0].y + xOffsetFromSrc + dy*j) * enemyYtoZCoef);
				PositionIndeces[index] = index;
				Vector3 pos_ = UnityEngine.Random.insideUnitCircle.normalized * randomPosOffset;
				pos_.z = pos_.y*enemyYtoZCoef;
				PositionsRandomOffsets[index] = pos_;
				index++;
			}
		}
	}
	
	/// <summary>
	/// Shuffles only the first p elements, where p = 0 means the whole array. Going from the end
	/// down to index 1, each element is swapped with one at a random index in [0, p). Elements past
	/// p stay in place.
	/// </summary>
	void RandomizeArray<T>(T[] array, int p = 0)
	{
		if(p == 0) p = array.Length;
		for(int i = p; i > 1; i--) 
		{
			int rIndex = UnityEngine.Random.Range(0, p);
			T tmp = array[rIndex];
			array[rIndex] = array[i-1];
			array[i-1] = tmp;
		}
	}
	
	/// <summary>
	/// The wave size sets how many nearby columns it uses: N 1–3 uses 1, 4–6 uses 2, 7–12 uses 3,
	/// 13–16 uses 4, 17 or more uses 5. With N = 8, the first 18 slots are shuffled and the first 8
	/// of them are used.
	/// </summary>
	public void GenerateWave(EnemyWave enemyWave)
	{
		int colToGen = 1;
		if(enemyWave.N > 3) colToGen = 2;
		if(enemyWave.N > 6) colToGen = 3;
		if(enemyWave.N > 12) colToGen = 4;
		if(enemyWave.N > 16) colToGen = 5;
		
		// Each wave starts from the unshuffled identity order, so earlier shuffles do not carry
		// over.
		PositionIndeces.CopyTo(PositionIndecesShuffled, 0);
		RandomizeArray(PositionIndecesShuffled, colToGen*enemiesInColumn);
		for(int i = 0; i < enemyWave.N; i++)
		{
			Enemy enemy = ObjectPool.InstantiateObjectInPool(enemyWave.enemyPrefab, Positions[PositionIndecesShuffled[i]] + PositionsRandomOffsets[PositionIndecesShuffled[i]], Quaternion.identity).GetComponent<Enemy>();
			enemy.game = this;
			enemy.life = enemy.curLife = enemyWave.enemyLife;
			Enemies.AddLast(enemy);
			
			// trailingEnemy tracks the spawned enemy with the largest x, the farthest from the
			// base. The wave logic waits for it to enter the screen.
			if(trailingEnemy == null || !trailingEnemy.gameObject.activeInHierarchy)
			{
				trailingEnemy = enemy;
			}
			
			if(enemy.transform.position.x > trailingEnemy.transform.position.x)
			{
				trailingEnemy = enemy;
			}
		}
	}
	
	/// <summary>
	/// Spawns the first wave 2 s after Awake. A wave whose trailing enemy is gone or has moved left
	/// of the right edge plus xOffset marks the next wave as due. That wave then spawns after the
	/// previous wave's delay. After the last normal wave the boss spawns on boss stages and
	/// generation ends.
	/// </summary>
	void UpdateGenerator()
	{
		if(Time.time - generatorStartedTime < 2) return;
		if(allWavesAreGenerated) return;
		
		if(readyToGenNextWave && waveIndex == 0 )
		{
			GenerateWave(wavesTemplate.EnemyWaves[waveIndex]);
			txt_Waves.text = "WAVE:" + (waveIndex+1) + "/" + wavesTemplate.EnemyWaves.Count;
			readyToGenNextWave = false;
		}
		
		// Wave 0 has already cleared readyToGenNextWave this frame, so the && stops before
		// EnemyWaves[waveIndex−1] is read with index −1.
		if(readyToGenNextWave && Time.time - lastWaveTime >=  wavesTemplate.EnemyWaves[waveIndex-1].delay)
		{ //if all waves are generated
			if(waveIndex >= wavesTemplate.EnemyWaves.Count)
			{
				if(isBossStage && bossTemplate != null)
				{
					bossWarning.SetActive(true);
					GenerateWave(bossTemplate.EnemyWaves[0]);
					// The boss is the last enemy added, because its wave is generated just before
					// this.
					bossEnemy = Enemies.Last.Value;
					bossEnemy.life = bossEnemy.curLife = bossTemplate.EnemyWaves[0].enemyLife; 
				}
				allWavesAreGenerated = true;
				return;
			}
			
			GenerateWave(wavesTemplate.EnemyWaves[waveIndex]);
			txt_Waves.text = "WAVE:" + (waveIndex+1) + "/" + wavesTemplate.EnemyWaves.Count;
			readyToGenNextWave = false;
		}

		if(!readyToGenNextWave)
		{
			if(trailingEnemy == null || !trailingEnemy.gameObject.activeInHierarchy || trailingEnemy.transform.position.x < ScreenPositions[2].x + xOffset )
			{
				readyToGenNextWave = true;
				lastWaveTime = Time.time;
				waveIndex++;
			}
		}
		
	}

	/// <summary>
	/// The same wave sequence written as a coroutine. It waits for each trailing enemy to enter the
	/// screen, then for the wave's delay. It marks generation finished before the boss spawns.
	/// </summary>
	IEnumerator Generator()
	{
		if(wavesTemplate != null)
		{
			for(int i = 0; i < wavesTemplate.EnemyWaves.Count; i++)
			{
				GenerateWave(wavesTemplate.EnemyWaves[i]);
				txt_Waves.text = "WAVE:" + (i+1) + "/" + wavesTemplate.EnemyWaves.Count;
				while(trailingEnemy != null && trailingEnemy.gameObject.activeInHierarchy && trailingEnemy.transform.position.x > ScreenPositions[2].x + xOffset)
				{
					yield return null;
				}
				yield return new WaitForSeconds(wavesTemplate.EnemyWaves[i].delay);
			}
		}
		
		allWavesAreGenerated = true;
		if(isBossStage && bossTemplate != null)
		{
			bossWarning.SetActive(true);
			GenerateWave(bossTemplate.EnemyWaves[0]);
			bossEnemy = Enemies.Last.Value;
			bossEnemy.life = bossEnemy.curLife = bossTemplate.EnemyWaves[0].enemyLife; 
		}

	}

    /// <summary>
    /// Shows the result of the level. A win waits 1 s and gives up, clearing the flag so Update can
    /// retry, if enemies remain. Otherwise it waits 3 s, pays the bonus and advances the stage. A
    /// defeat stops input effects and waits 2 s. Both then pause the game, fill in the results and
    /// wait for a tap before reloading scene 0.
    /// </summary>
    IEnumerator WinDefeat(bool win)
    {
        winCoroutineStarted = true;

        guiWinDefeat.gameObject.SetActive(true);
        guiWinDefeat.gameObject.SetActive(false);
        int levelBonus;
        if (win)
        {
            yield return new WaitForSeconds(1f);
            if (Enemies.Count != 0)
            {
                winCoroutineStarted = false;
                yield break;
            }

            yield return new WaitForSeconds(3f);

            guiWinDefeat.GetGUIElementByName("frm_Window1").styleName = "frame";
            guiWinDefeat.GetGUIElementByName("frm_Window2").styleName = "frame";

            guiWinDefeat.GetGUIElementByName("lbl_Win").isEnabled = true;
            guiWinDefeat.GetGUIElementByName("lbl_Defeat").isEnabled = false;

			// The bonus equation receives the stage and the remaining life fraction, for example
			// 0.75, written with a decimal point.
			levelBonus = Mathf.RoundToInt(EquationParser.parseMathString(waveMgr.levelBonusEq.Replace("stage", curStage.ToString()).Replace("life", (curPlayerLife/startPlayerLife).ToString(CultureInfo.InvariantCulture))));
			
			player.SetStage(curStage+1);
			player.SetMoney(player.money + levelBonus);
		
            audioSourceMusic.clip = WinMusic;
            audioSourceMusic.loop = false;
        }
        else
        {
            gun.StopShooting();
            defeated = true;
			swExplosion.gizmo.gameObject.SetActive(false);
			swFreeze.gizmo.gameObject.SetActive(false);
			swGas.gizmo.gameObject.SetActive(false);
            yield return new WaitForSeconds(2f);

            levelBonus = 0;

            guiWinDefeat.GetGUIElementByName("frm_Window1").styleName = "frameRed";
            guiWinDefeat.GetGUIElementByName("frm_Window2").styleName = "frameRed";

            guiWinDefeat.GetGUIElementByName("lbl_Win").isEnabled = false;
            guiWinDefeat.GetGUIElementByName("lbl_Defeat").isEnabled = true;

            audioSourceMusic.clip = DefeatMusic;
        }
		// Pause freezes game time. Music still plays because its source ignores listener pause.
		Pause();
       
        audioSourceMusic.Play();
        guiPause.gameObject.SetActive(false);

        guiWinDefeat.GetGUIElementByName("lbl_Stage").text = "DAY - " + curStage.ToString();
        // Remaining life as a rounded percentage: 37.4 of 50 shows 75%.
        guiWinDefeat.GetGUIElementByName("lbl_LifeValue").text = (Mathf.RoundToInt(100 * curPlayerLife/startPlayerLife)).ToString() + "%";
        guiWinDefeat.GetGUIElementByName("lbl_LifeMoney").text = levelBonus.ToString() + "$";
        guiWinDefeat.GetGUIElementByName("lbl_KillsValue").text = kills.ToString();
        guiWinDefeat.GetGUIElementByName("lbl_KillsMoney").text = killsMoney.ToString() + "$";
        // Kill money was already paid as each enemy died, so this total is only displayed.
        guiWinDefeat.GetGUIElementByName("lbl_TotalValue").text = (killsMoney + levelBonus).ToString() + "$";

        guiWinDefeat.gameObject.SetActive(true);
		
		#region Analytics
		try
		{
			EventHitBuilder eventt = new EventHitBuilder()
				.SetEventCategory("Level_"+curStage.ToString("000"))
				.SetEventAction(win ? "WIN" : "DEFEAT")
				.SetEventValue(Mathf.RoundToInt(100 * curPlayerLife/startPlayerLife))
                .SetCustomDimension(UpgradeTreeGUIHandler.mesu_template, templIndex.ToString())
				.SetCustomDimension(UpgradeTreeGUIHandler.mesu_life, (Mathf.RoundToInt(100 * curPlayerLife/startPlayerLife)).ToString())
				.SetCustomMetric(win ? UpgradeTreeGUIHandler.metr_wins : UpgradeTreeGUIHandler.metr_looses, "1");
			analytics.LogEvent(eventt);
		}catch{}
		#endregion

        guiWinDefeat.GetGUIElementByName("lbl_TapScreen").isEnabled = false;

        // Time.timeScale is 0 here, so the waits use real time: 3 s with no input, then the tap
        // prompt blinks every 0.5 s until the screen is tapped.
        float lastTime = Time.realtimeSinceStartup;

        while ((Time.realtimeSinceStartup - lastTime) < 3f) {yield return null;}

        while (!Input.GetMouseButtonDown(0))
        {
            if ((Time.realtimeSinceStartup - lastTime) > 0.5f)
            {
                guiWinDefeat.GetGUIElementByName("lbl_TapScreen").isEnabled = !guiWinDefeat.GetGUIElementByName("lbl_TapScreen").isEnabled;
                lastTime = Time.realtimeSinceStartup;
            }
            yield return null;
        }
		// Stops coroutines still running on this component, then restores time scale before the
		// reload.
		StopAllCoroutines();
		Play();

        UnityEngine.AudioListener.pause = true;
        guiLoadingScreen.gameObject.SetActive(true);

		Application.LoadLevel(0);
    }
}
