/*
 * On each pooled activation, hits every enemy within radius once with damage and push, then shakes
 * the camera.
 */
using UnityEngine;

public class SW_Explosion : SW_Weapon 
{
	public float push;

	private void OnEnable()
	{
		foreach(Enemy enemy in GetEnemies())
		{
			enemy.Hit(damage, push);
		}

		cam.ShakeCameraNow(10);
	}
}
