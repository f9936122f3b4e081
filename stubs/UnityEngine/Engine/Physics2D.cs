// Stand-in for UnityEngine Physics2D queries (raycasts, overlaps) over the live 2D colliders, plus Physics (3D: gravity, no colliders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics2D
	{
		public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public static bool queriesStartInColliders = true, queriesHitTriggers = true;

		internal static List<Collider2D> LiveColliders()
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
				if (c.Live)
					list.Add(c);
			return list;
		}

		internal static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

		static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, Func<Collider2D, bool> accept)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Vector2 d = direction.normalized;
			foreach (Collider2D c in LiveColliders())
			{
				Shape2D s = c.Shape();
				if (s == null || !accept(c))
					continue;
				if (s.Contains(origin))
				{
					if (queriesStartInColliders)
						hits.Add(new RaycastHit2D(c, origin, -d, 0f, 0f));
				}
				else if (s.Ray(origin, d, out float t, out Vector2 n) && t <= distance)
					hits.Add(new RaycastHit2D(c, origin + d * t, n, t, float.IsInfinity(distance) ? 0f : t / distance));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = Cast(origin, direction, distance, c => InMask(c, layerMask) && (queriesHitTriggers || !c.isTrigger));
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
		{
			List<RaycastHit2D> hits = Cast(origin, direction, distance, contactFilter.Accepts);
			int n = Math.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}

		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Vector3 o = ray.origin, d = ray.direction;
			foreach (Collider2D c in LiveColliders())
			{
				if (Math.Abs(d.z) < 1e-6f || !InMask(c, layerMask) || (!queriesHitTriggers && c.isTrigger))
					continue;
				float t = (c.transform.position.z - o.z) / d.z;
				Vector3 p = o + d * t;
				if (t >= 0f && t <= distance && c.Shape() is Shape2D s && s.Contains(p))
					hits.Add(new RaycastHit2D(c, p, -(Vector2)d, t, float.IsInfinity(distance) ? 0f : t / distance));
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}

	public partial struct RaycastHit2D
	{
		public Collider2D collider { get; private set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
		{
			this.collider = collider;
			this.point = point;
			this.normal = normal;
			this.distance = distance;
			this.fraction = fraction;
		}
	}

	public partial struct ContactFilter2D
	{
		public bool useTriggers, useLayerMask;
		public LayerMask layerMask;
		internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || Physics2D.InMask(c, layerMask.value));
	}

	public static partial class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		/// <summary>
		/// Always returns 0 and never fills results. Unity casts the ray against the 3D colliders
		/// and writes the hits into results.
		/// </summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5) => 0;
	}

	public partial struct RaycastHit
	{
	}

	internal sealed class Shape2D
	{
		internal readonly List<(Vector2, Vector2)> edges = new List<(Vector2, Vector2)>();
		internal float r;
		bool round;
		const float Eps = 1e-5f;

		internal static Shape2D Poly(params Vector2[][] loops)
		{
			Shape2D s = new Shape2D();
			foreach (Vector2[] l in loops)
				for (int i = 0; i < l.Length; i++)
					s.edges.Add((l[i], l[(i + 1) % l.Length]));
			return s;
		}

		internal static Shape2D Round(Vector2 a, Vector2 b, float r)
		{
			Shape2D s = new Shape2D { r = r, round = true };
			s.edges.Add((a, b));
			return s;
		}

		static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

		static float PointSeg(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float l = Vector2.Dot(ab, ab), t = l > 0f ? Math.Clamp(Vector2.Dot(p - a, ab) / l, 0f, 1f) : 0f;
			return (p - (a + ab * t)).magnitude;
		}

		static float SegSeg(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
			if (d1 * d2 < 0f && d3 * d4 < 0f)
				return 0f;
			return Math.Min(Math.Min(PointSeg(a, c, d), PointSeg(b, c, d)), Math.Min(PointSeg(c, a, b), PointSeg(d, a, b)));
		}

		internal bool Contains(Vector2 p)
		{
			if (round)
				return PointSeg(p, edges[0].Item1, edges[0].Item2) <= r + Eps;
			bool inside = false;
			foreach (var (u, v) in edges)
			{
				if (PointSeg(p, u, v) <= Eps)
					return true;
				if ((u.y > p.y) != (v.y > p.y) && p.x < (v.x - u.x) * (p.y - u.y) / (v.y - u.y) + u.x)
					inside = !inside;
			}
			return inside;
		}

		internal static bool Overlap(Shape2D a, Shape2D b)
		{
			if (a == null || b == null || a.edges.Count == 0 || b.edges.Count == 0)
				return false;
			foreach (var (p, q) in a.edges)
				foreach (var (u, v) in b.edges)
					if (SegSeg(p, q, u, v) <= a.r + b.r + Eps)
						return true;
			return a.Contains(b.edges[0].Item1) || b.Contains(a.edges[0].Item1);
		}

		internal bool Ray(Vector2 o, Vector2 d, out float best, out Vector2 normal)
		{
			best = float.PositiveInfinity;
			normal = Vector2.zero;
			List<(Vector2, Vector2)> sides = edges;
			if (round)
			{
				Vector2 a = edges[0].Item1, b = edges[0].Item2, n = b - a;
				n = new Vector2(-n.y, n.x).normalized * r;
				sides = n == Vector2.zero ? new List<(Vector2, Vector2)>() : new List<(Vector2, Vector2)> { (a + n, b + n), (a - n, b - n) };
				foreach (Vector2 c in new[] { a, b })
				{
					Vector2 m = o - c;
					float bq = Vector2.Dot(m, d), disc = bq * bq - (Vector2.Dot(m, m) - r * r);
					float t = disc >= 0f ? -bq - (float)Math.Sqrt(disc) : -1f;
					if (t >= 0f && t < best)
					{
						best = t;
						normal = (o + d * t - c).normalized;
					}
				}
			}
			foreach (var (u, v) in sides)
			{
				Vector2 e = v - u, w = u - o;
				float den = Cross(d, e);
				if (Math.Abs(den) < 1e-9f)
					continue;
				float t = Cross(w, e) / den, s = Cross(w, d) / den;
				if (t >= 0f && s >= 0f && s <= 1f && t < best)
				{
					best = t;
					normal = new Vector2(e.y, -e.x).normalized;
					if (Vector2.Dot(normal, d) > 0f)
						normal = -normal;
				}
			}
			return !float.IsPositiveInfinity(best);
		}
	}
}
