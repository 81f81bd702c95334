// Stand-in for the game engine's physics API: box colliders as world axis-aligned boxes, triggers,
// raycasts, a gravity-only Rigidbody that rests on solid boxes, and layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		internal virtual bool Solid => true;   // takes part in physics at all
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		// The box's eight corners through the full transform, enclosed in a world axis-aligned box.
		public override Bounds bounds
		{
			get
			{
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				Vector3 h = size * 0.5f;
				for (int i = 0; i < 8; i++)
				{
					var local = new Vector3(center.x + ((i & 1) == 0 ? -h.x : h.x), center.y + ((i & 2) == 0 ? -h.y : h.y), center.z + ((i & 4) == 0 ? -h.z : h.z));
					Vector3 p = transform.TransformPoint(local);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	// Kept only for its mesh; it takes no part in triggers, resting or raycasts.
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override bool Solid => false;
	}

	public class Rigidbody : Component
	{
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		internal float vy;
	}

	public struct LayerMask
	{
		public int value { get; set; }
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
		public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] ?? "" : "";
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		const float Gravity = 9.81f;
		// A body snaps up onto a top this far above its bottom (it may have sunk a little).
		const float StepUp = 0.2f;
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// Enabled colliders on live, active objects.
		static List<Collider> Live()
		{
			var list = new List<Collider>();
			foreach (GameObject go in EngineHost.ActiveObjects())
				foreach (Component c in go.components)
					if (c is Collider col && col.enabled && col.Solid) list.Add(col);
			return list;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = direction.normalized;
			if (d == Vector3.zero) return false;
			foreach (Collider c in Live())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t = Slab(c.bounds, origin, d);
				if (t >= 0 && t <= maxDistance) return true;
			}
			return false;
		}

		// Distance at which the ray enters the box, or -1 (also when it starts inside, as in the engine).
		static float Slab(Bounds b, Vector3 o, Vector3 d)
		{
			float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { b.min.x, b.min.y, b.min.z }, maxs = { b.max.x, b.max.y, b.max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f)
				{
					if (os[i] < mins[i] || os[i] > maxs[i]) return -1;
					continue;
				}
				float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
				tin = Math.Max(tin, Math.Min(t1, t2));
				tout = Math.Min(tout, Math.Max(t1, t2));
			}
			return tin <= tout && tin >= 0 ? tin : -1;
		}

		// One physics step: gravity and resting for bodies, then OnTriggerEnter for new overlaps.
		internal static void Step()
		{
			float dt = Time.deltaTime;
			List<Collider> live = Live();
			if (dt > 0)
				foreach (GameObject go in EngineHost.ActiveObjects())
				{
					Rigidbody rb = go.GetComponent<Rigidbody>();
					if (rb != null) Fall(rb, live, dt);
				}

			var now = new HashSet<(Collider, Collider)>();
			var events = new List<(Collider, Collider)>();
			var bounds = new Dictionary<Collider, Bounds>();
			var bodies = new Dictionary<Collider, Rigidbody>();
			foreach (Collider c in live) { bounds[c] = c.bounds; bodies[c] = c.attachedRigidbody; }
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					Rigidbody ra = bodies[a], rbb = bodies[b];
					if ((ra == null && rbb == null) || (ra != null && ReferenceEquals(ra, rbb))) continue;
					if (!bounds[a].Intersects(bounds[b])) continue;
					now.Add((a, b));
					if (!touching.Contains((a, b))) events.Add((a, b));
				}
			touching = now;
			foreach (var (a, b) in events)
			{
				SendTrigger(a, b);
				SendTrigger(b, a);
			}
		}

		// To the collider's object and to its Rigidbody's object when that is an ancestor.
		static void SendTrigger(Collider self, Collider other)
		{
			if (self.destroyed || other.destroyed) return;
			Rigidbody rb = self.attachedRigidbody;
			Send(self.gameObject, other);
			if (rb != null && !ReferenceEquals(rb.gameObject, self.gameObject)) Send(rb.gameObject, other);
		}

		static void Send(GameObject go, Collider other)
		{
			if (go.destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour b && b.awakened && !b.destroyed) Engine.Send(b, "OnTriggerEnter", other);
		}

		// Rests on the highest solid top straight below the body's centre within reach, else falls.
		static void Fall(Rigidbody rb, List<Collider> live, float dt)
		{
			if (!rb.useGravity || rb.isKinematic) { rb.vy = 0; return; }
			Transform t = rb.transform;
			Collider own = null;
			foreach (Component c in rb.gameObject.components)
				if (c is Collider col && col.enabled && col.Solid && (own == null || (own.isTrigger && !col.isTrigger))) own = col;
			Bounds body = own != null ? own.bounds : new Bounds(t.position, Vector3.zero);
			float bottom = body.min.y;
			Vector3 centre = body.center;
			float vy = rb.vy - Gravity * dt;
			float drop = vy < 0 ? -vy * dt : 0;
			float best = float.NegativeInfinity;
			foreach (Collider c in live)
			{
				if (c.isTrigger || c.transform.IsChildOf(t)) continue;
				Bounds b = c.bounds;
				if (centre.x < b.min.x || centre.x > b.max.x || centre.z < b.min.z || centre.z > b.max.z) continue;
				float top = b.max.y;
				if (top <= bottom + StepUp && top >= bottom - drop - 1e-4f && top > best) best = top;
			}
			if (best > float.NegativeInfinity)
			{
				rb.vy = 0;
				if (best != bottom) t.position += new Vector3(0, best - bottom, 0);
			}
			else
			{
				rb.vy = vy;
				t.position += new Vector3(0, vy * dt, 0);
			}
		}
	}
}
