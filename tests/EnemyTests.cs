/*
 * Drives single enemies through hits, freezes, gas and bullets in a started level, then checks
 * life, position, state, base life and money. A step counts as 0.02 s, so 50 steps make one
 * second, and an unhindered enemy walks 0.7 units a second.
 */
using UnityEngine;
using Xunit;

public class EnemyTests : LevelTest
{
	/// <summary>
	/// Spawns a one-enemy wave and places it dx units right of the base line, so dx 0 starts it at
	/// the base.
	/// </summary>
	Enemy AtBase(float life, float dx = 0)
	{
		var e = Spawn("Bug_101", life);
		e.transform.position = new Vector3(game.basePosition + dx, 0, 0);
		return e;
	}

	[Fact]
	public void HitPushesBackAndKillsAndAReusedEnemyStartsFresh()
	{
		StartLevel(1);
		var e = AtBase(10);
		Host.Step();
		Assert.Equal(Enemy.EnemyState.attacking, e.eState);
		e.Hit(4, 0.5f);
		Assert.Equal(6f, e.curLife);
		Assert.Equal(Enemy.EnemyState.walking, e.eState);
		Assert.Equal(game.basePosition + 0.5f, e.transform.position.x, 4);
		Assert.True(Visible("Sparkles"));

		e.Freeze(1, 2, 5);
		e.Hit(3, 0);
		Assert.False(e.gameObject.activeSelf);
		Assert.DoesNotContain(e, game.Enemies);
		Assert.True(Visible("BugExplosionFreeze"));
		// The kill pays 5, taking money from 100 to 105.
		Assert.Equal(105, player.money);

		// The pool hands back the same dead enemy, and it must walk at full speed with nothing
		// left over from its last life.
		var again = Spawn("Bug_101", 10);
		Assert.Same(e, again);
		float x = again.transform.position.x;
		Host.Run(1);
		Assert.Equal(x - 0.7f, again.transform.position.x, 2);
	}

	[Fact]
	public void FreezeHoldsTheEnemyAndRaisesItsDamageTakenForItsTimeOnly()
	{
		StartLevel(1);
		var e = AtBase(100, 0.35f);
		e.Freeze(10, 1.5f, 1);
		e.Hit2(10);
		Assert.Equal(75f, e.curLife);
		// While frozen, the 10 hit took 25. The enemy stays 0.35 from the base and the base keeps
		// 100, and by 1.6 s it has reached the base and dealt 4.
		Host.Run(0.9f);
		Assert.Equal(game.basePosition + 0.35f, e.transform.position.x);
		Assert.Equal("100", Text("txt_Life"));
		Host.Run(0.7f);
		Assert.Equal("96", Text("txt_Life"));
		e.Hit2(10);
		Assert.Equal(65f, e.curLife);
	}

	[Fact]
	public void GasSlowsMovesAndAttacksOnlyWhileItKeepsCalling()
	{
		StartLevel(1);
		var e = AtBase(10, 3);
		Host.Step();
		float x = e.transform.position.x;
		for (int i = 0; i < 50; i++)
		{
			e.ChangeMoveSpeed(0.5f);
			Host.Step();
		}
		// Fifty calls at half speed cover one second: 0.35 instead of 0.7.
		Assert.Equal(x - 0.35f, e.transform.position.x, 2);
		x = e.transform.position.x;
		Host.Run(1);
		Assert.Equal(x - 0.7f, e.transform.position.x, 2);

		Assert.True(RunUntil(() => Text("txt_Life") == "96", 5));
		for (int i = 0; i < 75; i++)
		{
			e.ChangeAttackSpeed(0.5f);
			Host.Step();
		}
		Assert.Equal("96", Text("txt_Life"));
		Host.Run(0.04f);
		Assert.Equal("92", Text("txt_Life"));
	}

	[Fact]
	public void AFatalBulletDoublesItsDamage()
	{
		StartLevel(1);
		var e = Spawn("Bug_101", 10);
		Host.Step();
		foreach (bool fatal in new[] { true, false })
		{
			var bullet = ObjectPool.InstantiateObjectInPool(game.objectsToPool.Bullet, Body(e), Quaternion.identity).GetComponent<Gun_Bullet>();
			bullet.damage = 3;
			bullet.fatalShot = fatal;
		}
		Host.Step();
		// Two bullets of 3 each, with the fatal one counting 6, so 10 - 6 - 3 leaves 1.
		Assert.Equal(1f, e.curLife);
		Assert.True(Visible("FatalShot"));
	}
}
