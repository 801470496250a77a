/*
 * Holds a position together with an Edge; the empty constructor leaves edge null and position at
 * zero.
 */
using UnityEngine;
namespace Telbevex.SpriteDeformerTools
{
    public class EdgeDivider
    {
        public Edge edge;
        public Vector2 position;
        public EdgeDivider()
        {

        }
        public EdgeDivider(Vector2 position, Edge edge)
        {
            this.position = position;
            this.edge = edge;
        }
    }


}
