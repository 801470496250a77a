/*
 * On a hit to an enemy ship it deals no damage and instead sets a temporary offline time on the
 * module of every cell within the explosion radius. On a hit to an enemy shield it damages the
 * shield. Both cases then explode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class EMPTorpedo : Torpedo
    {
        protected float m_offlineTime;

        protected override void OnTriggerEnter2D(Collider2D coll)
        {
            var s = coll.gameObject.GetComponent<Ship>();
            if (s && s.side != m_side)
            {
                // Flight time so far is lifetime minus remaining alive time, and it helps estimate
                // which part of the hull was struck.
                var pos = s.GetCellPos(transform.up, transform.position,
                    Mathf.Abs(m_aliveTime - m_lifeTime));
                List<ShipCell> shipCells = s.GetCellsInArea(pos, m_explosionRadius, false);
                foreach (var cell in shipCells)
                {
                    cell.GetModule().temporaryOfflineTime = m_offlineTime;
                }
                Explode();
            }
            // Unlike the base handler, the ship branch does not return, so a collider that carries
            // both a Ship and an EnergyShield goes through both branches.
            var shield = coll.gameObject.GetComponent<EnergyShield>();
            if (shield && shield.side != m_side)
            {
                shield.FlashPosition(transform.position);
                shield.TakeDamage(m_damage, false, 0f, false, false);
                Explode();
            }
        }

        public float offlineTime
        {
            set
            {
                m_offlineTime = value;
            }
        }
    }
}
