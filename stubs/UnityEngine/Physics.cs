// Stand-in for Unity's engine (UnityEngine): box colliders, trigger enters from their overlap, raycasts from a camera
// whose screen points are world points (z toward the scene).
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider : Behaviour {
		internal virtual bool bounds(out Vector3 min, out Vector3 max) { min = max = Vector3.zero; return false; }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override bool bounds(out Vector3 min, out Vector3 max) {
			Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(transform.lossyScale, size) / 2;
			s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
			min = c - s;
			max = c + s;
			return true;
		}
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit {
		public Collider collider;
		public float distance;
	}

	public class Camera : Behaviour {
		public static Camera main { get; } = new Camera();
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -1000), Vector3.forward); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 WorldToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
	}

	public static class Physics {
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static List<Collider> colliders() {
			List<Collider> found = new List<Collider>();
			foreach (GameObject go in Player.live.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components) if (c is Collider col && col.enabled && !col.destroyed) found.Add(col);
			return found;
		}

		/// <summary>The nearest enabled collider along a ray that runs along z.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit) {
			// Unlike Unity, the ray's direction is ignored and there is no maximum distance.
			hit = new RaycastHit { distance = float.MaxValue };
			foreach (Collider c in colliders()) {
				Vector3 min, max;
				if (!c.bounds(out min, out max) || ray.origin.x < min.x || ray.origin.x > max.x || ray.origin.y < min.y || ray.origin.y > max.y) continue;
				float distance = min.z - ray.origin.z;
				if (distance < hit.distance) hit = new RaycastHit { collider = c, distance = distance };
			}
			return hit.collider != null;
		}

		/// <summary>OnTriggerEnter to both sides of each pair whose overlap begins, or that is enabled while overlapping.</summary>
		internal static void step() {
			// Every pair of enabled, overlapping colliders raises OnTriggerEnter here. Unity needs
			// isTrigger on one of them and a Rigidbody, and also sends OnTriggerStay and
			// OnTriggerExit, which this stub never does.
			List<Collider> all = colliders();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
					if (overlap(all[i], all[j])) {
						now.Add((all[i], all[j]));
						if (!touching.Contains((all[i], all[j]))) entered.Add((all[i], all[j]));
					}
			touching = now;
			foreach ((Collider a, Collider b) in entered) {
				a.gameObject.SendMessage("OnTriggerEnter", b);
				b.gameObject.SendMessage("OnTriggerEnter", a);
			}
		}

		static bool overlap(Collider a, Collider b) {
			Vector3 amin, amax, bmin, bmax;
			return a.bounds(out amin, out amax) && b.bounds(out bmin, out bmax) && amin.x < bmax.x && bmin.x < amax.x
				&& amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
		}

		internal static void reset() { touching.Clear(); }
	}
}
