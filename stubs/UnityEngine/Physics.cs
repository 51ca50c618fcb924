// Stand-in for the Unity engine (Collider, BoxCollider, Rigidbody, Physics, RaycastHit, Collision): plain, written from the game's calls.
// Colliders are axis-aligned boxes (center/size scaled, rotation ignored). A Rigidbody's velocity moves its object each
// fixed step; no gravity, no pushing apart. Trigger and collision messages follow the pairs that start/stop overlapping.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal struct Bounds
	{
		public Vector3 min, max;
		public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
		public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		internal bool Active => enabled && !FDestroyed && gameObject.Live;
		internal Rigidbody Body => gameObject.GetComponentInParent<Rigidbody>();
		internal virtual Bounds Box => new Bounds { min = transform.position, max = transform.position };
		internal override void OnAdded() => Physics.Colliders.Add(this);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Bounds Box {
			get {
				Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
				s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
				return new Bounds { min = c - s, max = c + s };
			}
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		internal override void OnAdded() => Physics.Bodies.Add(this);
	}

	public class Collision
	{
		public Collider collider;
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		// The attached Rigidbody's object if any, else the collider's.
		public Transform transform { get { if(collider == null) return null; var rb = collider.Body; return rb != null ? rb.transform : collider.transform; } }
	}

	public static class Physics
	{
		internal static List<Collider> Colliders = new List<Collider>();
		internal static List<Rigidbody> Bodies = new List<Rigidbody>();
		static HashSet<(Collider, Collider)> FContacts = new HashSet<(Collider, Collider)>();

		// Hits triggers too; a collider holding the origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			Vector3 d = direction.normalized;
			if(d.sqrMagnitude == 0) return false;
			float best = maxDistance;
			bool hit = false;
			Prune();
			foreach(var c in Colliders) {
				if(!c.Active) continue;
				Bounds b = c.Box;
				if(b.Contains(origin)) continue;
				// Slab test.
				float tmin = 0, tmax = best;
				int axis = -1;
				bool miss = false;
				for(int i = 0; i < 3 && !miss; i++) {
					float o = origin[i], di = d[i], lo = b.min[i], hi = b.max[i];
					if(Math.Abs(di) < 1e-9f) { if(o < lo || o > hi) miss = true; continue; }
					float t1 = (lo - o) / di, t2 = (hi - o) / di;
					if(t1 > t2) (t1, t2) = (t2, t1);
					if(t1 > tmin) { tmin = t1; axis = i; }
					if(t2 < tmax) tmax = t2;
					if(tmin > tmax) miss = true;
				}
				if(miss || axis < 0 || tmin > best) continue;
				best = tmin;
				hit = true;
				Vector3 n = Vector3.zero;
				n[axis] = d[axis] > 0 ? -1 : 1;
				hitInfo = new RaycastHit { point = origin + d * tmin, normal = n, distance = tmin, collider = c };
			}
			return hit;
		}

		static void Prune() {
			Colliders.RemoveAll(c => c.FDestroyed);
			Bodies.RemoveAll(b => b.FDestroyed);
		}

		// One fixed step: move bodies, then send trigger/collision messages for pairs that start, stay or stop overlapping:
		// a trigger with a collider that has a Rigidbody, or two solid colliders that both have one.
		internal static void Step(float dt) {
			Prune();
			foreach(var rb in Bodies.ToArray())
				if(rb.gameObject.Live) rb.transform.position += rb.velocity * dt;
			var live = new List<(Collider c, Bounds b, Rigidbody rb)>();
			foreach(var c in Colliders) if(c.Active) live.Add((c, c.Box, c.Body));
			var now = new HashSet<(Collider, Collider)>();
			for(int i = 0; i < live.Count; i++)
				for(int j = i + 1; j < live.Count; j++) {
					var a = live[i]; var b = live[j];
					if(a.rb == null && b.rb == null) continue;
					if(a.rb != null && a.rb == b.rb) continue;
					bool trigger = a.c.isTrigger || b.c.isTrigger;
					if(!trigger && (a.rb == null || b.rb == null)) continue;
					if(!a.b.Intersects(b.b)) continue;
					now.Add(a.c.GetInstanceID() < b.c.GetInstanceID() ? (a.c, b.c) : (b.c, a.c));
				}
			foreach(var p in now) Pair(p.Item1, p.Item2, FContacts.Contains(p) ? "Stay" : "Enter");
			foreach(var p in FContacts)
				if(!now.Contains(p) && p.Item1.Active && p.Item2.Active) Pair(p.Item1, p.Item2, "Exit");
			FContacts = now;
		}

		static void Pair(Collider a, Collider b, string phase) {
			bool trigger = a.isTrigger || b.isTrigger;
			Send(a, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)b : new Collision { collider = b });
			Send(b, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)a : new Collision { collider = a });
		}

		// To the collider's object and to its Rigidbody's object, as Unity does.
		static void Send(Collider self, string message, object arg) {
			Engine.Send(self.gameObject, message, arg);
			var rb = self.Body;
			if(rb != null && rb.gameObject != self.gameObject) Engine.Send(rb.gameObject, message, arg);
		}
	}
}
