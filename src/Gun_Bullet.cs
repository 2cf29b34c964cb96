/*
 * Pooled bullet that damages the first Enemy it touches. It returns itself to the pool after any
 * hit, or after two seconds, with OnEnable resetting it for each reuse.
 */
using UnityEngine;

public class Gun_Bullet : MonoBehaviour
{
	public float speed;
	public float damage;
	public float push;
	public bool fatalShot;
	public Transform fatalShotPrfab;
	private bool hitSomething;
	private Vector3 fatalPos;
	
	private void OnEnable()
	{
		collider.enabled = true;
		rigidbody.isKinematic = false;
		hitSomething = false;
		Invoke("DestroyBullet", 2f);
	}

	private void OnDisable()
	{
		// Cancels the pending two-second return, so a bullet that went back early is not pulled
		// out again by it after reuse.
		CancelInvoke();
	}

	private void DestroyBullet()
	{
		collider.enabled = false;
		rigidbody.isKinematic = true;
		ObjectPool.DestroyObjectInPool(gameObject);
	}

	private void OnTriggerEnter(Collider other) 
	{
		// Only the first trigger counts, and later overlaps before deactivation are ignored.
		if (hitSomething) return;
		hitSomething = true;

		Enemy enemy = other.gameObject.GetComponent<Enemy>();
		if (enemy != null)
		{	
			if (fatalShot) 
			{
				// Fatal shots deal double damage and spawn the fatal effect at the enemy's
				// explosion point when it has one.
				damage *= 2;
				if (enemy.explosionPositionT != null) 
					fatalPos = enemy.explosionPositionT.position;
				else 
					fatalPos = transform.position;
				ObjectPool.InstantiateObjectInPool(fatalShotPrfab.gameObject, fatalPos, Quaternion.identity);
			}
			
			enemy.Hit(damage, push);
		}
		
		// Any collider ends the bullet, whether or not it belongs to an enemy.
		collider.enabled = false;
		rigidbody.isKinematic = true;
		ObjectPool.DestroyObjectInPool(gameObject);
	}
}
