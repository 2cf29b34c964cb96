// Stand-in for the Unity engine: the Host that plays the engine's part (scenes, frames, lifecycle, input).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class DrawnControl
	{
		public string kind;
		public Rect rect;
		public string text;
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal double resumeAt;
		internal Coroutine waitFor;
		internal int frame;
		internal bool done;
	}

	public static class Host
	{
		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double at;
		}

		const float FrameTime = 0.02f;
		const double Epsilon = 1e-6;

		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly Dictionary<string, Func<Object>> resourceBuilds = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		// Scene objects in creation order; prefabs are not in it.
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<Action> pendingInput = new List<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<(Type, string), List<MethodInfo>> receivers = new Dictionary<(Type, string), List<MethodInfo>>();

		internal static int building, buildingResource;
		static int frame;
		static int pendingLevel = -1;

		internal static double time, realtime;
		static double fixedTime;
		internal static float deltaTime = FrameTime, timeScale = 1f;

		internal static Vector3 mousePosition;
		internal static bool mouseDown, mouseUp, keyDown;

		static List<DrawnControl> controls = new List<DrawnControl>();
		public static List<DrawnControl> Controls { get { return controls; } }
		public static bool QuitRequested { get; set; }

		public static string PlayerPrefsPath
		{
			get { return PlayerPrefs.path; }
			set { PlayerPrefs.path = value; PlayerPrefs.Load(); }
		}

		public static void RegisterScene(int index, Action build) { scenes[index] = build; }

		public static void RegisterResource(string name, Func<Object> build)
		{
			resourceBuilds[name] = build;
			resources.Remove(name);
		}

		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.transform.MakePrefab();
			return go;
		}

		internal static Object LoadResource(string name)
		{
			if (resources.TryGetValue(name, out Object cached)) return cached;
			if (!resourceBuilds.TryGetValue(name, out Func<Object> build)) return null;
			building++;
			buildingResource++;
			try { cached = build(); }
			finally { building--; buildingResource--; }
			resources[name] = cached;
			return cached;
		}

		public static void LoadScene(int index)
		{
			if (!scenes.TryGetValue(index, out Action build)) throw new ArgumentException("No scene " + index);
			DestroyScene();
			building++;
			try { build(); }
			finally { building--; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.activeInHierarchy) Wake(go);
		}

		internal static void RequestLevel(int index) { pendingLevel = index; }

		static void DestroyScene()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null) DestroyNow(go);
			foreach (GameObject go in objects.ToArray()) DestroyNow(go);
			invokes.Clear();
			routines.Clear();
			Physics.contacts.Clear();
			pendingLevel = -1;
		}

		public static void Reset()
		{
			DestroyScene();
			objects.Clear();
			resources.Clear();
			pendingInput.Clear();
			building = buildingResource = frame = 0;
			time = realtime = fixedTime = 0;
			deltaTime = FrameTime;
			timeScale = 1f;
			mousePosition = Vector3.zero;
			mouseDown = mouseUp = keyDown = false;
			AudioListener.volume = 1f;
			AudioListener.pause = false;
			QualitySettings.masterTextureLimit = 0;
			GUI.ResetAll();
			controls = new List<DrawnControl>();
			QuitRequested = false;
		}

		// Percent of the screen from the top left; takes effect in the next Step.
		public static void MouseDown(float x, float y) { pendingInput.Add(() => { MoveTo(x, y); mouseDown = true; }); }
		public static void MouseMove(float x, float y) { pendingInput.Add(() => MoveTo(x, y)); }
		public static void MouseUp(float x, float y) { pendingInput.Add(() => { MoveTo(x, y); mouseUp = true; }); }
		public static void Key() { pendingInput.Add(() => keyDown = true); }

		static void MoveTo(float x, float y)
		{
			mousePosition = new Vector3(x * Screen.width / 100f, (100f - y) * Screen.height / 100f, 0);
		}

		public static void Tap(float x, float y)
		{
			MouseDown(x, y);
			Step();
			MouseUp(x, y);
			Step();
		}

		public static void Run(float seconds)
		{
			for (double t = 0; t + Epsilon < seconds && !QuitRequested; t += FrameTime) Step();
		}

		public static List<string> Texts()
		{
			List<string> texts = new List<string>();
			foreach (GameObject go in objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (TextMesh t in go.GetComponents<TextMesh>())
						if (t.color.a > 0) texts.Add(t.text ?? "");
			return texts;
		}

		public static void Step()
		{
			frame++;
			foreach (Action a in pendingInput.ToArray()) a();
			pendingInput.Clear();
			realtime += FrameTime;
			// Each frame here advances by exactly 0.02 s, so outside FixedUpdate deltaTime is 0.02
			// times timeScale; in Unity it is the measured length of the frame.
			deltaTime = FrameTime * timeScale;
			time += deltaTime;

			// Invokes and coroutines resume here, before Start and Update; Unity resumes
			// yield-null and WaitForSeconds coroutines after Update.
			RunInvokes();
			RunCoroutines();
			foreach (Behaviour b in Live())
				if (!b.started) { b.started = true; Callback(b, "Start"); }
			// No LateUpdate is called in a frame here, unlike Unity, which calls it after all
			// Update calls.
			foreach (Behaviour b in Live())
				if (b.started) Callback(b, "Update");

			// FixedUpdate keeps its own 0.02 s step of scaled time, so it stops while timeScale is 0.
			fixedTime += deltaTime;
			// FixedUpdate and the physics step run after Update in this stub; Unity runs them
			// before Update within a frame.
			float frameDelta = deltaTime;
			while (fixedTime >= FrameTime - Epsilon)
			{
				fixedTime -= FrameTime;
				deltaTime = FrameTime;
				foreach (Behaviour b in Live())
					if (b.started) Callback(b, "FixedUpdate");
				Physics.Simulate(FrameTime);
			}
			deltaTime = frameDelta;

			RunGUI();
			if (pendingLevel >= 0) LoadScene(pendingLevel);
			mouseDown = mouseUp = keyDown = false;
		}

		// The scripts a frame calls now: enabled, awake, on an active scene object.
		static IEnumerable<Behaviour> Live()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is Behaviour b && !b.destroyed && b.awoken && b.enabled && go.activeInHierarchy) yield return b;
			}
		}

		static void RunGUI()
		{
			List<Behaviour> guis = new List<Behaviour>();
			foreach (Behaviour b in Live())
				if (b.started && Lookup(b.GetType(), "OnGUI") != null) guis.Add(b);
			controls = new List<DrawnControl>();
			GUI.BeginFrame(mouseUp, new Vector2(mousePosition.x, Screen.height - mousePosition.y));
			// Lower GUI.depth is in front and gets the click first; the depth a script set last frame counts.
			foreach (Behaviour b in guis.OrderBy(g => g.guiDepth).ToList())
			{
				if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
				GUI.ResetState();
				// OnGUI is called once per frame here; Unity calls it several times a frame, once
				// for each GUI event such as layout, repaint and input.
				Callback(b, "OnGUI");
				b.guiDepth = GUI.depth;
			}
		}

		internal static void AddControl(string kind, Rect rect, string text)
		{
			controls.Add(new DrawnControl { kind = kind, rect = rect, text = text });
		}

		internal static bool Live(GameObject go) { return !go.prefab && !go.destroyed && building == 0; }

		static MethodInfo Lookup(Type type, string name)
		{
			if (callbacks.TryGetValue((type, name), out MethodInfo m)) return m;
			foreach (MethodInfo candidate in Receivers(type, name))
				if (candidate.GetParameters().Length == 0) { m = candidate; break; }
			return callbacks[(type, name)] = m;
		}

		// Methods of that name, any access, the script's own class first, then its base classes.
		static List<MethodInfo> Receivers(Type type, string name)
		{
			if (receivers.TryGetValue((type, name), out List<MethodInfo> list)) return list;
			list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name) list.Add(m);
			return receivers[(type, name)] = list;
		}

		static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return null;
			}
		}

		static void Callback(Behaviour b, string name)
		{
			MethodInfo m = Lookup(b.GetType(), name);
			if (m != null) Call(b, m, null);
		}

		internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo none = null, one = null;
				foreach (MethodInfo m in Receivers(c.GetType(), name))
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && none == null) none = m;
					if (ps.Length == 1 && one == null && (value == null || ps[0].ParameterType.IsInstanceOfType(value))) one = m;
				}
				if (one != null && (value != null || none == null))
				{
					object arg = value ?? (one.GetParameters()[0].ParameterType.IsValueType ? Activator.CreateInstance(one.GetParameters()[0].ParameterType) : null);
					Call(c, one, new object[] { arg });
				}
				else if (none != null) Call(c, none, null);
				else continue;
				received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Console.Error.WriteLine("SendMessage " + name + " has no receiver!");
		}

		// Awake of each script on the object not yet awake, then OnEnable of each enabled one.
		internal static void Wake(GameObject go)
		{
			// Unity instead calls each script's OnEnable right after that script's own Awake,
			// before the next script wakes.
			foreach (Component c in go.components.ToArray())
				if (c is Behaviour b && !b.destroyed && !b.awoken && go.activeInHierarchy) { b.awoken = true; Callback(b, "Awake"); }
			foreach (Component c in go.components.ToArray())
				if (c is Behaviour b && !b.destroyed && b.awoken && b.enabled && go.activeInHierarchy) Enable(b);
		}

		internal static void Activate(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			root.transform.CollectActive(list);
			foreach (GameObject go in list)
				if (!go.destroyed && go.activeInHierarchy) Wake(go);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is Behaviour b)
				{
					Disable(b);
					if (b is MonoBehaviour mb) StopCoroutines(mb);
				}
		}

		internal static void Enable(Behaviour b)
		{
			if (b.onEnableCalled) return;
			b.onEnableCalled = true;
			Callback(b, "OnEnable");
		}

		internal static void Disable(Behaviour b)
		{
			if (!b.onEnableCalled) return;
			b.onEnableCalled = false;
			Callback(b, "OnDisable");
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (Component c in go.components.ToArray()) DestroyComponent(c, true);
				go.destroyed = true;
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				go.transform.SetParentRaw(null);
				go.transform.destroyed = true;
				objects.Remove(go);
			}
			else if (o is Component c) DestroyComponent(c, false);
			else o.destroyed = true;
		}

		static void DestroyComponent(Component c, bool withObject)
		{
			if (c is Transform && !withObject) return;
			if (c is Behaviour b && !c.go.prefab)
			{
				Disable(b);
				if (b.awoken) Callback(b, "OnDestroy");
				if (b is MonoBehaviour mb)
				{
					StopCoroutines(mb);
					CancelInvoke(mb, null);
				}
			}
			if (c is Transform) return;
			c.destroyed = true;
			c.go.components.Remove(c);
		}

		internal static void Quit()
		{
			QuitRequested = true;
			foreach (Behaviour b in Live()) Callback(b, "OnApplicationQuit");
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			invokes.Add(new Invocation { owner = owner, method = method, at = time + delay });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			List<Invocation> due = invokes.FindAll(i => i.at <= time + Epsilon);
			due.Sort((a, b) => a.at.CompareTo(b.at));
			foreach (Invocation i in due)
			{
				if (!invokes.Remove(i) || i.owner.destroyed) continue;
				MethodInfo m = Lookup(i.owner.GetType(), i.method);
				if (m != null) Call(i.owner, m, null);
				else Console.Error.WriteLine("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Console.Error.WriteLine("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			routines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in routines)
				if (co.owner == owner) co.done = true;
			routines.RemoveAll(co => co.owner == owner);
		}

		// Runs the coroutine to its next yield and notes what it waits for.
		static void Advance(Coroutine co)
		{
			co.frame = frame;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				more = false;
			}
			if (!more || co.done)
			{
				co.done = true;
				routines.Remove(co);
				return;
			}
			object current = co.routine.Current;
			co.resumeAt = current is WaitForSeconds w ? time + w.seconds : 0;
			co.waitFor = current as Coroutine;
			if (current is IEnumerator nested) co.waitFor = StartCoroutine(co.owner, nested);
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in routines.ToArray())
			{
				if (co.done || co.frame == frame) continue;
				if (co.waitFor != null && !co.waitFor.done) continue;
				if (time + Epsilon < co.resumeAt) continue;
				Advance(co);
			}
		}
	}
}
