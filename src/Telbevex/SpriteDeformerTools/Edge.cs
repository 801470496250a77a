/*
 * A serializable segment between two SpritePoints. It finds the position on the segment nearest to
 * a given point in sprite space and reports whether a SpritePoint is one of its ends.
 */
using UnityEngine;
using System;
namespace Telbevex.SpriteDeformerTools
{
    [Serializable]
    public class Edge
    {
        public SpritePoint point1, point2;
        public Edge(SpritePoint p1, SpritePoint p2)
        {
            point1 = p1;
            point2 = p2;
        }
        public Vector2 GetClosest(Vector2 point)
        {
            Vector2 relativePoint1 = point2.spritePosition - point1.spritePosition;
            float sqrMagnitude = (relativePoint1.x * relativePoint1.x + relativePoint1.y * relativePoint1.y);
            // This is a clamped projection. With ends (0,0) and (4,0) and point (1,3), k = 4/16 =
            // 0.25, giving (1,0). Coincident ends make sqrMagnitude zero.
            float k = Mathf.Clamp01((
                (point.x - point1.spritePosition.x) * relativePoint1.x + (point.y - point1.spritePosition.y) * relativePoint1.y
                ) / sqrMagnitude);
            return point1.spritePosition + k * relativePoint1;
        }
        public bool ContainsPoint(SpritePoint p)
        {
            // The test compares references, so a separate SpritePoint at the same position does
            // not match.
            return p == point1 || p == point2;
        }
    }


}
