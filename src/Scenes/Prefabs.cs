using UnityEngine;
using static GameScenes;

/// <summary>
/// Prefabs: outside the scene until Instantiate (or ObjectPool) copies them in. Pooled ones must
/// have distinct names, since ObjectPool keys on the name.
/// </summary>
public static class Prefabs
{
	// life, speed, damage, attackRate, scale; in EnemyWave.EnemyType order.
	private static readonly float[,] EnemyStats =
	{
		{ 10, 0.7f, 4, 1, 1 },       // Bug_101
		{ 16, 0.9f, 5, 1, 1 },       // Bug_102
		{ 8, 1.5f, 15, 1, 0.8f },    // Bug_103, kamikadze
		{ 30, 0.6f, 8, 1, 1.2f },    // Bug_104
		{ 14, 0.8f, 3, 1, 1 },       // Bug_201, shooting
		{ 22, 0.7f, 5, 1, 1.1f },    // Bug_202, shooting
		{ 40, 0.7f, 8, 1, 1.2f },    // Bug_203
		{ 55, 0.8f, 10, 1, 1.2f },   // Bug_203_1
		{ 70, 0.6f, 12, 1, 1.3f },   // Bug_301
		{ 90, 0.7f, 14, 1, 1.3f },   // Bug_301_1
		{ 110, 0.5f, 16, 1, 1.4f },  // Bug_302
		{ 140, 0.55f, 18, 1, 1.4f }, // Bug_302_1
		{ 600, 0.3f, 30, 1, 2 }      // Bug_401, boss
	};

	/// <summary>
	/// The enemy stands on its position (its z follows y); the body, the collider and the
	/// explosion point sit above it, where the gun aims.
	/// </summary>
	public static GameObject NewEnemy(EnemyWave.EnemyType type)
	{
		GameObject go = Host.NewPrefab(type.ToString());
		go.layer = LayerMask.NameToLayer("Enemies");
		go.AddComponent<SpriteRenderer>().sprite = NewSprite();
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = new Vector3(0, 0.8f, 0);
		box.size = new Vector3(1.2f, 1.6f, 2);

		Enemy enemy;
		if (type == EnemyWave.EnemyType.Bug_103)
		{
			enemy = go.AddComponent<Enemy_Kamikadze>();
		}
		else if (type == EnemyWave.EnemyType.Bug_201 || type == EnemyWave.EnemyType.Bug_202)
		{
			Enemy_Shooting shooting = go.AddComponent<Enemy_Shooting>();
			shooting.range = 6;
			shooting.ballIndex = type == EnemyWave.EnemyType.Bug_201 ? 1 : 2;
			shooting.ballSpeed = 5;
			enemy = shooting;
		}
		else
		{
			enemy = go.AddComponent<Enemy>();
		}
		int i = (int)type;
		enemy.life = EnemyStats[i, 0];
		enemy.speed = EnemyStats[i, 1];
		enemy.damage = EnemyStats[i, 2];
		enemy.attackRate = EnemyStats[i, 3];
		go.transform.localScale = Vector3.one * EnemyStats[i, 4];
		enemy.explosionPositionT = Obj("explosionPosition", go.transform, 0, 0.8f).transform;
		return go;
	}

	/// <summary>
	/// A pooled effect that goes back to the pool by its DestroyCommand animation event.
	/// </summary>
	public static GameObject Effect(string name, float lifeTime)
	{
		GameObject go = Host.NewPrefab(name);
		go.AddComponent<SpriteRenderer>().sprite = NewSprite();
		go.AddComponent<DestroyObjectCommand>().destroyParent = false;
		Events(go, lifeTime, "DestroyCommand");
		return go;
	}

	/// <summary>
	/// Shooting balls and the freeze and gas weapons, which the scripts move or return themselves.
	/// </summary>
	public static GameObject Plain(string name, bool particles = false)
	{
		GameObject go = Host.NewPrefab(name);
		go.AddComponent<SpriteRenderer>().sprite = NewSprite();
		if (particles) go.AddComponent<ParticleSystem>();
		return go;
	}

