/*
 * Each shot fires m_shotCount independent hitscan pellets, and each pellet gets its own random
 * spread. Each pellet's ray stops at the first collider on the enemy mask layers. An enemy ship
 * hit there takes the full m_dmg at the cell worked out from the direction, hit point and
 * distance. An enemy shield or scrap also takes the full m_dmg. Misses draw an effect to full
 * range. After all pellets, the reload time is randomized around m_attackSpeed.
 */
using Audio;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class Shotgun : Gun
    {
        [SerializeField] int m_shotCount;
        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            for (int i = 0; i < m_shotCount; i++)
            {

                // The symmetric spread offset in -spread..spread is drawn again for every pellet,
                // so the pellets fan out.
                float aimAngle = Random.value * m_shootSpread - Random.value * m_shootSpread;
                Vector3 shootDirection = (enemy.transform.position - transform.position).normalized;
                shootDirection = Quaternion.Euler(0, 0, aimAngle) * shootDirection;

                LayerMask hitLayer = enemy.mask;
                // The same mask as the piercing gun: enemy.mask plus each of its layers shifted
                // two indices up.
                hitLayer = hitLayer | (enemy.mask << 2);
                // Raycast returns only the nearest hit, so each pellet damages at most one target
                // and never passes through.
                RaycastHit2D hit = Physics2D.Raycast(gameObject.transform.position, shootDirection, m_range, hitLayer);
                if (hit.collider != null)
                {
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, this.transform.position, hit.point);

                    Ship ship = hit.collider.gameObject.GetComponent<Ship>();

                    if(ship != null)
                    {
                        if (ship.side != m_side)
                        {
                            // The straight-line distance from the gun to the hit point goes to
                            // GetCellPos together with the direction and hit point.
                            float distance = (hit.point - (Vector2)transform.position).magnitude;

                            IntVector2 pos = ship.GetCellPos(shootDirection, hit.point, distance);

                            BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
                            ship.DealDamageAt(m_dmg, pos, false);
                        }
                    }
                    else
                    {
                        EnergyShield shield = hit.collider.GetComponent<EnergyShield>();
                        if (shield != null)
                        {
                            if (shield.side != m_side)
                            {
                                shield.FlashPosition(hit.point);
                                shield.TakeDamage(m_dmg);
                            }
                        }

                        // Shield and scrap are checked independently on the same collider, and
                        // each takes the undiminished m_dmg.
                        Scrap scrap = hit.collider.GetComponent<Scrap>();
                        if(scrap != null)
                        {
                            if(scrap.side != m_side)
                            {
                                scrap.TakeDamage(m_dmg);
                            }
                        }

                    }
                }
                else
                {
              
                    ProjectileEffect effect = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, this.transform.position, this.transform.position + (shootDirection * m_range));

                    if (effect != null)
                    {
                        effect.hitSomething = false;
                    }
                }
            }
            // The reload is m_attackSpeed plus and minus two random shares of m_attackSpeed *
            // m_randomMultiplier: with a speed of 2, a multiplier of 0.25 and random values 0.8
            // and 0.2, it is 2 + 0.4 - 0.1 = 2.3, always within 1.5..2.5.
            m_timeToNextAttack = m_attackSpeed + (m_attackSpeed * m_randomMultiplier * Random.value) - (m_attackSpeed * m_randomMultiplier * Random.value);

        }
    }
}
