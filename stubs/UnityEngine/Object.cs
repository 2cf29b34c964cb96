// Stand-in for the Unity engine: objects, components, the transform hierarchy and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		internal string objName = "";
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation);
		}

		public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Host.objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (go is T g) return g;
				foreach (Component c in go.components)
					if (c is T t) return t;
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool prefab;
		internal bool active = true;
		public int layer;
		public string tag = "Untagged";

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			objName = name;
			transform = (Transform)AddRaw(typeof(Transform));
			// Whatever a resource build creates is a prefab part.
			if (Host.buildingResource > 0) prefab = true;
			else Host.objects.Add(this);
		}

		internal Component AddRaw(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.type) == null) AddComponent(req.type);
			Component c = AddRaw(type);
			if (Host.Live(this) && activeInHierarchy) Host.Wake(this);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T[] GetComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		// The object itself first, then its active children depth first; inactive ones are skipped, as in Unity.
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> list = new List<T>();
			CollectInChildren(list);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list) where T : Component
		{
			if (!activeInHierarchy) return;
			foreach (Component c in components)
				if (c is T t) list.Add(t);
			foreach (Transform child in transform.children)
				child.gameObject.CollectInChildren(list);
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool live = Host.Live(this);
			if (!value)
			{
				List<GameObject> wasActive = new List<GameObject>();
				if (live && activeInHierarchy) transform.CollectActive(wasActive);
				active = false;
				foreach (GameObject go in wasActive) Host.Deactivate(go);
			}
			else
			{
				active = true;
				if (live && activeInHierarchy) Host.Activate(this);
			}
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Host.SendMessage(this, methodName, value, options);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.objects)
				if (!go.destroyed && go.objName == name && go.activeInHierarchy) return go;
			return null;
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			go.SendMessage(methodName, value, options);
		}

		public Camera camera { get { return go.camera; } }
		public Renderer renderer { get { return go.renderer; } }
		public AudioSource audio { get { return go.audio; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public ParticleSystem particleSystem { get { return go.particleSystem; } }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		[NonSerialized] internal bool awoken, started, onEnableCalled;
		[NonSerialized] internal int guiDepth;

		// Turning a script off or on calls OnDisable / OnEnable; Awake is not affected.
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (!awoken || !Host.Live(go) || !go.activeInHierarchy) return;
				if (value) Host.Enable(this);
				else Host.Disable(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }
		public void CancelInvoke() { Host.CancelInvoke(this, null); }
		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Host.StopCoroutines(this); }
	}

	public enum Space { Self }

	public sealed class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		[NonSerialized] Transform parentT;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		// Like Unity's `transform.parent =`: the world position, rotation and scale are kept.
		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParentRaw(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
		}

		internal void SetParentRaw(Transform value)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = value;
			if (value == null) return;
			value.children.Add(this);
			// Parts hung under a prefab are prefab parts too.
			if (value.gameObject.prefab && !gameObject.prefab) MakePrefab();
		}

		internal void MakePrefab()
		{
			gameObject.prefab = true;
			Host.objects.Remove(gameObject);
			foreach (Transform child in children) child.MakePrefab();
		}

		internal void CollectActive(List<GameObject> list)
		{
			if (!gameObject.activeInHierarchy) return;
			list.Add(gameObject);
			foreach (Transform child in children) child.CollectActive(list);
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Transform root { get { return parentT == null ? this : parentT.root; } }
		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity
		/// throws its own UnityException.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentT == null ? p : parentT.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentT == null ? point : parentT.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(Div(p.x, localScale.x), Div(p.y, localScale.y), Div(p.z, localScale.z));
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 forward = worldPosition - position;
			if (forward.sqrMagnitude > 0) rotation = Quaternion.LookRotation(forward, worldUp);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
		}
	}

	// Instantiate's copy, close to Unity's serializer: components field by field, references into the
	// copied tree remapped, [Serializable] classes, structs, arrays and lists copied deeply.
	static class Cloner
	{
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();
		static readonly object Skip = new object();

		internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object clone = (Object)New(original.GetType());
				map[original] = clone;
				CopyFields(original, clone, typeof(Object), map);
				clone.name = original.name + "(Clone)";
				return clone;
			}
			GameObject copy = CloneTree(src, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, typeof(Component), map);
			copy.name = src.name + "(Clone)";
			if (placed)
			{
				copy.transform.position = position;
				copy.transform.rotation = rotation;
			}
			else if (src.transform.parent != null)
			{
				copy.transform.position = src.transform.position;
				copy.transform.rotation = src.transform.rotation;
			}
			if (Host.Live(copy) && copy.activeInHierarchy) Host.Activate(copy);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			go.layer = src.layer;
			go.tag = src.tag;
			go.active = src.active;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
				if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());
			foreach (Transform child in src.transform.children)
				CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
			return go;
		}

		static object New(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		static List<FieldInfo> Fields(Type t, Type stop)
		{
			if (fieldCache.TryGetValue(t, out List<FieldInfo> list)) return list;
			list = new List<FieldInfo>();
			for (Type k = t; k != null && k != stop && k != typeof(object); k = k.BaseType)
				foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
			fieldCache[t] = list;
			return list;
		}

		static bool IsPlain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum) return true;
			if (!t.IsValueType) return false;
			if (plainCache.TryGetValue(t, out bool plain)) return plain;
			plain = true;
			foreach (FieldInfo f in Fields(t, null)) plain &= IsPlain(f.FieldType);
			return plainCache[t] = plain;
		}

		static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType(), stop))
			{
				object v = Copy(f.GetValue(src), map);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		static object CopyOrKeep(object v, Dictionary<object, object> map)
		{
			object c = Copy(v, map);
			return c == Skip ? v : c;
		}

		static object Copy(object v, Dictionary<object, object> map)
		{
			// A null field stays null in the clone; Unity's serializer would put a new, empty
			// instance of a [Serializable] class there.
			if (v == null) return null;
			Type t = v.GetType();
			if (IsPlain(t) || v is string) return v;
			if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (t.IsValueType)
			{
				CopyFields(v, v, null, map);
				return v;
			}
			// Every copied array, list or class is recorded in the map, so a reference reached
			// twice within one clone stays shared and cycles end; Unity's serializer instead gives
			// each field its own copy of a plain [Serializable] object.
			if (map.TryGetValue(v, out object seen)) return seen;
			if (v is Array array)
			{
				Array c = Array.CreateInstance(t.GetElementType(), array.Length);
				map[v] = c;
				for (int i = 0; i < array.Length; i++) c.SetValue(CopyOrKeep(array.GetValue(i), map), i);
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList c = (IList)Activator.CreateInstance(t);
				map[v] = c;
				foreach (object e in (IList)v) c.Add(CopyOrKeep(e, map));
				return c;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object c = New(t);
				map[v] = c;
				CopyFields(v, c, null, map);
				return c;
			}
			// Other collections (dictionaries, sets) get a shallow copy; anything else keeps the
			// value the new object's constructor gave it.
			if (v is IEnumerable)
			{
				// Unity's serializer does not copy dictionaries or sets at all, so there the clone
				// keeps the collection from its constructor or field initializer instead of this
				// shallow copy.
				try
				{
					object c = Activator.CreateInstance(t, v);
					map[v] = c;
					return c;
				}
				catch (Exception) { }
			}
			return Skip;
		}
	}
}
