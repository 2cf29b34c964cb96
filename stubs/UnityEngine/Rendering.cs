// Stand-in for the Unity engine: camera, renderers, sprites, materials, text, particles and animation events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// Only orthographic projection is modelled.
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Host.objects)
				{
					if (go.destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera cam = go.GetComponent<Camera>();
					if (cam != null && cam.enabled) return cam;
				}
				return null;
			}
		}

		float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

		// z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(Screen.width / 2f + v.x * PixelsPerUnit, Screen.height / 2f + v.y * PixelsPerUnit, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 v = new Vector3((position.x - Screen.width / 2f) / PixelsPerUnit, (position.y - Screen.height / 2f) / PixelsPerUnit, position.z);
			return transform.position + transform.rotation * v;
		}
	}

	public class Renderer : Component
	{
		public int sortingLayerID;
		public int sortingOrder;
		Material shared;
		[NonSerialized] bool ownMaterial;

		// Each renderer gets its own instance the first time its material is asked for.
		public Material material
		{
			get
			{
				if (!ownMaterial)
				{
					shared = shared == null ? new Material("Default") : new Material(shared);
					ownMaterial = true;
				}
				return shared;
			}
			set
			{
				shared = value;
				ownMaterial = true;
			}
		}

		// Centred on the object; its size is the object's scale unless the renderer has art of its own.
		public Bounds bounds { get { return new Bounds(transform.position, Collider.Abs(Vector3.Scale(Size(), transform.lossyScale))); } }

		internal virtual Vector3 Size() { return Vector3.one; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override Vector3 Size()
		{
			return sprite == null ? base.Size() : new Vector3(sprite.rect.width / 100f, sprite.rect.height / 100f, 0);
		}
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	// Art is blank: a sprite keeps only its pixel rect (renderer bounds are taken centred).
	public class Sprite : Object
	{
		public Rect rect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { rect = rect };
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material(string contents) { objName = contents; }

		public Material(Material source)
		{
			objName = source.objName;
			color = source.color;
			floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float v) ? v : 0f; }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class ParticleSystem : Component
	{
		public float duration = 1f;
		public float startLifetime = 5f;
	}

	[Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName = "";
	}

	// Plays no animation; each time its object is enabled it sends its events by SendMessage as their
	// (scaled) times come.
	public class Animation : Behaviour
	{
		public List<AnimationEvent> events = new List<AnimationEvent>();
		[NonSerialized] float startTime;
		[NonSerialized] List<AnimationEvent> pending = new List<AnimationEvent>();

		void OnEnable()
		{
			startTime = Time.time;
			pending = events.OrderBy(e => e.time).ToList();
		}

		void Update()
		{
			while (pending.Count > 0 && Time.time - startTime >= pending[0].time - 1e-5f && enabled && go.activeInHierarchy)
			{
				AnimationEvent e = pending[0];
				pending.RemoveAt(0);
				go.SendMessage(e.functionName);
			}
		}
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
