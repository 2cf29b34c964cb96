/*
 * Fires pooled bullets from one or two barrels toward the pointer or an assigned target. Update
 * fades the muzzle flashes every frame. While StartShooting is in effect, it runs Aim, which
 * smooths the aim point and turns the gun head, and fires once the cooldown has passed and the aim
 * has settled. Each shot reads that barrel's bulletPos and muzzleFlash entries by activeBarrel, so
 * both arrays need an entry per barrel, and then the barrels alternate. Barrel spin is held at
 * full while shooting and decays after StopShooting.
 */
using UnityEngine;

public class Gun : MonoBehaviour 
{
	public float fireRate = 3; //per second
	public float bulletSpeed;
	public float damage;
	public float push;
	public float fatalShotProb;
	protected float lastTimeShot;

	public Gun_Bullet bulletPrefab;
	public Transform gunHead;

	protected Camera Cam;
	public SpriteRenderer[] muzzleFlash;
	public float mfFadeSpeed = 0.1f;
	private Color[] mfColors;
	private Vector3[] muzzleFlashScale;
	
	public Transform[] barrel;
	private bool twoBarrel;
	private float twoBarrelMult;
	private int activeBarrel;
	private float barrelRotSpeed;

	public Transform[] bulletPos;
	protected Vector3 bulletPos2d;
	protected Vector3 headPos3d;
	protected Vector3 headPosScreen;
	protected Vector3 tapPosScreen;
	protected Vector3 tapPos3d;
	protected bool isShooting;
	protected bool aimed;

	public Transform target;

	protected const float tangentOfRotation = 1;

	/// <summary>
	/// Re-caches the head position after the gun head moves, since every shot takes its direction
	/// from the cached screen position.
	/// </summary>
	public void Init()
	{
		headPos3d = gunHead.position;
		headPosScreen = Cam.WorldToScreenPoint(headPos3d);
		headPosScreen.z = 0;
	}
	
	protected virtual void Awake()
	{
		twoBarrel = (barrel.Length > 1);
		twoBarrelMult = twoBarrel ? 2 : 1;
		
		Cam = Camera.main;
		headPos3d = gunHead.position;
		headPosScreen = Cam.WorldToScreenPoint(headPos3d);
		headPosScreen.z = 0;
		// The smoothed aim starts at the screen centre, so the first aim after Awake eases up or
		// down from there.
		tapPosScreen = new Vector3(Screen.width/2, Screen.height/2, 0);
		
		muzzleFlashScale = new Vector3[muzzleFlash.Length];
		mfColors = new Color[muzzleFlash.Length];
		for (int i=0; i<muzzleFlash.Length; i++)
		{
			muzzleFlashScale[i] = muzzleFlash[i].transform.localScale;
			mfColors[i] = muzzleFlash[i].color;
			// Flashes start invisible, and a shot sets their alpha back to 1.
			mfColors[i].a = 0;
			muzzleFlash[i].color = mfColors[i];
		}
		
		activeBarrel = 0;
	}
	
	protected void Aim()
	{
		Vector3 mousePos = Input.mousePosition;
		if (target!=null)
		{
			// A target overrides the pointer, and the aim goes one unit above its position.
			mousePos = Cam.WorldToScreenPoint(target.transform.position+new Vector3(0,1,0));
		}
		
		tapPosScreen.x = mousePos.x;
		// Only the vertical aim is smoothed, so aimed stays false until it catches up.
		tapPosScreen.y = Mathf.Lerp(tapPosScreen.y, mousePos.y, 16f*Time.deltaTime);
		tapPosScreen.z = 0;
		tapPos3d = Cam.ScreenToWorldPoint(tapPosScreen);
		tapPos3d.z = headPos3d.z;
		// Pushes the aim point in depth by its height above the head: with a tangent of 1, a point
		// 2 units above the head lies 2 units further along z.
		tapPos3d.z += (tapPos3d.y - headPos3d.y)/tangentOfRotation;
		
		gunHead.LookAt(tapPos3d, transform.up);
		
		// Aiming counts as settled once the smoothed y is within a tenth of the screen height of
		// the real y, and it stays true until StartShooting resets it.
		if (!aimed && Mathf.Abs(mousePos.y-tapPosScreen.y)<=Screen.height*0.1) aimed = true;
	}
	
	protected virtual void Update()
	{
		for (int i=0; i<muzzleFlash.Length; i++)
		{
			mfColors[i].a = Mathf.Max(0, mfColors[i].a - mfFadeSpeed*Time.deltaTime);
			muzzleFlash[i].color = mfColors[i];
		}

		if (isShooting)
		{
			Aim();
			
			// Two barrels halve the interval: fireRate 3 gives one shot every 1/6 s, alternating
			// barrels, so each barrel still fires 3 times a second.
			if (Time.time - lastTimeShot > 1/fireRate/twoBarrelMult && aimed) 
			{
				AudioTools.PlaySound(audio, audio.clip);
				
				muzzleFlash[activeBarrel].transform.rotation = Quaternion.LookRotation(Vector3.forward, tapPosScreen - headPosScreen);
				mfColors[activeBarrel].a = 1;
				muzzleFlash[activeBarrel].transform.localScale = muzzleFlashScale[activeBarrel]*Random.Range(0.8f,1.2f);
				
				bulletPos2d = bulletPos[activeBarrel].position;
				bulletPos2d.z = 0;
  				bulletPos2d.y += Random.Range(-0.2f,0.2f);
				// LookRotation turns the up axis along the screen-space aim, and the extra 90
				// degrees about z brings transform.right onto it, which is the axis the velocity
				// uses.
				Quaternion dir = Quaternion.LookRotation(Vector3.forward, tapPosScreen - headPosScreen) * Quaternion.Euler(0f,0f,90f);
				Gun_Bullet bullet = ObjectPool.InstantiateObjectInPool(bulletPrefab.gameObject, bulletPos2d, dir).GetComponent<Gun_Bullet>();
				bullet.speed = bulletSpeed;
				bullet.damage = damage;
				bullet.push = push;
				// fatalShotProb is a percentage: 25 makes about one bullet in four fatal.
				bullet.fatalShot = Random.Range(0f,100f) < fatalShotProb;
				bullet.rigidbody.velocity = bullet.transform.right*bulletSpeed;

				lastTimeShot = Time.time;

				if (twoBarrel)
				{
					if (activeBarrel == 0) activeBarrel = 1;
					else activeBarrel = 0;
				}
			}

			barrelRotSpeed = 900;
		}
		
		if (barrelRotSpeed > 0)
		{
			for (int i=0; i<barrel.Length; i++)
				barrel[i].Rotate(Vector3.forward, Mathf.Sign(i-1)*-barrelRotSpeed*Time.deltaTime);
			// Lerping toward -0.1 rather than 0 lets the speed cross zero, which ends the spin
			// instead of slowing it forever.
			barrelRotSpeed = Mathf.Lerp(barrelRotSpeed, -0.1f, 2f*Time.deltaTime);
		}
	}
	
	public void StartShooting()
	{
		isShooting = true;
		// Resetting aimed makes the first shot wait until the smoothed aim settles.
		aimed = false;
	}
	
	public void StopShooting()
	{
		isShooting = false;
	}
}
