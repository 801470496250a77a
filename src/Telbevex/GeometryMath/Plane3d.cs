/*
 * Describes a plane by a point and a rotation: the rotated forward axis is the normal, and the
 * rotated up and right axes are the in-plane axes. It intersects rays with the plane and expresses
 * world points in these axes.
 */
using UnityEngine;

namespace Telbevex.GeometryMath
{
	public struct Plane3d
	{
		public Vector3 position;
		public Vector3 normal;

		public Vector3 upAxis;
		public Vector3 rightAxis;
		public Plane3d(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.normal = rotation * Vector3.forward;
			this.upAxis = rotation * Vector3.up;
			this.rightAxis = rotation * Vector3.right;
		}
		public Vector3 rayCast(Ray ray)
		{
			// Solves dot(origin + t·direction − position, normal) = 0 for t. A direction parallel
			// to the plane makes the divisor zero.
			float t = -Vector3.Dot(ray.origin - position, normal) / Vector3.Dot(ray.direction, normal);
			return ray.origin + ray.direction * t;
		}

		public Vector3 globalToLocal(Vector3 globalPosition)
		{
			Vector3 relative = globalPosition - position;
			// Returns the (right, up, normal) components, so z is the signed distance from the
			// plane.
			return new Vector3(Vector3.Dot(relative, rightAxis), Vector3.Dot(relative, upAxis), Vector3.Dot(relative, normal));
		}
	}

}
