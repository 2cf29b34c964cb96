// Stand-in for the Unity engine: immediate mode GUI (controls, skins, styles); every drawn control is recorded.
using System;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public RectOffset padding = new RectOffset();
		public RectOffset margin = new RectOffset();
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle[] customStyles = new GUIStyle[0];

		// The skin's custom styles, then its built-in ones; null for an unknown name.
		public GUIStyle FindStyle(string styleName)
		{
			if (string.IsNullOrEmpty(styleName)) return null;
			foreach (GUIStyle s in customStyles)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			foreach (GUIStyle s in new[] { button, toggle, label })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
	}

	public enum EventType { Repaint = 7 }

	public class Event
	{
		public EventType type = EventType.Repaint;

		// OnGUI runs once a frame here, as its repaint pass, which also takes the frame's click.
		public static Event current { get; } = new Event();
	}

	public static class GUI
	{
		static GUISkin defaultSkin = new GUISkin(), currentSkin;
		static bool click;
		static Vector2 clickPoint;

		public static Color color = Color.white;
		public static bool enabled = true;
		public static int depth;

		public static GUISkin skin
		{
			get { return currentSkin ?? defaultSkin; }
			set { currentSkin = value; }
		}

		internal static void BeginFrame(bool released, Vector2 point)
		{
			click = released;
			clickPoint = point;
		}

		internal static void ResetAll()
		{
			defaultSkin = new GUISkin();
			click = false;
			ResetState();
		}

		// Each script's OnGUI starts with the default skin, white, enabled, depth 0.
		internal static void ResetState()
		{
			currentSkin = null;
			color = Color.white;
			enabled = true;
			depth = 0;
		}

		// True for the first enabled control that holds the point where the mouse was released this frame.
		static bool Clicked(Rect position)
		{
			if (!click || !enabled || !position.Contains(clickPoint)) return false;
			click = false;
			return true;
		}

		/// <summary>
		/// In this stub the style argument of Button, Toggle and Label changes nothing; Unity draws
		/// the control with that style.
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style = null)
		{
			Host.AddControl("button", position, text);
			return Clicked(position);
		}

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style = null)
		{
			Host.AddControl(value ? "toggle on" : "toggle", position, text);
			return Clicked(position) ? !value : value;
		}

		public static void Label(Rect position, string text, GUIStyle style = null) { Host.AddControl("label", position, text); }
		public static void Box(Rect position, string text) { Host.AddControl("box", position, text); }
		public static void DrawTexture(Rect position, Texture image) { Host.AddControl("texture", position, image != null ? image.name : ""); }
	}

	public static class GUILayout
	{
		static Rect area;

		public static void BeginArea(Rect screenRect) { area = screenRect; }
		public static void EndArea() { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
		/// <summary>
		/// Every label here takes the whole area rect, unlike Unity, which lays labels out one
		/// below another inside the area.
		/// </summary>
		public static void Label(string text) { Host.AddControl("label", area, text); }
	}

	public static class Graphics
	{
		/// <summary>
		/// The material is ignored in this stub; Unity draws the texture with it.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { GUI.DrawTexture(screenRect, texture); }
	}
}
