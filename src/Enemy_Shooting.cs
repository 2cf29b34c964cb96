using UnityEngine;
using System.Collections;

/// <summary>
/// Stops at its range from the base and fires balls at it.
/// </summary>
public class Enemy_Shooting : Enemy
{
	public float range = 5;
	public int ballIndex = 1;
	public float ballSpeed = 5;

	protected override float StopX()
	{
		return game.basePosition + range;
	}

	protected override void Attack()
	{
		GameObject ball = ObjectPool.InstantiateObjectInPool(ballIndex == 2 ? game.objectsToPool.ShootingBall_2 : game.objectsToPool.ShootingBall_1, ExplosionPosition(), Quaternion.identity);
		// The flight runs on the level, so a ball keeps flying when its enemy dies.
		game.StartCoroutine(Fly(ball, game, damage, ballSpeed));
	}

	static IEnumerator Fly(GameObject ball, GameOnLevel game, float damage, float speed)
	{
		while (ball.transform.position.x > game.basePosition)
		{
			ball.transform.position -= new Vector3(speed * Time.deltaTime, 0, 0);
			yield return null;
		}
		game.HitBase(damage);
		ObjectPool.DestroyObjectInPool(ball);
	}
}
