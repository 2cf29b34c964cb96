/*
 * Gas cloud that lasts gasTime seconds: its particles live that long, and it then returns to the
 * pool. Each frame it damages and slows every enemy within radius.
 */
using UnityEngine;

public class SW_Gas : SW_Weapon 
{
	public float slowDownMult;
	public float gasTime;

	private void OnEnable()
	{
		particleSystem.startLifetime = gasTime;
		Invoke("DestroyObject", gasTime);
		cam.ShakeCameraNow(4);
	}

	private void DestroyObject()
	{
		ObjectPool.DestroyObjectInPool(gameObject);
	}

	private void Update()
	{
		foreach(Enemy enemy in GetEnemies())
		{
			// Damage is scaled by frame time, so it is a per-second amount.
			enemy.Hit2(damage * Time.deltaTime);
			enemy.ChangeMoveSpeed(slowDownMult);
			enemy.ChangeAttackSpeed(slowDownMult);
		}
	}
}
