/*
 * Module holding two serialized values, engine power and turn speed, exposed as read/write
 * properties; it has no per-frame logic of its own.
 */
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class Engine : Module
    {
        [SerializeField]float m_enginePower;
        [SerializeField]float m_turnSpeed;

        public float enginePower
        {
            get
            {
                return m_enginePower;
            }

            set
            {
                m_enginePower = value;
            }
        }

        public float turnSpeed
        {
            get
            {
                return m_turnSpeed;
            }

            set
            {
                m_turnSpeed = value;
            }
        }
    }
}
