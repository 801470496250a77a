// Stands in for the engine's 2D physics: ray/circle queries, layer masks and the per-step simulation with trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "Projectile" };

		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };

		public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Vector2 normal;
		public float distance;
		public float fraction;

		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		class Shape
		{
			public Collider2D collider;
			public Rigidbody2D body;
			public Vector2[] points;
			public float radius;
			public Vector2 min, max;
		}

		static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

		/// <summary>
		/// Only moves bodies and sends trigger messages: unlike Unity, colliders that are not
		/// triggers never push each other apart, and no OnCollision messages are sent.
		/// </summary>
		internal static void Simulate(float dt)
		{
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
			{
				body.Step(dt);
			}
			List<Shape> shapes = Shapes(~0);
			foreach (Shape s in shapes)
			{
				s.body = s.collider.attachedRigidbody;
			}
			var touching = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < shapes.Count; i++)
			{
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					// Trigger messages need a trigger on one side and a body on at least one; colliders of one body never meet.
					if (!(a.collider.isTrigger || b.collider.isTrigger) || a.body == b.body
						|| a.min.x > b.max.x || b.min.x > a.max.x || a.min.y > b.max.y || b.min.y > a.max.y
						|| !Overlap(a, b))
					{
						continue;
					}
					var pair = (a.collider, b.collider);
					touching.Add(pair);
					Send(Touches(s_touching, pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D", a.collider, b.collider);
				}
			}
			foreach (var pair in s_touching)
			{
				if (!Touches(touching, pair))
				{
					Send("OnTriggerExit2D", pair.Item1, pair.Item2);
				}
			}
			s_touching = touching;
		}

		static bool Touches(HashSet<(Collider2D, Collider2D)> set, (Collider2D a, Collider2D b) pair) => set.Contains(pair) || set.Contains((pair.b, pair.a));

		static void Send(string message, Collider2D a, Collider2D b)
		{
			if (a)
			{
				EngineLoop.SendMessage(a.gameObject, message, b);
			}
			if (b)
			{
				EngineLoop.SendMessage(b.gameObject, message, a);
			}
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => First(Cast(origin, 0f, direction, distance, layerMask));

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Cast(origin, 0f, direction, distance, layerMask);

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) => First(Cast(origin, radius, direction, distance, layerMask));

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) => Cast(origin, radius, direction, distance, layerMask);

		// The ray comes from the camera along its view, so it meets what lies under its start point.
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray) => Cast(ray.origin, 0f, Vector2.zero, float.PositiveInfinity, DefaultRaycastLayers);

		static RaycastHit2D First(RaycastHit2D[] hits) => hits.Length > 0 ? hits[0] : new RaycastHit2D();

		static List<Shape> Shapes(int layerMask)
		{
			var shapes = new List<Shape>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0)
				{
					var s = new Shape { collider = c, points = c.WorldPoints(), radius = c.WorldRadius() };
					Extent(s.points, s.radius, out s.min, out s.max);
					shapes.Add(s);
				}
			}
			return shapes;
		}

		internal static void Extent(Vector2[] points, float radius, out Vector2 min, out Vector2 max)
		{
			min = new Vector2(float.MaxValue, float.MaxValue);
			max = -min;
			foreach (Vector2 p in points)
			{
				min = new Vector2(Math.Min(min.x, p.x - radius), Math.Min(min.y, p.y - radius));
				max = new Vector2(Math.Max(max.x, p.x + radius), Math.Max(max.y, p.y + radius));
			}
		}

		// Sweeps a circle of the given radius (0: a ray) from origin; hits sorted by distance. A start inside a shape hits at 0.
		static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			Vector2 d = direction.normalized;
			var hits = new List<RaycastHit2D>();
			foreach (Shape s in Shapes(layerMask))
			{
				float r = s.radius + radius;
				float t = float.PositiveInfinity;
				Vector2 normal = -d;
				if (Distance(s.points, origin) <= r)
				{
					t = 0f;
				}
				else
				{
					int n = s.points.Length;
					for (int i = 0; i < n; i++)
					{
						Vector2 a = s.points[i], e = s.points[(i + 1) % n] - a;
						if (r > 0f)
						{
							CastCircle(a, r, origin, d, ref t, ref normal);
						}
						Vector2 side = new Vector2(e.y, -e.x).normalized;
						if (Vector2.Dot(side, d) > 0f)
						{
							side = -side;
						}
						if (n > 1)
						{
							CastSegment(a + side * r, e, side, origin, d, ref t, ref normal);
						}
					}
				}
				if (t <= distance && !float.IsInfinity(t))
				{
					hits.Add(new RaycastHit2D { collider = s.collider, point = origin + d * t - normal * radius, normal = normal, distance = t, fraction = t / distance });
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

		// Ray o + d*t against the segment a..a+e; keeps the nearest t.
		static void CastSegment(Vector2 a, Vector2 e, Vector2 side, Vector2 o, Vector2 d, ref float best, ref Vector2 normal)
		{
			float den = Cross(d, e);
			if (den == 0f)
			{
				return;
			}
			Vector2 ao = a - o;
			float t = Cross(ao, e) / den, u = Cross(ao, d) / den;
			if (t >= 0f && u >= 0f && u <= 1f && t < best)
			{
				best = t;
				normal = side;
			}
		}

		static void CastCircle(Vector2 c, float r, Vector2 o, Vector2 d, ref float best, ref Vector2 normal)
		{
			Vector2 oc = o - c;
			float b = Vector2.Dot(oc, d), disc = b * b - oc.sqrMagnitude + r * r;
			float t = -b - (float)Math.Sqrt(disc);
			if (disc >= 0f && t >= 0f && t < best)
			{
				best = t;
				normal = (oc + d * t) / r;
			}
		}

		// Distance from p to a polygon (0 inside) or, for one point, to that point.
		internal static float Distance(Vector2[] points, Vector2 p)
		{
			int n = points.Length;
			bool inside = false;
			float best = float.PositiveInfinity;
			for (int i = 0, j = n - 1; i < n; j = i++)
			{
				Vector2 a = points[j], e = points[i] - a;
				if ((a.y > p.y) != (points[i].y > p.y) && p.x < a.x + (p.y - a.y) * e.x / e.y)
				{
					inside = !inside;
				}
				float u = e.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, e) / e.sqrMagnitude) : 0f;
				best = Math.Min(best, (a + e * u - p).magnitude);
			}
			return inside ? 0f : best;
		}

		// Two shapes meet when a corner of one lies within reach of the other, or two edges cross.
		static bool Overlap(Shape a, Shape b)
		{
			float reach = a.radius + b.radius;
			foreach (Vector2 p in a.points)
			{
				if (Distance(b.points, p) <= reach)
				{
					return true;
				}
			}
			foreach (Vector2 p in b.points)
			{
				if (Distance(a.points, p) <= reach)
				{
					return true;
				}
			}
			for (int i = 0; i < a.points.Length; i++)
			{
				Vector2 p = a.points[i], e = a.points[(i + 1) % a.points.Length] - p;
				for (int j = 0; j < b.points.Length; j++)
				{
					float t = 1f;
					Vector2 unused = e;
					CastSegment(b.points[j], b.points[(j + 1) % b.points.Length] - b.points[j], e, p, e, ref t, ref unused);
					if (t < 1f)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