	public static GameObject NewBullet()
	{
		GameObject go = Host.NewPrefab("Bullet");
		go.layer = LayerMask.NameToLayer("Bullets_Explosions");
		go.AddComponent<SpriteRenderer>().sprite = NewSprite();
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(0.3f, 0.3f, 2);
		go.AddComponent<Rigidbody>();
		go.AddComponent<Gun_Bullet>().fatalShotPrfab = Effect("FatalShot", 0.3f).transform;
		return go;
	}

	public static GameObject NewGun(string name, int barrels)
	{
		GameObject go = Host.NewPrefab(name);
		Gun gun = go.AddComponent<Gun>();
		Barrels(gun, barrels);
		gun.bulletPrefab = Resources.Load<Gun_Bullet>("Bullet");
		gun.bulletSpeed = 15;
		Audio(go, Clip("shot"));
		return go;
	}

	public static GameObject NewLaserTower()
	{
		GameObject go = Host.NewPrefab("LaserTower");
		Gun_LaserTower tower = go.AddComponent<Gun_LaserTower>();
		Barrels(tower, 1);
		SpriteRenderer beam = SpriteObj("laserBeam", go.transform);
		tower.laserBeam = beam.gameObject.AddComponent<Gun_LaserBeam>();
		tower.lbStart = SpriteObj("lbStart", go.transform);
		tower.lbEnd = SpriteObj("lbEnd", go.transform);
		tower.LaserBeamSprites = new SpriteRenderer[] { beam, tower.lbStart, tower.lbEnd };
		Audio(go, Clip("laser"));
		return go;
	}

	/// <summary>
	/// The head turns by LookAt, so its local z points at the target: barrels, bullet positions
	/// and muzzle flashes lie along it, side by side for two barrels.
	/// </summary>
	private static void Barrels(Gun gun, int count)
	{
		gun.gunHead = SpriteObj("head", gun.transform, 0, 0.3f).transform;
		gun.barrel = new Transform[count];
		gun.bulletPos = new Transform[count];
		gun.muzzleFlash = new SpriteRenderer[count];
		for (int i = 0; i < count; i++)
		{
			float x = count == 1 ? 0 : 0.3f*i - 0.15f;
			gun.barrel[i] = SpriteObj("barrel_" + i, gun.gunHead, x, 0, 0.4f).transform;
			gun.bulletPos[i] = Obj("bulletPos_" + i, gun.gunHead, x, 0, 0.9f).transform;
			gun.muzzleFlash[i] = SpriteObj("muzzleFlash_" + i, gun.gunHead, x, 0, 1);
		}
	}

	/// <summary>
	/// The weapon prefab (already carrying what returns it to the pool), the falling bomb's tail
	/// and the aiming gizmo (a scene object).
	/// </summary>
	public static SpecWeapon NewSpecWeapon<T>(GameObject prefab, float radius) where T : SW_Weapon
	{
		prefab.AddComponent<T>().radius = radius;
		GameObject tail = Host.NewPrefab(prefab.name + "_Tail");
		GameObject bomb = SpriteObj("bomb", tail.transform).gameObject;
		bomb.AddComponent<SW_Tail>();
		bomb.AddComponent<DestroyObjectCommand>().destroyParent = true;
		// The bomb lands (Coll spawns the weapon at the tail's position), then the tail goes back.
		Events(bomb, 0.3f, "Coll", 0.4f, "DestroyCommand");
		SpriteRenderer gizmo = SpriteObj(prefab.name + "_Gizmo", null, 0, 0, -12);
		gizmo.gameObject.AddComponent<SW_GizmoRotation>().rotSpeed = 90;
		return new SpecWeapon { prefab = prefab.transform, tail = tail.transform, gizmo = gizmo.transform };
	}
}
