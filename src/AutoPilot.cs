/*
 * Aims and fires the player's gun automatically each frame, using the GameOnLevel on the same
 * object. It picks a target from game.Enemies, preferring the last kamikaze seen, then the last
 * shooting enemy, then the nearest one. It also cycles through three special weapons and fires a
 * ready one at the enemy with the densest group of enemies around it, favouring shooting enemies,
 * by calling game.SWAction. Start must run first to cache the gun and lower its fire rate. Update
 * then resets the fire rate and special-weapon delay every frame, and PauseShooting holds fire for
 * 0.8 s after each strike.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(GameOnLevel))]
public class AutoPilot : MonoBehaviour
{
	private GameOnLevel game;
	private Gun gun;
	private int i;
	
	private float initFireRate;
	private float humanFireRate;
	public Enemy targetEnemy; 
    public Enemy closestEnemy;
    /// <summary>
    /// These persist across frames, so they are checked against game.Enemies again before use,
    /// because they may have left that list.
    /// </summary>
    private Enemy kamikadzeEnemy;
	private Enemy shootingEnemy;
	/// <summary>
	/// Best special-weapon target found so far; it is kept until a strike is launched and then
	/// cleared.
	/// </summary>
	private Enemy swTarget;
	
    private SpecWeaponType[] swTypes = new SpecWeaponType[] { SpecWeaponType.Explosion, SpecWeaponType.Freeze, SpecWeaponType.Gas };
	private int curSW;
	/// <summary>
	/// The X offset moves the strike point 3.2 units toward negative X. The Y offset raises it 1
	/// unit and is also used for the radius check.
	/// </summary>
	private Vector3 swPosOffsetX = new Vector3(-3.2f, 0, 0);
	private Vector3 swPosOffsetY = new Vector3(0, 1f, 0); 
	/// <summary>
	/// Reset each frame: numOfSWtargets starts at 1, so a plain enemy only wins if two or more
	/// enemies are in the radius.
	/// </summary>
	private int numOfSWtargets;
	private int numOfSWtargetsShooting;
	
	public float timeScale;
    private float dist = 100;
	/// <summary>
	/// Starts at -10 so the first strike is not held back by swDelay (Time.time + 10 is more than
	/// 2).
	/// </summary>
	private float swActionTime = -10f;
	private float swDelay;

	// Use this for initialization
	void Start()
	{
		game = GetComponent<GameOnLevel>();
		gun = game.gun;
		initFireRate = gun.fireRate;
		// Normal fire rate is 66% of the gun's own rate, for example 10 becomes 6.6. The full rate
		// is restored only while the boss is targeted.
		gun.fireRate =  humanFireRate = initFireRate * 0.66f; 
		targetEnemy = null; 
        closestEnemy = null;
		gun.StartShooting(); 
		Time.timeScale = timeScale;
	}
	
	protected HashSet<Enemy> GetSWEnemies(Vector3 pos, float radius)
	{
		HashSet<Enemy> enemySet = new HashSet<Enemy>();
		// The bit shift turns the layer index into a mask, so only colliders on the "Enemies"
		// layer count. The set removes duplicates when one enemy has several colliders.
		Collider[] cols = Physics.OverlapSphere(pos, radius, 1 << LayerMask.NameToLayer("Enemies"));
		foreach(Collider col in cols)
		{
			Enemy ene = col.GetComponent<Enemy>();
			if(ene != null) enemySet.Add(ene);
		}
		return enemySet;
	}
	
	// Update is called once per frame
	void Update()
	{
		if(Input.anyKeyDown) gun.StartShooting();
		
		// Enemies farther than 100 units never become the closest. With a boss, only enemies
		// within 15 units can replace the boss as closest.
		dist = 100;
		
		numOfSWtargets = 1;
		numOfSWtargetsShooting = 0;
		
		if(game.bossEnemy != null)
		{
			dist = 15;
			closestEnemy = game.bossEnemy;
			
		}
		
		// When the current weapon is not ready, the index moves one step per frame (0, 1, 2, 0).
		// During a boss fight, Freeze at index 1 is chosen whenever it is ready.
		if(!game.SpecWeapons[swTypes[curSW]].isReady)
		{
			curSW++;
			if(curSW > 2) curSW = 0;
			if((game.bossEnemy != null) && (game.SpecWeapons[swTypes[1]].isReady)) curSW = 1;
		}
		
        foreach (Enemy e in game.Enemies)
        {
            if ((gun.transform.position - e.transform.position).magnitude < dist)
            {
                dist = (gun.transform.position - e.transform.position).magnitude;
                closestEnemy = e; 
            }
			
            if (e.GetComponent<Enemy_Kamikadze>())
            { 
                kamikadzeEnemy = e;
            }
			if (e.GetComponent<Enemy_Shooting>())
            {
                shootingEnemy = e;
            }
			if(game.SpecWeapons[swTypes[curSW]].isReady)
			{
				if(game.bossEnemy == null)
				{
					HashSet<Enemy> enemiesInRadius = GetSWEnemies(e.transform.position + swPosOffsetY,
					game.SpecWeapons[ swTypes[curSW] ].prefab.GetComponent<SW_Weapon>().radius);
					
					// After any shooting enemy has been scored, numOfSWtargetsShooting is above
					// zero and the plain branch is closed. For example, a shooting enemy with 1
					// enemy in range beats a plain one with 4.
					if(e.GetComponent<Enemy_Shooting>() && numOfSWtargetsShooting < enemiesInRadius.Count)
					{
						swTarget = e;
						numOfSWtargetsShooting = enemiesInRadius.Count;
					}
					else if(numOfSWtargetsShooting == 0 && enemiesInRadius.Count > numOfSWtargets)
					{
						swTarget = e;
						numOfSWtargets = enemiesInRadius.Count;
					}
				}
				else swTarget = game.bossEnemy;
			}
        }
		
		// Against the boss the gun fires at full rate and strikes may repeat after 0.8 s;
		// otherwise the delay is 2 s.
		if((game.bossEnemy != null) && (targetEnemy == game.bossEnemy))
		{
			gun.fireRate = initFireRate;
			swDelay = 0.8f;
		}
		else 
		{
			gun.fireRate = humanFireRate;
			swDelay = 2f;
		}

        if ((closestEnemy != null) && game.Enemies.Contains(closestEnemy))
        {
            if ((kamikadzeEnemy != null) && game.Enemies.Contains(kamikadzeEnemy))
            {
                targetEnemy = kamikadzeEnemy;
            }
            else if ((shootingEnemy != null) && game.Enemies.Contains(shootingEnemy))
            {
                targetEnemy = shootingEnemy;
            }
            else if ((closestEnemy != null) && game.Enemies.Contains(closestEnemy))
            {
                targetEnemy = closestEnemy;
            }
			
			gun.target = targetEnemy.transform;
			// Fire is not restarted within 0.8 s of a strike, which matches the pause in
			// PauseShooting.
			if(Time.time - swActionTime > 0.8f) gun.StartShooting();
        } 
		
		// If the boss is targeted but another enemy is nearer, the gun switches to that nearer
		// enemy.
		if((game.bossEnemy != null) && (targetEnemy == game.bossEnemy) && (closestEnemy != game.bossEnemy))
		{
			targetEnemy = closestEnemy;
			gun.target = targetEnemy.transform;
			if(Time.time - swActionTime > 0.8f) gun.StartShooting();
		} 
		
		if((targetEnemy != null) && !game.Enemies.Contains(targetEnemy))
		{
			gun.StopShooting();
		} 
		
		if((swTarget != null) && (Time.time - swActionTime > swDelay))
		{
			// A strike is launched only once the target's x is left of game.ScreenPositions[2].x.
			if(swTarget.transform.position.x < game.ScreenPositions[2].x)
			{
				Vector3 offsetX = swPosOffsetX;
				// The X shift is dropped when it would put the point left of game.basePosition, or
				// when the target is not walking.
				if(((swTarget.transform.position + swPosOffsetX).x < game.basePosition) || 
				(swTarget.eState != Enemy.EnemyState.walking)) offsetX = Vector3.zero;
				
				if(game.bossEnemy != null) offsetX = Vector3.zero;
				
				game.StartCoroutine(game.SWAction(swTypes[curSW], swTarget.transform.position + offsetX + swPosOffsetY));
				swTarget = null;
				swActionTime = Time.time;
				StartCoroutine(PauseShooting());
			}
		}
    }

	IEnumerator PauseShooting()
	{
		gun.StopShooting();
		yield return new WaitForSeconds(0.8f);
		gun.StartShooting();
	}
}
