/*
 * Drives a child EnergyShield from this module. Start scales the shield by m_radius and pushes the
 * stats to it once; the setters below only change this module's fields afterwards. Side changes
 * are forwarded to the shield. Each update, and at battle start, the shield's power and active
 * state follow m_isEnabled. The m_functional flag remembers the last value sent, so the per-update
 * sync only fires when the enabled state changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class ShieldModule : Module
    {
        [SerializeField] EnergyShield m_shield;
        [SerializeField] float m_radius;
        [SerializeField] float m_absorbAmount;
        [SerializeField] float m_maxRegen;
        [SerializeField] float m_regenSpeed;
        [SerializeField] float m_shieldPlacementFlash;
        [SerializeField] float m_regenDelay;
        [SerializeField] int m_shieldArmor;

        [SerializeField] float m_explosiveDmgMultiplier = 1;

        /// <summary>
        /// The enabled state last pushed to the shield; it starts true and is compared against
        /// m_isEnabled each update.
        /// </summary>
        bool m_functional = true;

        void Start()
        {
            // The existing scale is multiplied rather than replaced, so a prefab scale of 2 with a
            // radius of 3 gives 6.
            m_shield.gameObject.transform.localScale = m_shield.gameObject.transform.localScale * m_radius;
            m_shield.SetShieldStats(m_absorbAmount, m_maxRegen, m_regenSpeed, m_regenDelay, m_shieldArmor);
            m_shield.ExplosiveDmgMultiplier = m_explosiveDmgMultiplier;
        }

        public override void SetSide(int value)
        {
            base.SetSide(value);

            m_shield.SetSide(value);
        }

        public override void OnModulePlaced()
        {
            base.OnModulePlaced();

            // A negative x scale is made positive so the module is not mirrored; z is set to 1.
            if (transform.localScale.x < 0)
            {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, 1);
            }
            m_shield.Flash(m_shieldPlacementFlash);
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();

            // The shield is only told about power when the enabled state differs from the one last
            // sent, not on every frame.
            if (m_isEnabled != m_functional)
            {
                m_functional = m_isEnabled;

                m_shield.powered = m_isEnabled;
                m_shield.ShieldActive(m_isEnabled);
            }
        }

        public override void StartBattle(List<Ship> enemies)
        {
            base.StartBattle(enemies);

            // At battle start the shield is synced unconditionally and the cache is reset, so the
            // state holds whatever m_functional was before.
            m_functional = m_isEnabled;

            m_shield.powered = m_isEnabled;
            m_shield.ShieldActive(m_isEnabled);
            m_shield.StartBattle();
        }

        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }
        public float absorbAmount
        {
            get { return m_absorbAmount; }
            set { m_absorbAmount = value; }
        }
        /// <summary>
        /// The regen property reads and writes m_maxRegen.
        /// </summary>
        public float regen
        {
            get { return m_maxRegen; }
            set { m_maxRegen = value; }
        }
        public float regenSpeed
        {
            get { return m_regenSpeed; }
            set { m_regenSpeed = value; }
        }
        public EnergyShield shield
        {
            get { return m_shield; }
        }
    }
}
