/*
 * Helpers that turn 2D grid coordinates into row-major array indices, returning -1 outside the
 * grid, and order 2D raycast hits by distance.
 */
using UnityEngine;

public class ArrayUtil 
{
    public static int GetIndex(float x, float y, float width, float height)
    {
        if (x < 0 || x >= width
            || y < 0 || y >= height)
        {
            return -1;
        }

        // The float version floors y but adds x unfloored before the final floor, e.g. x=2.5,
        // y=1.7, width=10 gives floor(2.5 + 10) = 12.
        return (int)Mathf.Floor((x) + Mathf.Floor(y) * width);
    }

    public static int GetIndex(int x, int y, int width, int height)
    {
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            return -1;
        }

        return x + y * width;
    }

    /// <summary>
    /// Comparison for sorting that puts nearer hits first.
    /// </summary>
    public static int HitDistanceSort(RaycastHit2D a, RaycastHit2D b)
    {
        if (a.distance < b.distance)
            return -1;
        else if (a.distance > b.distance)
            return 1;
        else
            return 0;
    }
}
