/*
 * Fires one hitscan shot that can pass through several targets. A ray toward the enemy, turned by
 * a random spread, collects every hit within m_range on the enemy's mask layers, and the hits are
 * processed in sorted order. For an enemy ship, the ray finds its exit point, and the modules on
 * the cell line between entry and exit take damage nearest the gun first. Enemy shields and scrap
 * are damaged too. A single remainingDMG value is shared across every hit, and armor and
 * m_damageDropOff shrink it until it falls below 1. Recoil is applied on every shot, hit or miss,
 * and the reload timer is set at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using ShipBuilding;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class PiercingBallistic : Gun
    {
        /// <summary>
        /// Multiplied into the remaining damage after each module, shield or scrap is hit: with
        /// m_dmg 100, armor 20 and a drop-off of 0.5, the next target gets (100 - 20) * 0.5 = 40.
        /// </summary>
        [Tooltip("damage multiplier")]
        [SerializeField] float m_damageDropOff;

        public float damageDropOff
        {
            get { return m_damageDropOff; }
            set { m_damageDropOff = value; }
        }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            // The difference of two uniform values in [0, spread] lies in -spread..spread and
            // clusters around zero; with a spread of 10 and random values 0.7 and 0.2, the offset
            // is 7 - 2 = 5 degrees.
            float aimAngle = Random.value * m_shootSpread - Random.value * m_shootSpread;
            Vector3 shootDirection = (enemy.transform.position - transform.position).normalized;
            shootDirection = Quaternion.Euler(0, 0, aimAngle) * shootDirection;


            LayerMask hitLayer = enemy.mask;
            // Shifting left by 2 adds, for each layer in enemy.mask, the layer two indices higher,
            // so the ray also meets colliders on those layers.
            hitLayer = hitLayer | (enemy.mask << 2);
            RaycastHit2D[] points = Physics2D.RaycastAll(gameObject.transform.position, shootDirection, m_range, hitLayer);
            List<RaycastHit2D> hits = points.ToList();
            // remainingDMG carries from one hit to the next, so the order set by
            // ArrayUtil.HitDistanceSort decides which targets receive the larger share.
            hits.Sort(ArrayUtil.HitDistanceSort);

            // Recoil goes opposite to the shot and is applied before any hit is processed, so a
            // miss still pushes the firing ship.
            Vector3 force = -shootDirection.normalized * m_recoilForce;
            Vector3 recoilPush = -shootDirection.normalized * m_recoilPush;
            m_ship.Impact(force, recoilPush, transform.position);

            if (hits.Count > 0)
            {
                float remainingDMG = m_dmg;

                foreach (RaycastHit2D point in hits)
                {
                    // One projectile effect is spawned per processed hit, each drawn from the gun
                    // to that hit point.
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, this.transform.position, point.point);

                    Ship ship = point.collider.gameObject.GetComponent<Ship>();

                    if(ship != null)
                    {

                        // Ships of this gun's own side are passed through without taking damage or
                        // reducing remainingDMG.
                        if (ship.side != m_side)
                        {

                            Vector3 impact = shootDirection.normalized * impactForce;
                            Vector3 push = shootDirection.normalized * impactPush;

                            ship.Impact(impact, push, point.point);

                            Debug.DrawLine(transform.position, point.point, Color.red, 0.5f);

                            IntVector2 firstCellPos = ship.GetCellPos(point.point);
                            // If the backward cast never meets this ship, lastCellPos stays a
                            // freshly constructed IntVector2.
                            IntVector2 lastCellPos = new IntVector2();

                            // The exit point is found by starting one grid diagonal
                            // (gridSize.magnitude) past the entry along the shot and casting back
                            // toward the gun; the first hit on this ship's own collider is taken
                            // as its far side.
                            RaycastHit2D[] exitHits = Physics2D.RaycastAll(point.point + (Vector2)shootDirection * ship.gridSize.magnitude, -shootDirection);
                            foreach(RaycastHit2D hit in exitHits)
                            {
                                if (hit.collider != null && (hit.collider.gameObject == ship.gameObject))
                                {
                                    lastCellPos = ship.GetCellPos(hit.point);
                                    Debug.DrawLine(point.point, hit.point, Color.yellow, 0.5f);
                                    break;
                                }
                            }


                            Vector2 start = new Vector2(firstCellPos.x, firstCellPos.y);
                            Vector2 end = new Vector2(lastCellPos.x, lastCellPos.y);

                    

                            Debug.DrawLine(transform.position, point.point, Color.red, 0.5f);

                            // Every module the ship reports on the cell line from entry to exit is
                            // collected, then ordered by DistanceSort so the modules closest to
                            // the gun are hit first.
                            List<Module> modulesOnLine = ship.GetModulesOnLine(start, end);

                            modulesOnLine.Sort(DistanceSort);

                            foreach (Module m in modulesOnLine)
                            {
                                // Unity's bool conversion skips destroyed modules, which cost no
                                // damage.
                                if (m)
                                {
                                    BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
                                    // Each module takes the full current damage; armor and
                                    // drop-off only reduce what continues. For example, with 100
                                    // damage, armor 30 and drop-off 0.5, the next module gets 35;
                                    // if that module has armor 40, the remainder is (35 - 40) *
                                    // 0.5 = -2.5 and the shot stops.
                                    ship.DealDamageToModule(m, remainingDMG, false);
                                    remainingDMG -=  m.armor;
                                    remainingDMG *= m_damageDropOff;
                                    if (remainingDMG < 1)
                                    {
                                        // This only leaves the module loop; the check below then
                                        // ends the loop over hits.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {



                        // The shield and scrap checks are separate, so a collider carrying both
                        // components is damaged by both.
                        EnergyShield shield = point.collider.GetComponent<EnergyShield>();
                        if (shield != null)
                        {
                            if (shield.side != m_side)
                            {
                                shield.FlashPosition(point.point);
                                shield.TakeDamage(remainingDMG);
                                // Shields reduce the shot by their armor and the drop-off, like
                                // modules; scrap below only applies the drop-off.
                                remainingDMG -= shield.armor;
                                remainingDMG *= m_damageDropOff;
                            }
                        }


                        Scrap scrap = point.collider.GetComponent<Scrap>();
                        if(scrap != null)
                        {
                            if(scrap.side != m_side)
                            {
                                scrap.TakeDamage(remainingDMG);
                                remainingDMG *= m_damageDropOff;
                            }
                        }
                    }
                    // Below 1 the shot stops, and nothing further along its line is hit.
                    if (remainingDMG < 1)
                    {
                        break;
                    }
                }

            }
            else
            {
                // On a miss, the effect is drawn to full range and marked as having hit nothing.
                ProjectileEffect effect = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, this.transform.position, this.transform.position + (shootDirection * m_range));

                if (effect != null)
                {
                    effect.hitSomething = false;
                }
            }
            // The reload time is set after the shot whether or not anything was hit.
            m_timeToNextAttack = randomizedAttackTime;
        }

        /// <summary>
        /// Orders modules nearest this gun first. Squared distances give the same order without
        /// square roots. Equal distances return 0.
        /// </summary>
        private int DistanceSort(Module x, Module y)
        {
            Vector3 pos = this.gameObject.transform.position;
            Vector3 xPos = x.transform.position;
            Vector3 yPos = y.transform.position;

            if ((pos - xPos).sqrMagnitude < (pos - yPos).sqrMagnitude)
            {
                return -1;
            }
            else
            {
                return (pos - xPos).sqrMagnitude == (pos - yPos).sqrMagnitude ? 0 : 1;
            }
        }
    }
}
