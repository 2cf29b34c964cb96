/*
 * Builds in code the two scenes and the Resources prefabs, and supplies the small factories the
 * scene builders share. Register gives Host one builder per scene index and per resource name,
 * with one enemy prefab for each EnemyWave.EnemyType under its enum name. The object helpers
 * create GameObjects at a local position under an optional parent and attach sprites, text,
 * cameras, audio or animation events. The GUI helpers build CustomGUIElement trees with percentage
 * rects, and Composer puts them under a single root on a CustomGUIComposer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// What the editor would have saved, built in code: scene 0 (menu), scene 1 (level) and the
/// Resources prefabs the scripts load by name. Art and sound are blank.
/// </summary>
public static class GameScenes
{
	private static Texture2D blankTexture;

	public static void Register()
	{
		Host.RegisterScene(0, MenuScene.Build);
		Host.RegisterScene(1, LevelScene.Build);
		Host.RegisterResource("Player", PlayerPrefab.Build);
		Host.RegisterResource("WaveTemplatesMGR", WavesPrefab.Build);
		// The scene's objectsToPool.Bullet and the guns' bulletPrefab share this one prefab, as
		// ObjectPool pools by name.
		Host.RegisterResource("Bullet", Prefabs.NewBullet);
		Host.RegisterResource("Gun_1", () => Prefabs.NewGun("Gun_1", 1));
		Host.RegisterResource("Gun_2", () => Prefabs.NewGun("Gun_2", 2));
		Host.RegisterResource("LaserTower", Prefabs.NewLaserTower);
		foreach (EnemyWave.EnemyType type in System.Enum.GetValues(typeof(EnemyWave.EnemyType)))
		{
			EnemyWave.EnemyType enemyType = type;
			// The resource name is the enum name, for example Bug_101, the same name NewEnemy
			// gives the prefab.
			Host.RegisterResource(enemyType.ToString(), () => Prefabs.NewEnemy(enemyType));
		}
	}

	#region Objects
	public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject go = new GameObject(name);
		// With a null parent the object sits at the scene root, so its local position is also its
		// world position.
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static Sprite NewSprite()
	{
		// Every sprite shares one 100 by 100 texture, made on the first call; at Unity's default
		// 100 pixels per unit with a centre pivot, each sprite is 1 by 1 unit around its position
		// before scaling.
		if (blankTexture == null) blankTexture = new Texture2D(100, 100);
		return Sprite.Create(blankTexture, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
	}

	public static SpriteRenderer SpriteObj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		SpriteRenderer sr = Obj(name, parent, x, y, z).AddComponent<SpriteRenderer>();
		sr.sprite = NewSprite();
		return sr;
	}

	public static TextMesh Text(string name, Transform parent, float x, float y, float z, string text)
	{
		TextMesh textMesh = Obj(name, parent, x, y, z).AddComponent<TextMesh>();
		textMesh.text = text;
		return textMesh;
	}

	public static Camera NewCamera(string name, float x, float y, float size)
	{
		Camera cam = Obj(name, null, x, y, -10).AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = size;
		return cam;
	}

	public static AudioClip Clip(string name)
	{
		// 4410 samples at 44100 Hz, mono, make a clip of 0.1 s.
		return AudioClip.Create(name, 4410, 1, 44100, false);
	}

	public static AudioSource Audio(GameObject go, AudioClip clip)
	{
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		return source;
	}

	/// <summary>
	/// Animation events, given as pairs of time and method name.
	/// </summary>
	public static void Events(GameObject go, params object[] timesAndNames)
	{
		Animation anim = go.AddComponent<Animation>();
		anim.events = new List<AnimationEvent>();
		// Entries are read in pairs, so (0.3f, "Coll", 0.4f, "DestroyCommand") makes two events;
		// each time must be a boxed float or the cast throws, and an odd count makes the i + 1
		// read go out of range.
		for (int i = 0; i < timesAndNames.Length; i += 2)
			anim.events.Add(new AnimationEvent { time = (float)timesAndNames[i], functionName = (string)timesAndNames[i + 1] });
	}

	public static TextAsset LoadTexts()
	{
		// The text is read from a manifest resource named Texts.txt in this assembly; if it is
		// missing, the stream is null and the StreamReader constructor throws.
		using (Stream stream = typeof(GameScenes).Assembly.GetManifestResourceStream("Texts.txt"))
		using (StreamReader reader = new StreamReader(stream))
			return new TextAsset(reader.ReadToEnd());
	}
	#endregion

	#region GUI elements (rects in percent of the screen, or of the parent)
	public static CustomGUIElement Element(CustomGUIType type, string name, float x, float y, float w, float h, string text, params CustomGUIElement[] children)
	{
		CustomGUIElement element = new CustomGUIElement();
		element.type = type;
		element.name = name;
		element.rect = new Rect(x, y, w, h);
		element.text = text;
		// Children are kept in the order given, in the chidren list.
		element.chidren.AddRange(children);
		return element;
	}

	public static CustomGUIElement Label(string name, float x, float y, float w, float h, string text)
	{
		return Element(CustomGUIType.label, name, x, y, w, h, text);
	}

	public static CustomGUIElement Button(string name, float x, float y, float w, float h, string text, string onMessage)
	{
		CustomGUIElement element = Element(CustomGUIType.button, name, x, y, w, h, text);
		element.OnMessage = onMessage;
		return element;
	}

	public static CustomGUIElement Toggle(string name, float x, float y, float w, float h, string text, string onMessage, int toggleGroup = 0, params CustomGUIElement[] children)
	{
		CustomGUIElement element = Element(CustomGUIType.toggle, name, x, y, w, h, text, children);
		element.OnMessage = onMessage;
		element.toggleGroup = toggleGroup;
		return element;
	}

	/// <summary>
	/// A full-screen holder that draws nothing itself (a background without texture).
	/// </summary>
	public static CustomGUIElement Group(string name, params CustomGUIElement[] children)
	{
		// The group spans 0..100 on both axes, so its children's percentages measure the same area
		// as the group's own parent.
		return Element(CustomGUIType.bgrTexture, name, 0, 0, 100, 100, string.Empty, children);
	}

	/// <summary>
	/// Elements[0] is the one root panel that ShowGUI and HideGUI slide.
	/// </summary>
	public static CustomGUIComposer Composer(GameObject go, GameObject eventHandler, params CustomGUIElement[] elements)
	{
		CustomGUIComposer gui = go.AddComponent<CustomGUIComposer>();
		// However many elements are passed, Elements holds exactly one entry, pnl_Root, with all
		// of them as its children.
		gui.Elements = new List<CustomGUIElement> { Group("pnl_Root", elements) };
		gui.GUIEventHandlerObject = eventHandler;
		return gui;
	}
	#endregion
}
