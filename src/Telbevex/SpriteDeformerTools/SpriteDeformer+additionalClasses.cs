/*
 * A serializable holder for one point's position in sprite space.
 */
using UnityEngine;
namespace Telbevex.SpriteDeformerTools
{
    [System.Serializable]
    public class SpritePoint
    {
        public Vector2 spritePosition;
    }
}
