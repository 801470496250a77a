/*
 * Tests whether a 2D point is inside a polygon using even-odd crossings. Each edge that straddles
 * the point's y and crosses that horizontal line left of the point flips the result, so an odd
 * count means inside.
 */
using UnityEngine;

namespace Telbevex.GeometryMath
{
	public class Polygon
	{
		public static bool isBelong(Vector2[] polyPoints, Vector2 point)
		{
			int polyCorners = polyPoints.Length;
			int j = polyCorners - 1;
			bool result = false;
			for (int i = 0; i < polyCorners; i++)
			{
				// The half-open comparison counts a vertex on the line only once and skips
				// horizontal edges, so the division below never divides by zero.
				if ((polyPoints[i].y <= point.y && point.y < polyPoints[j].y) || (polyPoints[j].y <= point.y && point.y < polyPoints[i].y))
				{
					if (point.x > (polyPoints[j].x - polyPoints[i].x) * (point.y - polyPoints[i].y) / (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x)
					{
						result = !result;
					}
				}
				j = i; 
			}
			return result;
		}
	}

}
