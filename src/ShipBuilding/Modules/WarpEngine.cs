/*
 * A module that holds a serialized warp power and exposes it read-only through warpPower.
 */
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class WarpEngine : Module
    {
        [SerializeField] int m_warpPower;
        public int warpPower
        {
            get { return m_warpPower; }
        }

    }
}
