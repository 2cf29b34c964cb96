using UnityEngine;

/// <summary>
/// Blows up at the base: one hit, no reward.
/// </summary>
public class Enemy_Kamikadze : Enemy
{
	protected override void Attack()
	{
		ObjectPool.InstantiateObjectInPool(game.objectsToPool.KamikadzeExplosion, ExplosionPosition(), Quaternion.identity);
		game.HitBase(damage);
		game.Enemies.Remove(this);
		ReturnToPool();
	}
}
