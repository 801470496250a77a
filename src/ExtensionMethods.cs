/*
 * Extension helpers for a RectTransform's world-space size, English possessive names and
 * element-wise cloning of lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ExtensionMethods 
{
    public static Vector2 GetRectWorldSize(this RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corner 2 minus
        // corner 0 gives width and height.
        return new Vector2(corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }

    // "Bob" -> "Bob's", "Boris" -> "Boris'"
    public static string Possessive(this string name)
    {
        return name.EndsWith("s") ? name + "'" : name + "'s";
    }

    public static IList<T> Clone<T>(this IList<T> list) where T : ICloneable
    {
        // Builds a new List holding each element's Clone() result.
        return list.Select(item => (T)item.Clone()).ToList();
    }
}
