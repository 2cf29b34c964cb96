/*
 * Builds the Player resource: a GameObject whose Player component starts with 100 money, stage 1
 * and a list of upgrade properties. Each property carries its level, maxLevel, start price and
 * price step, an unlock condition string, and one or more propMath entries of start, delta and
 * unit. Level 1 entries are what a new player already owns; entries at level 0 start unowned.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Resources "Player": a new player's money, stage and upgrades. A value at level n is
/// start + delta*(n-1), and 0 at level 0; a new player starts with a working gun, base life and
/// reload times, and buys the rest. Unlock "Name>n" means Name at level n or more.
/// </summary>
public static class PlayerPrefab
{
	public static GameObject Build()
	{
		// The prefab name matches the Player resource key under which Register files this builder.
		GameObject go = Host.NewPrefab("Player");
		Player player = go.AddComponent<Player>();
		player.playerName = "player";
		player.money = 100;
		player.stage = 1;
		// Traced values: FireRate at level 4 is 3 + 0.3 * 3 = 3.9 /s; LaserTReload at level 10 is
		// 2 - 0.15 * 9 = 0.65 s; SWReload at level 10 is 20 - 1.5 * 9 = 6.5 s; Gas slow at level
		// 10 is 0.5 - 0.03 * 9 = 0.23x.
		player.properties = new List<PlayerProperty>
		{
			Prop("Damage", "Damage of each bullet.", 1, 20, 40, 20, "", M("damage", 5, 1.5f, "")),
			Prop("FireRate", "Shots per second.", 1, 15, 40, 20, "", M("rate", 3, 0.3f, "/s")),
			// The gun's rate times value/100; a second barrel doubles the shots.
			Prop("Double", "A second barrel: twice the shots.", 0, 5, 300, 100, "Damage>3;FireRate>3", M("rate", 100, 10, "%")),
			Prop("Push", "Bullets knock the bugs back.", 0, 10, 60, 30, "Damage>2", M("push", 0.1f, 0.05f, "")),
			Prop("Fatal", "Chance of a fatal shot, double damage.", 0, 10, 80, 40, "Damage>4", M("chance", 5, 2.5f, "%")),
			Prop("LaserT", "Laser towers that shoot the nearest bug.", 0, 2, 300, 300, "FireRate>4", M("towers", 1, 1, "")),
			Prop("LaserTPower", "Damage of each laser shot.", 1, 10, 60, 30, "LaserT>1", M("damage", 4, 2, "")),
			Prop("LaserTReload", "Time between laser shots.", 1, 10, 60, 30, "LaserT>1", M("reload", 2, -0.15f, "s")),
			Prop("Explosion", "Air strike: damage and push of each bomb.", 0, 10, 100, 50, "", M("damage", 20, 5, ""), M("push", 1, 0.2f, "")),
			Prop("ExplCount", "Bombs in each air strike.", 1, 5, 150, 100, "Explosion>1", M("bombs", 1, 1, "")),
			Prop("Freeze", "Freeze bomb: damage, freeze time and damage multiplier.", 0, 10, 150, 50, "Explosion>2",
				M("damage", 10, 3, ""), M("time", 2, 0.3f, "s"), M("mult", 1.5f, 0.1f, "x")),
			Prop("FreezeCount", "Bombs in each freeze strike.", 1, 5, 150, 100, "Freeze>1", M("bombs", 1, 1, "")),
			Prop("Gas", "Gas cloud: damage per second, slow-down and time.", 0, 10, 200, 60, "Freeze>2",
				M("damage", 5, 2, "/s"), M("slow", 0.5f, -0.03f, "x"), M("time", 4, 0.5f, "s")),
			Prop("GasCount", "Bombs in each gas strike.", 1, 5, 150, 100, "Gas>1", M("bombs", 1, 1, "")),
			Prop("SWReload", "Reload time of the bombs.", 1, 10, 80, 40, "Explosion>1", M("reload", 20, -1.5f, "s")),
			Prop("Life", "Strength of the base.", 1, 20, 50, 25, "", M("life", 100, 20, "")),
			Prop("SelfRepair", "The base repairs itself.", 0, 10, 100, 50, "Life>3", M("repair", 0.5f, 0.5f, "/s"))
		};
		return go;
	}

	/// <summary>
	/// Math arrives as params, so Explosion lists two values and Freeze and Gas list three each, in
	/// the order given.
	/// </summary>
	private static PlayerProperty Prop(string name, string description, int level, int maxLevel, int startPrice, int priceDelta, string unlockCondition, params propMath[] math)
	{
		PlayerProperty prop = new PlayerProperty();
		prop.name = name;
		prop.description = description;
		prop.level = level;
		prop.maxLevel = maxLevel;
		prop.startPrice = startPrice;
		prop.priceDelta = priceDelta;
		prop.unlockCondition = unlockCondition;
		prop.Math = math;
		return prop;
	}

	/// <summary>
	/// A negative delta makes the value fall with each level, as for the reload times and the gas
	/// slow-down.
	/// </summary>
	private static propMath M(string name, float start, float delta, string measure)
	{
		propMath math = new propMath();
		math.name = name;
		math.start = start;
		math.delta = delta;
		math.measure = measure;
		return math;
	}
}
