// Stand-in for the Unity engine: time, input, screen, application, PlayerPrefs, resources, audio and attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)Host.time; } }
		public static float deltaTime { get { return Host.deltaTime; } }
		/// <summary>
		/// A fixed 0.02 seconds; in Unity this reports the project's fixed timestep, which can be
		/// changed.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float realtimeSinceStartup { get { return (float)Host.realtime; } }
		public static float timeScale { get { return Host.timeScale; } set { Host.timeScale = Math.Max(0f, value); } }
	}

	public static class Input
	{
		public static Vector3 mousePosition { get { return Host.mousePosition; } }
		/// <summary>
		/// Only the left button (0) ever reports a press or release here, while Unity reports the
		/// right and middle buttons too.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && Host.mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && Host.mouseUp; }
		// A mouse press counts as a key, as in Unity.
		public static bool anyKeyDown { get { return Host.keyDown || Host.mouseDown; } }
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is always 1280 by 800 here, where Unity gives the current window or display
		/// size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 800; } }
	}

	public static class Application
	{
		public static void LoadLevel(int index) { Host.RequestLevel(index); }
		public static void Quit() { Host.Quit(); }
		/// <summary>
		/// Only prints the URL to standard output; Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	// Kept in a plain text file, one "kind key value" line per key, written on every change.
	public static class PlayerPrefs
	{
		internal static string path = "PlayerPrefs.txt";
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null) Load();
				return values;
			}
		}

		internal static void Load()
		{
			values = new Dictionary<string, object>();
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), value = Unescape(parts[2]);
				if (parts[0] == "int") values[key] = int.Parse(value, CultureInfo.InvariantCulture);
				else values[key] = value;
			}
		}

		static void Write()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in values)
				text.Append(pair.Value is int ? "int" : "string").Append('\t').Append(Escape(pair.Key)).Append('\t')
					.Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
			File.WriteAllText(path, text.ToString());
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
			}
			return b.ToString();
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = value; Write(); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Write(); }
		public static void DeleteAll() { Values.Clear(); Write(); }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Host.LoadResource(path); }

		public static T Load<T>(string path) where T : Object
		{
			Object o = Load(path);
			if (o is T t) return t;
			if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent(typeof(T)) as T;
			return null;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset(string text) { this.text = text; }
	}

	public static class QualitySettings
	{
		/// <summary>
		/// A plain field with no effect here; in Unity setting it lowers the resolution of loaded
		/// textures.
		/// </summary>
		public static int masterTextureLimit;
	}

	// Sound is blank: a clip is just its name.
	public class AudioClip : Object
	{
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { objName = name };
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
		public static bool pause;
	}

	// Silent: Play makes no sound.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool mute, loop, ignoreListenerVolume, ignoreListenerPause;

		public void Play() { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}
}
