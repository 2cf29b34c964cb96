/*
 * Checks the equation parser, and how the wave manager picks templates for a stage and fills each
 * wave's N and delay from its equations.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EquationAndWaveTests : EngineTest
{
	[Fact]
	public void ParserEvaluatesOperatorsAndNestedCalls()
	{
		// Precedence holds: 3*4 is worked out before the addition.
		Assert.Equal(14f, EquationParser.parseMathString("2+3*4"));
		Assert.Equal(8f, EquationParser.parseMathString("10-4/2"));
		Assert.Equal(3f, EquationParser.parseMathString("7%4"));
		Assert.Equal(9f, EquationParser.parseMathString("(1+2)*3"));
		Assert.Equal(4f, EquationParser.parseMathString("Max(2,Min(5,3))+1"));
		Assert.Equal(5f, EquationParser.parseMathString("Min(Max(1,9),5)"));
		Assert.Equal(6f, EquationParser.parseMathString("2*Random(3,3)"));
	}

	[Fact]
	public void ParserGivesZeroForBadInput()
	{
		// A trailing operator or an unclosed call gives 0 rather than throwing.
		Assert.Equal(0f, EquationParser.parseMathString("2+"));
		Assert.Equal(0f, EquationParser.parseMathString("Max(1,2"));
	}

	static WaveTemplate Template(string name, int min, int max, params float[] k1)
	{
		var t = new WaveTemplate { name = name, minStage = min, maxStage = max, t1 = 1 };
		t.EnemyWaves.AddRange(k1.Select(k => new EnemyWave { k1 = k }));
		return t;
	}

	/// <summary>
	/// Template a covers stages up to 5, b covers 3 on, and c covers only 3; -1 leaves that side
	/// open.
	/// </summary>
	static WaveTemplatesMGR Manager()
	{
		var m = Host.NewPrefab("W").AddComponent<WaveTemplatesMGR>();
		m.waveEquation = "stage*k1+index";
		m.delayEquation = "N/2+t1";
		m.bossWaveEquation = "stage*k1";
		m.bossDelayEquation = "N*2";
		m.WaveTemplates = new List<WaveTemplate> { Template("a", -1, 5, 2, 3), Template("b", 3, -1, 1), Template("c", 3, 3, 1) };
		m.BossTemplates = new List<WaveTemplate> { Template("boss", -1, -1, 2, 2) };
		return m;
	}

	[Fact]
	public void StageTemplatesGetNAndDelayFromTheEquations()
	{
		var m = Manager();
		var w = m.GetTemplatesForStage(5);
		Assert.Equal(new[] { "a", "b" }, w.Select(t => t.name));
		// At stage 5, a's waves have k1 2 and 3 at index 0 and 1: 5*2+0 = 10 and 5*3+1 = 16. Their
		// delays are 10/2+1 = 6 and 16/2+1 = 9, for 26 enemies over 15 s.
		Assert.Equal(new[] { 10, 16 }, w[0].EnemyWaves.Select(e => e.N));
		Assert.Equal(new[] { 6f, 9f }, w[0].EnemyWaves.Select(e => e.delay));
		Assert.Equal((26, 15f), (w[0].summOfEnemies, w[0].templateTime));
		var boss = Assert.Single(m.GetTemplatesForStage(10, true));
		// Boss delays follow N*2: N 1 gives 2, and 10*2 = 20 gives 40.
		Assert.Equal(new[] { 1, 20 }, boss.EnemyWaves.Select(e => e.N));
		Assert.Equal(new[] { 2f, 40f }, boss.EnemyWaves.Select(e => e.delay));
	}

	[Fact]
	public void FractionsKeepTheirPointUnderACommaDecimalCulture()
	{
		var m = Manager();
		m.WaveTemplates[0].EnemyWaves[0].k1 = 1.5f;
		UseCommaDecimals();
		Assert.Equal(3f, EquationParser.parseMathString("Max(0.5,1.5)*2"));
		// 1.5 must parse as one and a half: 5*1.5+0 = 7.5, expected as 8.
		Assert.Equal(8, m.GetTemplatesForStage(5)[0].EnemyWaves[0].N);
	}

	[Fact]
	public void StageBoundsAreInclusiveAndMinusOneIsOpen()
	{
		var m = Manager();
		Assert.Equal(new[] { "a" }, m.GetTemplatesForStage(2).Select(t => t.name));
		Assert.Equal(new[] { "a", "b", "c" }, m.GetTemplatesForStage(3).Select(t => t.name));
		Assert.Equal(new[] { "b" }, m.GetTemplatesForStage(6).Select(t => t.name));
	}
}
