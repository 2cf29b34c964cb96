/*
 * Checks the GUI composer. Tapping an element sends its OnMessage to the handler object with the
 * element as argument, toggles flip alone or select one per group, and child rects are percent of
 * their parent. A background texture and the skin are scaled to the screen. Tests read the
 * instantiated copy of the composer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GuiReceiver : MonoBehaviour
{
	/// <summary>
	/// Records each element passed to Click, in order.
	/// </summary>
	public List<CustomGUIElement> got = new List<CustomGUIElement>();
	void Click(CustomGUIElement e) { got.Add(e); }
}

public class GUIComposerTests : EngineTest
{
	GuiReceiver rx;

	CustomGUIComposer Composer(GUISkin skin, params CustomGUIElement[] elements)
	{
		rx = new GameObject("rx").AddComponent<GuiReceiver>();
		var c = Host.NewPrefab("gui").AddComponent<CustomGUIComposer>();
		c.Elements = new List<CustomGUIElement>(elements);
		c.GUIEventHandlerObject = rx.gameObject;
		c.skin = skin;
		return (CustomGUIComposer)Object.Instantiate(c);
	}

	/// <summary>
	/// Every element is 20 by 10 at (x, y) and sends Click, so a tap at (x+10, y+5) lands in its
	/// middle.
	/// </summary>
	static CustomGUIElement El(string name, CustomGUIType type, float x, float y, int group = 0)
		=> new CustomGUIElement { name = name, text = name, type = type, rect = new Rect(x, y, 20, 10), toggleGroup = group, OnMessage = "Click" };

	string[] Got() => rx.got.Select(e => e.name).ToArray();

	[Fact]
	public void ButtonSendsItsMessageWithTheElement()
	{
		var c = Composer(null, El("b", CustomGUIType.button, 0, 0));
		Host.Tap(10, 5);
		Assert.Same(c.Elements[0], Assert.Single(rx.got));
	}

	[Fact]
	public void TogglesFlipAloneAndSelectOneInAGroup()
	{
		var g1 = El("g1", CustomGUIType.toggle, 30, 0, 1);
		g1.toggleState = true;
		var c = Composer(null, El("t", CustomGUIType.toggle, 0, 0), g1, El("g2", CustomGUIType.toggle, 30, 20, 1));
		var (t, a, b) = (c.Elements[0], c.Elements[1], c.Elements[2]);
		// t flips on and then off by itself. Tapping g2 turns g1 off, and tapping g2 again keeps
		// it on and sends nothing, which is why the list holds only one g2.
		Host.Tap(10, 5);
		Assert.True(t.toggleState);
		Host.Tap(10, 5);
		Host.Tap(40, 25);
		Assert.Equal((false, false, true), (t.toggleState, a.toggleState, b.toggleState));
		Host.Tap(40, 25);
		Assert.True(b.toggleState);
		Host.Tap(40, 5);
		Assert.Equal((false, true, false), (t.toggleState, a.toggleState, b.toggleState));
		Assert.Equal(new[] { "t", "t", "g2", "g1" }, Got());
	}

	[Fact]
	public void InactiveElementIsNotClickableAndDisabledOneIsNotDrawn()
	{
		var off = El("off", CustomGUIType.button, 0, 0);
		off.isActive = false;
		var hidden = El("hidden", CustomGUIType.button, 0, 20);
		hidden.isEnabled = false;
		Composer(null, off, hidden, El("next", CustomGUIType.button, 0, 40));
		Host.Tap(10, 5);
		Host.Tap(10, 25);
		Host.Tap(10, 45);
		Assert.Equal(new[] { "next" }, Got());
		// The inactive element is still drawn; the disabled one is neither drawn nor tapped.
		Assert.Contains(Host.Controls, d => d.text == "off");
		Assert.DoesNotContain(Host.Controls, d => d.text == "hidden");
	}

	[Fact]
	public void ChildRectIsPercentOfItsParentsRect()
	{
		var panel = El("p", CustomGUIType.label, 0, 0);
		panel.rect = new Rect(50, 50, 40, 20);
		var child = El("c", CustomGUIType.button, 0, 0);
		child.rect = new Rect(50, 50, 50, 50);
		panel.chidren.Add(child);
		Composer(null, panel);
		Host.Step();
		// The child sits at 50% of the panel: x 50+0.5*40 = 70, y 50+0.5*20 = 60, size 20 by 10
		// percent. That gives 896, 480, 256, 80 in pixels, and the tap at (80, 65) falls inside.
		Assert.Equal(new Rect(896, 480, 256, 80), Host.Controls.Single(d => d.text == "c").rect);
		Host.Tap(80, 65);
		Assert.Equal(new[] { "c" }, Got());
	}

	[Fact]
	public void BackgroundTextureCoversTheScreenKeepingItsAspect()
	{
		var bgr = El("bg", CustomGUIType.bgrTexture, 0, 0);
		bgr.rect = new Rect(0, 0, 100, 100);
		bgr.texture = new Texture2D(1, 1);
		bgr.textureRect = new Rect(0, 0, 200, 100);
		var c = Composer(null, bgr);
		Host.Step();
		// Covering keeps the aspect and lets the longer side overflow: a 2:1 texture is 800 high
		// and 1600 wide, and a 1:2 one is 1280 wide and 2560 high.
		Assert.Equal(new Rect(0, 0, 1600, 800), Host.Controls.Single(d => d.kind == "texture").rect);
		c.Elements[0].textureRect = new Rect(0, 0, 100, 200);
		Host.Step();
		Assert.Equal(new Rect(0, 0, 1280, 2560), Host.Controls.Single(d => d.kind == "texture").rect);
	}

	[Fact]
	public void SkinCopyIsScaledToTheScreenAndTheOriginalKept()
	{
		var skin = ScriptableObject.CreateInstance<GUISkin>();
		skin.customStyles = new[] { new GUIStyle(), new GUIStyle { fontSize = 9 } };
		var c = Composer(skin);
		// The composer scales its private copy, while the skin passed in keeps its font sizes.
		var copy = (GUISkin)typeof(CustomGUIComposer).GetField("skinCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
		Assert.Equal(new[] { 28, 16 }, copy.customStyles.Select(s => s.fontSize));
		Assert.Equal(new[] { 0, 9 }, skin.customStyles.Select(s => s.fontSize));
	}
}
