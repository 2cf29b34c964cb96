/*
 * Moves an enemy left each frame until it reaches StopX, then attacks at attackRate per second;
 * subclasses change where it stops and what an attack does. Damage comes through Hit, which plays
 * a sound, spawns sparkles and may push, or through Hit2, which applies damage only. Freeze hits,
 * then halts Update until frozenUntil and scales later damage by freezeDamageMult. Death reports
 * to game, spawns an explosion and returns the object to the pool.
 */
using UnityEngine;

/// <summary>
/// Walks left to the base and attacks it; pooled, so OnEnable starts every reuse fresh.
/// </summary>
public class Enemy : MonoBehaviour
{
	public enum EnemyState { walking, attacking }

	public float life;
	public float speed = 1;
	public float damage = 1;
	public float attackRate = 1; //per second
	public Transform explosionPositionT;

	[HideInInspector] public GameOnLevel game;
	[HideInInspector] public float curLife;
	[HideInInspector] public EnemyState eState;

	protected float lastAttackTime;
	private float frozenUntil;
	private float freezeDamageMult = 1;
	// The gas sets these every frame; Update uses them once and lets them fall back to 1.
	private float moveSpeedMult = 1;
	private float attackSpeedMult = 1;

	protected bool isFrozen
	{
		get { return Time.time < frozenUntil; }
	}

	protected virtual void OnEnable()
	{
		eState = EnemyState.walking;
		// Time.time is never negative, so -1 leaves isFrozen false from the start.
		frozenUntil = -1;
		moveSpeedMult = attackSpeedMult = 1;
		// With attackRate 1, Time.time + 100 > 1 holds, so the first attack comes on the frame the
		// enemy reaches StopX.
		lastAttackTime = -100;
	}

	protected virtual void Update()
	{
		float move = moveSpeedMult, attack = attackSpeedMult;
		// The reset comes before the frozen check, so multipliers set while frozen are dropped
		// too.
		moveSpeedMult = attackSpeedMult = 1;
		// While frozen it neither moves, updates z nor attacks.
		if (isFrozen) return;

		Vector3 pos = transform.position;
		if (eState == EnemyState.walking)
		{
			pos.x -= speed * move * Time.deltaTime;
			if (pos.x <= StopX())
			{
				pos.x = StopX();
				eState = EnemyState.attacking;
			}
		}
		pos.z = pos.y * GameOnLevel.enemyYtoZCoef;
		transform.position = pos;

		// The interval is 1 / (attackRate * attack): a rate of 1 at multiplier 0.5 attacks every 2
		// s, and a multiplier of 0 gives infinity, so no attack at all.
		if (eState == EnemyState.attacking && Time.time - lastAttackTime > 1 / (attackRate * attack))
		{
			lastAttackTime = Time.time;
			Attack();
		}
	}

	protected virtual float StopX()
	{
		return game.basePosition;
	}

	protected virtual void Attack()
	{
		game.HitBase(damage);
	}

	public void Hit(float damage, float push)
	{
		if (curLife <= 0) return;
		AudioTools.PlayRandomSound(game.audioSourceBugHit, game.enemyHitSounds);
		ObjectPool.InstantiateObjectInPool(game.objectsToPool.Sparkles, ExplosionPosition(), Quaternion.identity);
		if (push > 0)
		{
			// A push moves the enemy right, away from the base, and an attacking enemy goes back
			// to walking until it reaches StopX again.
			transform.position += new Vector3(push, 0, 0);
			eState = EnemyState.walking;
		}
		Hit2(damage);
	}

	public void Hit2(float damage)
	{
		if (curLife <= 0) return;
		// The multiplier counts only while frozen: 10 damage at 1.5 takes 15 life.
		curLife -= isFrozen ? damage * freezeDamageMult : damage;
		if (curLife <= 0) Death();
	}

	public void Freeze(float damage, float freezeDamageMult, float freezeTime)
	{
		// Hit runs before frozenUntil is set, so the freeze's own damage is multiplied only if the
		// enemy was already frozen.
		Hit(damage, 0f);
		this.freezeDamageMult = freezeDamageMult;
		frozenUntil = Time.time + freezeTime;
	}

	public void ChangeMoveSpeed(float mult)
	{
		moveSpeedMult = mult;
	}

	public void ChangeAttackSpeed(float mult)
	{
		attackSpeedMult = mult;
	}

	protected Vector3 ExplosionPosition()
	{
		return explosionPositionT != null ? explosionPositionT.position : transform.position;
	}

	protected void Death()
	{
		game.KilledEnemy(this);
		ObjectPool.InstantiateObjectInPool(isFrozen ? game.objectsToPool.BugExplosionFreeze : game.objectsToPool.BugExplosion, ExplosionPosition(), Quaternion.identity);
		ReturnToPool();
	}

	protected void ReturnToPool()
	{
		// The boss reference is cleared so game does not keep pointing at a pooled object.
		if (game.bossEnemy == this) game.bossEnemy = null;
		ObjectPool.DestroyObjectInPool(gameObject);
	}
}
