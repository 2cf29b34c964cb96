/*
 * Tests Player persistence, leveled property values and prices, and unlock conditions. The first
 * test works on the scene's player and uses the Player resource as reference. The others build a
 * detached player from a prefab that holds only the given properties.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : EngineTest
{
	/// <summary>
	/// Every property starts at price 100, rising 50 per level, with one value that starts at 10
	/// and rises by 5. A maxLevel of 0 means no cap, as the second property in the value test
	/// shows.
	/// </summary>
	static PlayerProperty Prop(string name, int maxLevel = 0, string unlock = "")
		=> new PlayerProperty { name = name, maxLevel = maxLevel, startPrice = 100, priceDelta = 50, unlockCondition = unlock,
			Math = new[] { new propMath { start = 10, delta = 5 } } };

	static Player NewPlayer(params PlayerProperty[] props)
	{
		// Properties are set on the prefab before instantiation, so the clone starts with them.
		var p = Host.NewPrefab("P").AddComponent<Player>();
		p.playerName = "t";
		p.properties = new List<PlayerProperty>(props);
		return (Player)Object.Instantiate(p);
	}

	[Fact]
	public void ProgressIsSavedLoadedAndResetKeepingSettings()
	{
		var prefab = Resources.Load<Player>("Player");
		var p = Player.curPlayerInstance;
		var prop = p.properties.First(x => x.maxLevel == 0 || x.maxLevel > x.level + 1);
		int i = p.properties.IndexOf(prop), level = prop.level;
		p.SetMoney(prefab.money + 123);
		p.SetPropLevel(prop, level + 1);
		p.MuteSound(true);
		p.MuteMusic(true);
		p.SetQuality(prefab.quality + 1);
		// Destroying the instance makes curPlayerInstance supply a new one, which must load the
		// saved money and level.
		Object.DestroyImmediate(p.gameObject);

		var q = Player.curPlayerInstance;
		Assert.NotSame(p, q);
		Assert.Equal(prefab.money + 123, q.money);
		Assert.Equal(level + 1, q.properties[i].level);

		var r = Player.ResetPlayerProgress();
		Assert.Equal(prefab.money, r.money);
		Assert.Equal(level, r.properties[i].level);
		Assert.True(r.muteSound && r.muteMusic);
		Assert.Equal(prefab.quality + 1, r.quality);
		// Reset restores the prefab's money and level but keeps mute and quality, and it removes
		// the saved money key.
		Assert.False(PlayerPrefs.HasKey(r.playerName + "_money"));
	}

	[Fact]
	public void ValuesAndPriceFollowTheLevelUpToTheCap()
	{
		var p = NewPlayer(Prop("gun", 3), Prop("free"));
		var gun = p.properties[0];
		// At level 0 the value is 0 and the next value is the start value of 10. At level 2 the
		// value is 10 + 5 = 15 and the price is 100 + 2 × 50 = 200. Setting level 4 on a cap of 3
		// stores 3.
		Assert.Equal(0f, gun.GetValues()[0]);
		Assert.Equal(10f, gun.GetValues(true)[0]);
		Assert.Equal(100, gun.CurPrice);
		p.SetPropLevel(gun, 2);
		Assert.Equal(15f, gun.GetValues()[0]);
		Assert.Equal(200, gun.CurPrice);
		p.SetPropLevel(gun, 4);
		Assert.Equal(3, gun.level);
		p.SetPropLevel(p.properties[1], 9);
		Assert.Equal(9, p.properties[1].level);
	}

	[Fact]
	public void PropertyUnlocksWhenEveryConditionHolds()
	{
		// Conditions are split on semicolons and spaces are ignored. Property c is expected to
		// stay locked until a is at 2 and b at 1, and the map pairs each name with that level.
		var p = NewPlayer(Prop("a"), Prop("b"), Prop("c", unlock: " a > 2 ;b>1"));
		var c = p.properties[2];
		Assert.False(p.isPropLocked(p.properties[0]));
		Assert.True(p.isPropLocked(c));
		p.SetPropLevel(p.properties[0], 2);
		Assert.True(p.isPropLocked(c));
		p.SetPropLevel(p.properties[1], 1);
		Assert.False(p.isPropLocked(c));
		Assert.Equal(new Dictionary<string, string> { ["a"] = "2", ["b"] = "1" }, p.getLockPropsMap(c));
	}
}
