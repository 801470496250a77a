/*
 * Each frame places this object at one of eight directions around its parent, chosen by index
 * modulo 8, at a distance that grows in proportion to the main camera's orthographic size. Indices
 * 0 to 3 give up, right, down and left; indices 4 to 7 give the four diagonals.
 */
using UnityEngine;

public class OutlineOrthoOffset : MonoBehaviour {
    public int index;
    public int shipSize;
    public float offsetMultiplier = 1;

    /// <summary>
    /// C# keeps the sign in %, so a negative index such as -1 gives -1, matches no branch, and
    /// leaves the position unchanged.
    /// </summary>
    void Update () {
        if (index % 8 == 0)
        {
            Shift(0, 1);
        }
        else if (index % 8 == 1)
        {
            Shift(1, 0);
        }
        else if (index % 8 == 2)
        {
            Shift(0, -1);
        }
        else if (index % 8 == 3)
        {
            Shift(-1, 0);
        }
        else if (index % 8 == 4)
        {
            // 0.71 is close to 1/√2, so the diagonal offsets are about as long as the axis-aligned
            // ones.
            Shift(-0.71f, 0.71f);
        }
        else if (index % 8 == 5)
        {
            Shift(0.71f, 0.71f);
        }
        else if (index % 8 == 6)
        {
            Shift(0.71f, -0.71f);
        }
        else if (index % 8 == 7)
        {
            Shift(-0.71f, -0.71f);
        }
    }

    void Shift(float x, float y)
    {
        float cameraSize = Camera.main.orthographicSize;
        // For example, an orthographic size of 90 and a multiplier of 1 give 0.5, so index 1 puts
        // the object at (0.5, 0, 1); z is always 1.
        float shiftMultiplier = (cameraSize / 180) * offsetMultiplier;
        transform.localPosition = new Vector3(x * shiftMultiplier, y * shiftMultiplier, 1);
    }
}
