/*
 * Gives the clockwise angle in degrees from one 2D vector to another, so going from (1,0) to (0,1)
 * yields 270.
 */
using UnityEngine;

namespace Telbevex.GeometryMath
{
	public static class Vector2Utilities
	{
		public static float AngleFromTo(Vector2 from, Vector2 to)
		{
			float ang = Vector2.Angle(from, to);
			Vector3 cross = Vector3.Cross(from, to);

			if (cross.z > 0)
			{
				ang = 360 - ang;
			}
			return ang;
		}

	}
}
