/*
 * Base for area weapons. GetEnemies finds the Enemy components within radius on the "Enemies"
 * layer, and cam is the shake script on the main camera, set in Awake before subclasses use it in
 * OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;

public class SW_Weapon : MonoBehaviour 
{
	public float radius;
	public float damage;

	private Collider[] Colliders;
	private Enemy enemy;
	private HashSet<Enemy> Enemies;
	
	protected ShakeCamera cam;

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, radius);
	}

	private void Awake()
	{
		cam = Camera.main.GetComponent<ShakeCamera>();
	}
	
	protected HashSet<Enemy> GetEnemies()
	{
		Enemies = new HashSet<Enemy>();
		// The bit shift turns the layer index into a mask that holds only that layer.
		Colliders = Physics.OverlapSphere (transform.position, radius, 1 << LayerMask.NameToLayer("Enemies"));
		foreach (Collider coll in Colliders) 
		{
			if ((enemy = coll.GetComponent<Enemy>()) != null) 
			{
				// The set holds each enemy once, even when several of its colliders overlap, and a
				// new set is made on each call.
				Enemies.Add(enemy);
			}
		}
		return Enemies;
	}
}
