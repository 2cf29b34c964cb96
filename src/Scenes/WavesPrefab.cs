using UnityEngine;
using System.Collections.Generic;
using T = EnemyWave.EnemyType;

/// <summary>
/// Resources "WaveTemplatesMGR": wave templates for stages 1-40 (two for most stages, of which a
/// level picks one) and the boss for every tenth stage. A wave has k1 + stage*k2/10 enemies and
/// is followed by k3 + N/2 seconds. Constants stay whole numbers, as the equations get them
/// through ToString.
/// </summary>
public static class WavesPrefab
{
	public static GameObject Build()
	{
		GameObject go = Host.NewPrefab("WaveTemplatesMGR");
		WaveTemplatesMGR mgr = go.AddComponent<WaveTemplatesMGR>();
		mgr.waveEquation = "Min(25, k1 + stage*k2/10)";
		mgr.delayEquation = "k3 + N/2";
		mgr.bossWaveEquation = "Min(20, k1 + stage*k2/10)";
		mgr.bossDelayEquation = "k3";
		mgr.enemyLifeEquation = "life*(10 + stage - 1)/10";
		mgr.bossLifeEquation = "life*(10 + stage)/20";
		// "life" here is the life left, from 0 to 1.
		mgr.levelBonusEq = "(20 + stage*5)*life";
		mgr.enemyPrice = 5;
		mgr.WaveTemplates = new List<WaveTemplate>
		{
			Template("Scouts", 1, 5, W(T.Bug_101, 2, 3, 4), W(T.Bug_101, 3, 3, 4), W(T.Bug_101, 3, 3, 4)),
			Template("Runners", 3, 10, W(T.Bug_101, 2, 4, 4), W(T.Bug_102, 2, 3, 5), W(T.Bug_103, 1, 1, 3), W(T.Bug_101, 3, 4, 5)),
			Template("Spitters", 6, 15, W(T.Bug_101, 3, 4, 4), W(T.Bug_201, 1, 2, 5), W(T.Bug_102, 2, 4, 4), W(T.Bug_103, 1, 2, 5)),
			Template("Horde", 11, 20, W(T.Bug_102, 3, 4, 4), W(T.Bug_104, 1, 2, 5), W(T.Bug_201, 2, 2, 4), W(T.Bug_203, 1, 1, 5), W(T.Bug_103, 2, 2, 5)),
			Template("Gunners", 16, 25, W(T.Bug_202, 1, 2, 5), W(T.Bug_203, 2, 2, 4), W(T.Bug_104, 2, 3, 5), W(T.Bug_201, 2, 2, 5)),
			Template("Armour", 21, 30, W(T.Bug_301, 1, 2, 5), W(T.Bug_203_1, 2, 2, 4), W(T.Bug_202, 2, 2, 5), W(T.Bug_103, 2, 2, 5)),
			Template("Swarm", 26, 35, W(T.Bug_302, 1, 2, 5), W(T.Bug_301_1, 2, 2, 4), W(T.Bug_201, 3, 2, 4), W(T.Bug_104, 3, 3, 5)),
			Template("Elite", 31, 40, W(T.Bug_302_1, 1, 2, 5), W(T.Bug_301_1, 2, 2, 4), W(T.Bug_202, 2, 2, 5), W(T.Bug_203_1, 2, 2, 4), W(T.Bug_103, 3, 2, 5))
		};
		// A boss template's first wave is the boss, always one.
		mgr.BossTemplates = new List<WaveTemplate>
		{
			Template("Hive mother", 10, 40, W(T.Bug_401, 1, 0, 0))
		};
		return go;
	}

	private static WaveTemplate Template(string name, int minStage, int maxStage, params EnemyWave[] waves)
	{
		WaveTemplate template = new WaveTemplate();
		template.name = name;
		template.minStage = minStage;
		template.maxStage = maxStage;
		template.EnemyWaves = new List<EnemyWave>(waves);
		return template;
	}

	private static EnemyWave W(T type, float k1, float k2, float k3)
	{
		EnemyWave wave = new EnemyWave();
		wave.enemyType = type;
		wave.k1 = k1;
		wave.k2 = k2;
		wave.k3 = k3;
		return wave;
	}
}
