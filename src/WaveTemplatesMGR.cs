/*
 * Holds enemy wave templates and, for a given stage, computes each wave's enemy count N and delay
 * from string equations. GetTemplatesForStage filters templates by their stage range and
 * recomputes each one it keeps in place. CalcTemplateNs writes the stage, index and template
 * values into the equation text and evaluates it with EquationParser. The delay equation may use
 * N, so N is computed before it for each wave. Per-template totals are reset and then summed over
 * the waves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

[System.Serializable]
public class EnemyWave
{
    public enum EnemyType { Bug_101, Bug_102, Bug_103, Bug_104, Bug_201, Bug_202, Bug_203, Bug_203_1, Bug_301, Bug_301_1, Bug_302, Bug_302_1, Bug_401};
    
    public EnemyType enemyType;
    public GameObject enemyPrefab;
    public float enemyLife;
    public float k1; //variable that is assigned to formula evaluation for each object due to it's index/position in template. For example [Start(1, 0, 10), Stop(0.5, 0, 5)] should give first object k1 = 1, second k1 = 0,5, etc.
    public float k2; //see k1
    public float k3; //see k1
    /// <summary>
    /// N and delay are overwritten each time CalcTemplateNs runs for the owning template.
    /// </summary>
    public int N;
    public float delay;
    
    public EnemyWave() {}

    /// <summary>
    /// Copies type, k values, N and delay; enemyPrefab and enemyLife keep their defaults of null
    /// and 0.
    /// </summary>
    public EnemyWave(EnemyWave source) {
        enemyType = source.enemyType;
        k1 = source.k1;
        k2 = source.k2;
        k3 = source.k3;
        N = source.N;
        delay = source.delay;
    }
}

[System.Serializable]
public class WaveTemplate
{
    public string name;
    //for each stage we are using the wave equation to determine number of enemies created by the template
    public int minStage = -1;
    /// <summary>
    /// -1 on either bound means no limit on that side.
    /// </summary>
    public int maxStage = -1;
    public float t1;
    public float t2;
    
    /// <summary>
    /// Recomputed by CalcTemplateNs as the sum of N and the sum of delays over all waves.
    /// </summary>
    public int summOfEnemies;
    public float templateTime;

    public List<EnemyWave> EnemyWaves;

    public WaveTemplate()
    {
        name = "Template new";
        minStage = maxStage = -1;
        t1 = t2 = 0f;
        summOfEnemies = 0;
        templateTime = 0f;
        EnemyWaves = new List<EnemyWave>();
    }

    /// <summary>
    /// Deep copy: each EnemyWave is cloned, so editing the copy's waves leaves the source
    /// untouched.
    /// </summary>
    public WaveTemplate(WaveTemplate source) {
        name = source.name;
        minStage = source.minStage;
        maxStage = source.maxStage;
        t1 = source.t1;
        t2 = source.t2;
        summOfEnemies = source.summOfEnemies;
        templateTime = source.templateTime;
        EnemyWaves = new List<EnemyWave>(source.EnemyWaves.Count);
        foreach (EnemyWave ew in source.EnemyWaves)
            EnemyWaves.Add(new EnemyWave(ew));
    }
}

public class WaveTemplatesMGR : MonoBehaviour
{
    public string waveEquation;
    public string delayEquation;
    public string levelBonusEq;
    public int enemyPrice;
    public string bossWaveEquation;
    public string bossDelayEquation;

    public List<WaveTemplate> WaveTemplates;
    public List<WaveTemplate> BossTemplates;
    public string enemyLifeEquation;
    public string bossLifeEquation;

    /// <summary>
    /// Example: minStage 3 with maxStage -1 excludes stage 2 and includes stage 5. Returned
    /// templates are the list's own objects, not copies.
    /// </summary>
    public List<WaveTemplate> GetTemplatesForStage(int stage, bool boss = false)
    {
        List<WaveTemplate> waves = null;
        if (boss)
            waves = BossTemplates;
        else
            waves = WaveTemplates;

        List<WaveTemplate> retValue = new List<WaveTemplate>();
        foreach (WaveTemplate wave in waves)
        {
            bool add = true;
            if (wave.minStage != -1 && stage < wave.minStage)
            {
                add = false;
            }
            if (wave.maxStage != -1 && stage > wave.maxStage)
            {
                add = false;
            }
            if (add)
            {
                // Recomputing before returning gives callers N and delay values for the requested
                // stage.
                CalcTemplateNs(waves.IndexOf(wave), stage, boss);
                retValue.Add(wave);
            }
        }
        return retValue;
    }

    /// <summary>
    /// Looks the template up by reference in the normal list first, then the boss list; a template
    /// in neither is ignored.
    /// </summary>
    public void CalcTemplateNs(WaveTemplate template, int stage)
    {      
        if (WaveTemplates.Contains(template))
            CalcTemplateNs(WaveTemplates.IndexOf(template), stage);
        else if (BossTemplates.Contains(template))
            CalcTemplateNs(BossTemplates.IndexOf(template), stage, true);
    }

    //calculating wave numbers using wave and delay equations
    public void CalcTemplateNs(int templateIndex, int stage, bool boss = false)
    {
        List<WaveTemplate> templatesToCount = null;
        if (boss)
            templatesToCount = BossTemplates;
        else
            templatesToCount = WaveTemplates;

        // A null list or an index past the end leaves everything unchanged.
        if (templatesToCount == null) return;
        if (templateIndex >= templatesToCount.Count) return;

        //summOfEnemies should not be calculated outside this function, before we calculate N
        templatesToCount[templateIndex].summOfEnemies = 0;
        templatesToCount[templateIndex].templateTime = 0f;
        // Wave position within the template, written in for "index"; the first wave is 0.
        int index = 0;

        foreach (EnemyWave enemyWave in templatesToCount[templateIndex].EnemyWaves)
        {
            string nEq, dEq;
            if (boss)
            {
                nEq = bossWaveEquation;
                dEq = bossDelayEquation;
            }
            else
            {
                nEq = waveEquation;
                dEq = delayEquation;
            }
            // Replacements go in this order, so a name containing an earlier one (as "index" holds
            // no other, but "stage" in "numOfWaves" does not) is substituted first; floats are written
            // with the invariant culture's '.', which the parser reads.
            nEq = nEq.Replace("stage", stage.ToString()).Replace("index", index.ToString()).Replace("t1", templatesToCount[templateIndex].t1.ToString(CultureInfo.InvariantCulture)).Replace("t2", templatesToCount[templateIndex].t2.ToString(CultureInfo.InvariantCulture)).Replace("k1", enemyWave.k1.ToString(CultureInfo.InvariantCulture)).Replace("k2", enemyWave.k2.ToString(CultureInfo.InvariantCulture)).Replace("k3", enemyWave.k3.ToString(CultureInfo.InvariantCulture)).Replace("numOfWaves", templatesToCount[templateIndex].EnemyWaves.Count.ToString()).Trim();
            // In boss templates the first wave always has exactly one enemy, whatever the equation
            // says.
            if (boss && index == 0)
                enemyWave.N = 1;
            else    
                enemyWave.N = Mathf.RoundToInt(EquationParser.parseMathString(nEq));
            
            // Same substitutions plus N, replaced last and case-sensitively, so the delay can
            // depend on the count just set above.
            dEq = dEq.Replace("stage", stage.ToString()).Replace("index", index.ToString()).Replace("t1", templatesToCount[templateIndex].t1.ToString(CultureInfo.InvariantCulture)).Replace("t2", templatesToCount[templateIndex].t2.ToString(CultureInfo.InvariantCulture)).Replace("k1", enemyWave.k1.ToString(CultureInfo.InvariantCulture)).Replace("k2", enemyWave.k2.ToString(CultureInfo.InvariantCulture)).Replace("k3", enemyWave.k3.ToString(CultureInfo.InvariantCulture)).Replace("numOfWaves", templatesToCount[templateIndex].EnemyWaves.Count.ToString()).Replace("N", enemyWave.N.ToString()).Trim();
            enemyWave.delay = EquationParser.parseMathString(dEq);

            // Totals grow wave by wave after the reset above, ending as the sum of N and the sum
            // of delays.
            templatesToCount[templateIndex].summOfEnemies += enemyWave.N;
            templatesToCount[templateIndex].templateTime += enemyWave.delay;
            index++;
        }
    }

}
