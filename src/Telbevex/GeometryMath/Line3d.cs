/*
 * Finds the point closest to a given point, either on the unbounded line through two points or on
 * the segment between them. A zero-length line returns its start.
 */
using UnityEngine;
namespace Telbevex.GeometryMath
{
	
	public class Line3d
	{
		public static Vector3 closestPointInLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
		{
			Vector3 d = (lineEnd - lineStart);
			float sqrLength = d.sqrMagnitude;
			if (sqrLength == 0f)
				return lineStart;
			// t is the dot product divided by the squared length. For start (0,0,0), end (2,0,0)
			// and point (3,1,0), t = 6/4 = 1.5, giving (3,0,0).
			float t = (Vector3.Dot(point - lineStart, d)) / sqrLength;
			return lineStart + d * t;
		}
		public static Vector3 closestPointInSegment(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
		{
			Vector3 d = (lineEnd - lineStart);
			float sqrLength = d.sqrMagnitude;
			if (sqrLength == 0f)
				return lineStart;
			// Clamping t to [0,1] snaps the result to an endpoint, so the same example yields
			// (2,0,0).
			float t = Mathf.Clamp01(Vector3.Dot(point - lineStart, d) / sqrLength);
			return lineStart + d * t;
		}
	}
}
