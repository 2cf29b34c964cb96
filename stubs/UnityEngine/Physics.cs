// Stand-in for the Unity engine: plain box physics (rigidbodies, triggers, overlap and 2D point queries).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Every overlap counts as a trigger contact, whether isTrigger is set or not.
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal bool Active { get { return enabled && !destroyed && Host.Live(go) && go.activeInHierarchy; } }

		// A plain collider is a unit box scaled with the object.
		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Abs(transform.lossyScale));
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds WorldBounds()
		{
			Vector3 scale = transform.lossyScale;
			return new Bounds(transform.position + Vector3.Scale(center, scale), Abs(Vector3.Scale(size, scale)));
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
	}

	public class Collider2D : Component
	{
		public bool enabled = true;

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Collider.Abs(transform.lossyScale));
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);

		internal override Bounds WorldBounds()
		{
			Vector3 scale = transform.lossyScale;
			return new Bounds(transform.position, Collider.Abs(Vector3.Scale(size, scale)));
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
	}

	public static class LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			if (layerName == "Enemies") return 8;
			if (layerName == "Bullets_Explosions") return 9;
			return -1;
		}
	}

	public static class Physics
	{
		// Pairs (moving collider, other collider) that overlapped at the last step.
		internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

		static List<T> Active<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (GameObject go in Host.objects)
				if (!go.destroyed && go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
			return list;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
		}

		// Moves each non-kinematic rigidbody, then sends OnTriggerEnter to its object for every collider
		// on another layer that its own colliders have just started to overlap.
		internal static void Simulate(float dt)
		{
			contacts.RemoveWhere(p => !p.Item1.Active || !p.Item2.Active);
			List<Collider> colliders = Active<Collider>().FindAll(c => c.enabled);
			foreach (Rigidbody body in Active<Rigidbody>())
			{
				if (body.destroyed || !body.go.activeInHierarchy) continue;
				if (!body.isKinematic) body.transform.position += body.velocity * dt;
				foreach (Collider own in body.GetComponents<Collider>())
				{
					foreach (Collider other in colliders)
					{
						if (!own.Active) break;
						if (other.go == own.go || other.go.layer == own.go.layer || !other.Active) continue;
						if (Overlap(own.WorldBounds(), other.WorldBounds()))
						{
							if (contacts.Add((own, other))) body.go.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
						}
						else contacts.Remove((own, other));
					}
				}
			}
			// A trigger that turned its object off ends its contacts now, so a reuse at the same spot enters anew.
			contacts.RemoveWhere(p => !p.Item1.Active || !p.Item2.Active);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Active<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.go.layer)) == 0) continue;
				Bounds b = c.WorldBounds();
				Vector3 lo = b.min, hi = b.max;
				Vector3 closest = new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
				if ((closest - position).sqrMagnitude <= radius * radius) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public static class Physics2D
	{
		// The scripts cast with a zero direction: the hit is the enabled 2D box holding the point.
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			foreach (GameObject go in Host.objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Collider2D c in go.GetComponents<Collider2D>())
				{
					Bounds b = c.WorldBounds();
					if (c.enabled && origin.x >= b.min.x && origin.x <= b.max.x && origin.y >= b.min.y && origin.y <= b.max.y)
						return new RaycastHit2D { collider = c };
				}
			}
			return new RaycastHit2D();
		}
	}
}
