// Stand-in for UnityEngine 2D colliders and Rigidbody2D: shapes placed by their transforms (offset, size, scale, rotation by TransformPoint).
using System;

namespace UnityEngine
{
	public partial class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal virtual Shape2D Shape() => null;
		internal bool Live => this != null && enabled && gameObject.activeInHierarchy;
		internal Vector2 World(Vector2 local) => transform.TransformPoint(new Vector3(local.x + offset.x, local.y + offset.y, 0f));
		public Bounds bounds
		{
			get
			{
				Shape2D s = Shape();
				if (s == null || s.edges.Count == 0)
					return new Bounds(transform.position, Vector3.zero);
				Vector2 min = s.edges[0].Item1, max = min;
				foreach (var (a, b) in s.edges)
					foreach (Vector2 p in new[] { a, b })
					{
						min = new Vector2(Math.Min(min.x, p.x - s.r), Math.Min(min.y, p.y - s.r));
						max = new Vector2(Math.Max(max.x, p.x + s.r), Math.Max(max.y, p.y + s.r));
					}
				return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, transform.position.z), new Vector3(max.x - min.x, max.y - min.y, 0f));
			}
		}
		/// <summary>
		/// Tests how the two shapes lie right now. Unity answers IsTouching from the contacts found
		/// at the last physics step.
		/// </summary>
		public bool IsTouching(Collider2D collider) => Live && collider != null && collider != this && collider.Live && Shape2D.Overlap(Shape(), collider.Shape());
		public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
		{
			int n = 0;
			if (!Live)
				return 0;
			Shape2D me = Shape();
			foreach (Collider2D c in Physics2D.LiveColliders())
				if (n < results.Length && c != this && contactFilter.Accepts(c) && Shape2D.Overlap(me, c.Shape()))
					results[n++] = c;
			return n;
		}
	}

	public partial class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);
		internal override Shape2D Shape()
		{
			float x = size.x * 0.5f, y = size.y * 0.5f;
			return Shape2D.Poly(new[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) });
		}
	}

	public partial class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override Shape2D Shape()
		{
			Vector3 s = transform.lossyScale;
			Vector2 c = World(Vector2.zero);
			return Shape2D.Round(c, c, radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
		}
	}

	public enum CapsuleDirection2D
	{
		Vertical, Horizontal
	}

	public partial class CapsuleCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(0.5f, 1f);
		public CapsuleDirection2D direction;
		internal override Shape2D Shape()
		{
			Vector3 s = transform.lossyScale;
			bool v = direction == CapsuleDirection2D.Vertical;
			float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
			float r = (v ? w : h) * 0.5f, half = Math.Max((v ? h : w) * 0.5f - r, 0f);
			Vector2 c = World(Vector2.zero), axis = (World(v ? Vector2.up : Vector2.right) - c).normalized;
			return Shape2D.Round(c - axis * half, c + axis * half, r);
		}
	}

	public partial class PolygonCollider2D : Collider2D
	{
		Vector2[][] paths = { new Vector2[0] };
		public Vector2[] points { get => GetPath(0); set => SetPath(0, value); }
		public Vector2[] GetPath(int index) => (Vector2[])(paths[index] ?? new Vector2[0]).Clone();
		public void SetPath(int index, Vector2[] points)
		{
			Vector2[][] p = (Vector2[][])paths.Clone();
			p[index] = (Vector2[])points.Clone();
			paths = p;
		}
		internal override Shape2D Shape() => Shape2D.Poly(Array.ConvertAll(paths, path => Array.ConvertAll(path ?? new Vector2[0], World)));
	}

	public enum RigidbodyType2D
	{
		Dynamic, Kinematic, Static
	}

	public partial class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType;
		public bool simulated = true;
		[NonSerialized] Vector2? pendingMove;
		public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
		public void MovePosition(Vector2 position) => pendingMove = position;
		internal void ApplyMove()
		{
			if (pendingMove.HasValue)
				position = pendingMove.Value;
			pendingMove = null;
		}
	}
}
