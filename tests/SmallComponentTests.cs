/*
 * Tests small components one at a time, each on fresh objects driven through Host steps and runs.
 * InfoWindowProbe opens MyDebugger's info window inside OnGUI and records the label padding in
 * effect between begin and end. It also notes whether margin and padding match their earlier
 * values after end. ChildSprite adds a child sprite renderer for the frame and hit-overlay tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InfoWindowProbe : MonoBehaviour
{
	public RectOffset padDuring;
	public bool restored;

	void OnGUI()
	{
		var (margin, padding) = (GUI.skin.label.margin, GUI.skin.label.padding);
		MyDebugger.InfoWindowBegin(3, new Rect(10, 10, 200, 5), "Info");
		padDuring = GUI.skin.label.padding;
		GUILayout.Label("x");
		MyDebugger.InfoWindowEnd();
		restored = GUI.skin.label.margin == margin && GUI.skin.label.padding == padding;
	}
}

public class SmallComponentTests : EngineTest
{
	static SpriteRenderer ChildSprite(GameObject parent)
	{
		var s = new GameObject("s").AddComponent<SpriteRenderer>();
		s.transform.parent = parent.transform;
		return s;
	}

	[Fact]
	public void FPSCounterShowsFramesPerSecond()
	{
		new GameObject("fps").AddComponent<FPSCounter>();
		Host.Run(1);
		Assert.Equal("52", Host.Controls.Single(c => c.kind == "label" && c.rect.x == 400).text);
	}

	[Fact]
	public void ShakeWaitsASecondKeepsTheStrongerShakeAndReturnsToRest()
	{
		var rest = new Vector3(1, 2, -10);
		var a = new GameObject("a").AddComponent<ShakeCamera>();
		var b = new GameObject("b").AddComponent<ShakeCamera>();
		a.transform.localPosition = b.transform.localPosition = rest;
		Host.Step();
		// A shake in the first half second has no visible effect. After 1.1 seconds in total, a
		// shake does move the camera.
		a.ShakeCameraNow(5);
		Host.Run(0.5f);
		Assert.Equal(rest, a.transform.localPosition);
		Host.Run(0.6f);
		a.ShakeCameraNow(5);
		b.ShakeCameraNow(5);
		Host.Step();
		Host.Step();
		// A weaker shake on b while its stronger one runs is expected to be ignored, so a and b
		// end up the same distance from rest.
		b.ShakeCameraNow(1);
		Host.Step();
		Host.Step();
		float da = (a.transform.localPosition - rest).magnitude;
		Assert.True(da > 0.1f);
		Assert.Equal(da, (b.transform.localPosition - rest).magnitude, 1e-4f);
		// Three more seconds bring the camera back exactly to rest.
		Host.Run(3);
		Assert.Equal(rest, a.transform.localPosition);
	}

	[Fact]
	public void GUICameraSizesItselfAndScalesTheRoot()
	{
		var root = new GameObject("cams");
		root.AddComponent<Camera>();
		var gui = new GameObject("gui");
		gui.transform.parent = root.transform;
		var cam = gui.AddComponent<Camera>();
		gui.AddComponent<GUICamera>();
		// Placed under a root camera, the GUI camera sets its orthographic size to 4 and scales
		// the root's y by 4 / 3.5.
		Assert.Equal(4f, cam.orthographicSize);
		Assert.Equal(4f / 3.5f, root.transform.localScale.y, 1e-4f);
	}

	[Fact]
	public void SpriteBorderKeepsCornersAndStretchesEdgesAcrossTheGap()
	{
		var root = new GameObject("frame");
		var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
		var corners = new[] { new Vector3(-1, -1, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0), new Vector3(1, -1, 0) };
		var parts = Enumerable.Range(0, 9).Select(i =>
		{
			var s = ChildSprite(root);
			s.sprite = sprite;
			// The first four children are corners at ±1, and the rest start at the centre.
			s.transform.localPosition = i < 4 ? corners[i] : Vector3.zero;
			return s.transform;
		}).ToArray();
		root.transform.localScale = new Vector3(2, 2, 1);
		root.AddComponent<SpriteBorderScale>();
		// With the root scaled by 2, corners 0 to 3 get 0.5 and so keep their size. Edges 4 and 6
		// stretch to 5.75 on y, edges 5 and 7 stretch on x, and part 8 stretches on both.
		foreach (var (i, x, y) in new[] { (0, .5f, .5f), (1, .5f, .5f), (2, .5f, .5f), (3, .5f, .5f),
			(4, .5f, 5.75f), (6, .5f, 5.75f), (5, 5.75f, .5f), (7, 5.75f, .5f), (8, 5.75f, 5.75f) })
		{
			Assert.Equal(x, parts[i].localScale.x, 1e-3f);
			Assert.Equal(y, parts[i].localScale.y, 1e-3f);
		}
	}

	[Fact]
	public void HitOverlayFlashesToTheFirstSpritesAlphaThenFades()
	{
		var hit = new GameObject("hit").AddComponent<BaseHitGUI>();
		var a = ChildSprite(hit.gameObject);
		var b = ChildSprite(hit.gameObject);
		a.color = new Color(1, 0, 0, 0.8f);
		// After one step the other sprites take the first sprite's colour at zero alpha.
		Host.Step();
		Assert.Equal(new Color(1, 0, 0, 0), b.color);
		hit.ShowHitGUI(3);
		Host.Step();
		// The first sprite starts at alpha 0.8, and one step after ShowHitGUI both sprites read
		// 0.7. A second later b is back at 0.
		Assert.Equal(0.7f, a.color.a, 1e-4f);
		Assert.Equal(0.7f, b.color.a, 1e-4f);
		Host.Run(1);
		Assert.Equal(0f, b.color.a);
	}

	[Fact]
	public void RandomZRotationTurnsAboutZOnEachEnable()
	{
		var fx = new GameObject("fx");
		fx.AddComponent<RandomZRotation>();
		var z = fx.transform.eulerAngles.z;
		fx.SetActive(false);
		fx.SetActive(true);
		Assert.NotEqual(z, fx.transform.eulerAngles.z);
		// The right and up axes stay in the XY plane, so the turn is about z alone.
		Assert.Equal(0f, fx.transform.right.z, 1e-4f);
		Assert.Equal(0f, fx.transform.up.z, 1e-4f);
	}

	[Fact]
	public void RendererSortingLayerSetsTheRenderersLayerAndOrder()
	{
		var go = Host.NewPrefab("r");
		go.AddComponent<SpriteRenderer>();
		var s = go.AddComponent<RendererSortingLayer>();
		(s.sortingLayerID, s.orderInLayer) = (3, 7);
		// Values set on the prefab are applied to the clone's renderer as layer 3, order 7.
		var r = ((RendererSortingLayer)Object.Instantiate(s)).renderer;
		Assert.Equal((3, 7), (r.sortingLayerID, r.sortingOrder));
	}

	[Fact]
	public void GizmoSpinsClockwiseAtItsSpeed()
	{
		var g = new GameObject("gizmo").AddComponent<SW_GizmoRotation>();
		g.rotSpeed = 90;
		for (int i = 0; i < 10; i++) Host.Step();
		// Ten steps at speed 90 end at 342, which is 18 degrees clockwise from 0.
		Assert.Equal(342f, g.transform.eulerAngles.z, 0.01f);
	}

	[Fact]
	public void LaserBeamSpansItsEndsAndTurnsDown()
	{
		var beam = new GameObject("beam").AddComponent<Gun_LaserBeam>();
		beam.SetPosition(0, new Vector3(1, 1, 0));
		beam.SetPosition(1, new Vector3(4, -3, 0));
		// From (1, 1) to (4, -3) the midpoint is (2.5, -1). The length √(9 + 16) = 5 becomes the x
		// scale, and atan2(-4, 3) = -53.13° reads as 306.87.
		Assert.Equal(new Vector3(2.5f, -1, 0), beam.transform.position);
		Assert.Equal(306.87f, beam.transform.eulerAngles.z, 0.01f);
		Assert.Equal(5f, beam.transform.localScale.x, 1e-4f);
	}

	[Fact]
	public void InfoWindowFitsItsLabelsAndRestoresTheLabelSkin()
	{
		var probe = new GameObject("dbg").AddComponent<InfoWindowProbe>();
		Host.Step();
		// The box keeps the given x, y and width, but its height grows from 5 to 68 to fit the
		// label. Inside the window, label padding is 4 on the left and 1 on top.
		Assert.Equal(new Rect(10, 10, 200, 68), Host.Controls.Single(c => c.kind == "box").rect);
		Assert.Equal((4, 0, 1, 0), (probe.padDuring.left, probe.padDuring.right, probe.padDuring.top, probe.padDuring.bottom));
		Assert.True(probe.restored);
	}
}
