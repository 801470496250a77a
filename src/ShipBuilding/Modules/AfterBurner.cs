/*
 * Movement-boost module with a cooldown. A caller passes a steering angle to TryToActivate. If the
 * cooldown has expired and the angle is past the deadcone, the module asks the owning ship for a
 * timed movement and turn boost and restarts the cooldown. ModuleUpdate counts the cooldown down
 * each frame.
 */
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class AfterBurner : Module{
        [SerializeField] float m_cd;
        [SerializeField] float m_duration;
        [SerializeField] float m_deadcone;
        [SerializeField] float m_turnBoost;
        [SerializeField] float m_movementBoost;
        float m_remainingCd;

        public float Cd
        {
            get
            {
                return m_cd;
            }

            set
            {
                m_cd = value;
            }
        }

        public float Duration
        {
            get
            {
                return m_duration;
            }

            set
            {
                m_duration = value;
            }
        }

        public float Deadcone
        {
            get
            {
                return m_deadcone;
            }

            set
            {
                m_deadcone = value;
            }
        }

        public float TurnBoost
        {
            get
            {
                return m_turnBoost;
            }

            set
            {
                m_turnBoost = value;
            }
        }

        public float MovementBoost
        {
            get
            {
                return m_movementBoost;
            }

            set
            {
                m_movementBoost = value;
            }
        }

        protected override void ModuleUpdate() {
            base.ModuleUpdate();
            // The countdown may go slightly below zero, which still counts as ready.
            if ( m_remainingCd > 0 ) {
                m_remainingCd -= Time.deltaTime;
            }
        }

        public void TryToActivate(float angle) {
            // The angle must be strictly greater than the deadcone; e.g. with m_deadcone 30 and
            // m_cd 5, angle 45 fires and blocks for 5 s, while angle 20 does nothing.
            if (m_remainingCd <= 0 && angle > m_deadcone ) {
                m_ship.AddBurnerBoost(m_movementBoost, m_turnBoost, m_duration);
                m_remainingCd = m_cd;
            }
        }
    }
}
