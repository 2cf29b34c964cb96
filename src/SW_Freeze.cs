/*
 * On activation, freezes every enemy within radius and shakes the camera. It returns itself to the
 * pool once its particle system's duration has passed.
 */
using UnityEngine;

public class SW_Freeze : SW_Weapon 
{
	public float freezeDamageMult;
	public float freezeTime;
	
	private void OnEnable()
	{
		foreach (Enemy enemy in GetEnemies())
		{
			enemy.Freeze(damage, freezeDamageMult, freezeTime);
		}
		
		cam.ShakeCameraNow(5);
		Invoke("DestroyObjectDelayed", particleSystem.duration);
	}

	private void DestroyObjectDelayed()
	{
		ObjectPool.DestroyObjectInPool(gameObject);
	}
}
