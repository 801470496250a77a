/*
 * Torpedo launcher that spawns an EMP torpedo from the projectile cache, copies its own torpedo
 * stats onto it and adds how long the effect keeps targets offline.
 */
using UnityEngine;
using ShipBuilding.Projectiles;

namespace ShipBuilding.Modules
{
    public class EMPLauncher : Torpedo{
        [SerializeField]float m_offlineTime;
        protected override ShipBuilding.Projectiles.Torpedo SpawnProjectile(Ship enemy) {
            var proj = NonPersistentSingleton<ProjectileCache>.Instance.Spawn (m_torpedoPrefab, null) as EMPTorpedo;
            proj.SetSide (m_side);
            proj.SetTarget (enemy);
            proj.lifetime = m_torpedoLifetime;
            proj.aliveTime = m_torpedoLifetime;
            proj.speed = m_torpedoSpeed;
            proj.turningSpeed = m_torpedoTurningSpeed;
            proj.damage = m_dmg;
            proj.explosionRadius = m_torpedoExplosionRadius;
            proj.explosionForce = m_torpedoExplosionForce;
            // Offline time is the only stat added beyond the normal torpedo setup; owner records
            // this launcher on the projectile.
            proj.offlineTime = m_offlineTime;
            proj.owner = this;
            return proj;
        }
    }
}
