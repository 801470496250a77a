// Stands in for the engine's 2D physics: collider shapes (polygon, box, circle) placed by their object's transform.
using System;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody2D body = t.GetComponent<Rigidbody2D>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Physics2D.Extent(WorldPoints(), WorldRadius(), out Vector2 min, out Vector2 max);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public bool OverlapPoint(Vector2 point) => Physics2D.Distance(WorldPoints(), point) <= WorldRadius();

		// The shape in world space: a polygon's corners, or a circle's centre with WorldRadius.
		internal abstract Vector2[] WorldPoints();

		internal virtual float WorldRadius() => 0f;

		protected Vector2 World(Vector2 local) => transform.TransformPoint(offset + local);
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = new Vector2[0];

		internal override Vector2[] WorldPoints() => Array.ConvertAll(points, World);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override Vector2[] WorldPoints()
		{
			Vector2 h = size * 0.5f;
			return new[] { World(-h), World(new Vector2(h.x, -h.y)), World(h), World(new Vector2(-h.x, h.y)) };
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override Vector2[] WorldPoints() => new[] { World(Vector2.zero) };

		internal override float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
		}
	}
}
