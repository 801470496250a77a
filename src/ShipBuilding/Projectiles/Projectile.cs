/*
 * Minimal base for every projectile: it holds the side used to skip objects on the same side, and
 * the module that fired it.
 */
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class Projectile : MonoBehaviour
    {
    protected ShipBuilding.Modules.Module m_owner;
    protected int m_side;

    public void SetSide(int side)
    {
        m_side = side;
    }

    public int side
    {
        get
        {
            return m_side;
        }
    }

    public ShipBuilding.Modules.Module owner
    {
        get
        {
            return m_owner;
        }
        set
        {
            m_owner = value;
        }
    }
    }

}
