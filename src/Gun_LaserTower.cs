/*
 * Laser tower that picks the nearest listed enemy, turns its head toward it and damages it
 * directly on a cooldown, showing a beam that fades. Its Update replaces Gun's, so Gun's muzzle
 * flash fade, barrel spin and pointer aim do not run here, while Gun's fields and Awake setup are
 * reused.
 */
using UnityEngine;

public class Gun_LaserTower : Gun 
{
	public GameOnLevel game;
	[HideInInspector]public Enemy targetEnemy;

	public float beamFadeSpeed = 5;
	private Vector3 lbStartPos;
	private Vector3 lbEndPos;
	public Gun_LaserBeam laserBeam;
	public SpriteRenderer lbStart;
	public SpriteRenderer lbEnd;
	public SpriteRenderer[] LaserBeamSprites;
	private float lbAlfa;
	private Color[] Colors;
	private Color[] InitColors;
	
	protected override void Awake()
	{
		base.Awake();
		Colors = new Color[LaserBeamSprites.Length];
		InitColors = new Color[LaserBeamSprites.Length];
		for (int i=0; i<LaserBeamSprites.Length; i++)
		{
			Colors[i] = InitColors[i] = LaserBeamSprites[i].color;
			Colors[i].a = 0;
			LaserBeamSprites[i].color = Colors[i];
		}
	}
	
	protected override void Update() 
	{
		if (lbAlfa > 0)
		{
			// The beam fades over 1/beamFadeSpeed seconds, which is 0.2 s at the default 5, with
			// each sprite scaled from its initial alpha.
			lbAlfa = Mathf.Max(0, lbAlfa - beamFadeSpeed*Time.deltaTime);
			for (int i=0; i<Colors.Length; i++)
			{
				Colors[i].a = Mathf.Lerp(0, InitColors[i].a, lbAlfa);
				LaserBeamSprites[i].color = Colors[i];
			}
		}
		
		// A target is kept until it leaves game.Enemies, and only then is the nearest one searched
		// for.
		if (targetEnemy == null || !game.Enemies.Contains(targetEnemy))
		{
			targetEnemy = null;
			if (game.Enemies.Count != 0)
			{
				// Enemies 100 units or more away are never picked.
				float minDist = 100;
				foreach (Enemy enemy in game.Enemies)
				{
					if ((transform.position - enemy.transform.position).magnitude < minDist)
					{
						minDist = (transform.position - enemy.transform.position).magnitude;
						targetEnemy = enemy;
					}
				}
			}
			else
			{
				targetEnemy = null;
			}
		}
		

		if (targetEnemy != null)
		{
			if (targetEnemy.transform.position.x < game.ScreenPositions[2].x) 
			{
				tapPos3d = targetEnemy.transform.position + new Vector3(0,1.5f,0);
				tapPos3d.z = headPos3d.z;
				// Uses the same depth offset as Gun.Aim, so both gun types tilt alike.
				tapPos3d.z += (tapPos3d.y - headPos3d.y)/tangentOfRotation;

				Quaternion rot = Quaternion.LookRotation(tapPos3d - headPos3d, transform.up);
				gunHead.rotation = Quaternion.Lerp(gunHead.rotation, rot, 8f*Time.deltaTime);
				
				// aimed is cleared at the end of every frame, so a shot needs the head within 2
				// degrees of the target on that same frame.
				if (Quaternion.Angle(rot, gunHead.rotation) < 2) aimed = true;

				// There is no barrel multiplier here: fireRate 2 allows one shot each half second.
				if (Time.time - lastTimeShot > 1/fireRate && aimed)
				{
					// The beam stops 95% of the way to the aim point and keeps the muzzle's depth.
					lbEndPos = Vector3.Lerp(bulletPos[0].position, tapPos3d, 0.95f);
					lbEndPos.z = bulletPos[0].position.z;
					laserBeam.SetPosition(0, bulletPos[0].position);
					laserBeam.SetPosition(1, lbEndPos);
					lbStart.transform.position = bulletPos[0].position;
					lbEnd.transform.position = lbEndPos;
					lbAlfa = 1f;
					targetEnemy.Hit(damage, 0f);
					lastTimeShot = Time.time;
					audio.Play();
				}
				
				aimed = false;
			}
		}
	}
}
