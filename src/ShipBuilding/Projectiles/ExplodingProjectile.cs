/*
 * Base for projectiles that detonate. A trigger contact with an enemy ship, energy shield or scrap
 * deals m_damage and then calls Explode, which plays the explosion sound, spawns an effect sized
 * by the explosion radius and deactivates the object. Subclasses configure it through the setters,
 * move it themselves, count m_aliveTime down, and may override Impact to push the ship and Explode
 * to add cleanup. Objects on the projectile's own side are ignored.
 */
using UnityEngine;
using Audio;

namespace ShipBuilding.Projectiles
{
    public class ExplodingProjectile : Projectile
    {
        [SerializeField]
        AudioClip m_explosionAudioClip;
        [SerializeField]
        Effect m_explosionEffect;

        protected float m_damage;
        protected float m_explosionForce;
        protected float m_explosionPush;
        protected float m_sameModuleDamageMultiplier;
        protected float m_aliveTime;
        protected float m_explosionRadius;
        protected Ship m_target;
        /// <summary>
        /// Defaults to 4 s and is paired with m_aliveTime, the remaining time that subclasses count
        /// down; the difference between the two is the time already flown.
        /// </summary>
        protected float m_lifeTime = 4.0f;

        protected virtual void OnTriggerEnter2D(Collider2D coll)
        {
            // Explode deactivates the object, so this stops a projectile that already exploded in
            // this physics step from dealing damage again.
            if (!gameObject.activeSelf)
            {
                return;
            }

            var s = coll.gameObject.GetComponent<Ship>();
            if (s && s.side != m_side)
            {
                // For example, a lifetime of 4 and an alive time of 3.2 pass 0.8 s of flight to
                // GetCellPos.
                var pos = s.GetCellPos(transform.up, transform.position, 
                    Mathf.Abs(m_aliveTime - m_lifeTime));
                ShipCell shipCell = s.FindClosestGridCellWithModule(pos);
                // If no cell with a module is found, the ship branch does nothing and the shield
                // and scrap checks still run.
                if (shipCell != null)
                {
                    // The firing module is reported to the battle manager before the damage is
                    // applied.
                    BattleManager.Instance.LastDamageDone(owner);
                    s.DealExplosionDamage(m_damage, shipCell.GridPosition, m_explosionRadius,
                        m_sameModuleDamageMultiplier);
                    Impact(s);
                    Explode();
                    // Returning here keeps a ship hit from also being treated as a shield or scrap
                    // hit on the same collider.
                    return;
                }
            }

            var shield = coll.gameObject.GetComponent<EnergyShield>();
            // The shield and scrap branches do not return, so each branch whose component is
            // present runs.
            if (shield && shield.side != m_side)
            {
                shield.FlashPosition(transform.position);
                shield.TakeDamage(m_damage, false, 0f, false, true);
                Explode();
            }

            var scrap = coll.gameObject.GetComponent<Scrap>();
            if (scrap != null && scrap.side != m_side)
            {
                scrap.TakeDamage(m_damage);
                Explode();
            }

        }

        /// <summary>
        /// Called after ship damage and before Explode. It is empty here and Missile overrides it
        /// to push the target.
        /// </summary>
        protected virtual void Impact(Ship target)
        {

        }

        /// <summary>
        /// Subclass overrides do their own cleanup first and call this last, because it deactivates
        /// the object.
        /// </summary>
        public virtual void Explode()
        {
            AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsExplosion, m_explosionAudioClip, 0f);

            NonPersistentSingleton<EffectManager>.Instance.SpawnExplosion(m_explosionRadius, m_explosionEffect, transform.position);

            gameObject.SetActive(false);
        }

        public void SetTarget(Ship target)
        {
            m_target = target;
        }

        public float damage
        {
            set
            {
                m_damage = value;
            }
        }

        public float explosionRadius
        {
            set
            {
                m_explosionRadius = value;
            }
        }

        public float explosionForce
        {
            set
            {
                m_explosionForce = value;
            }
        }

        public float explosionPush
        {
            set
            {
                m_explosionPush = value;
            }
        }

        public float lifetime
        {
            set
            {
                m_lifeTime = value;
            }
        }

        /// <summary>
        /// Remaining flight time: subclasses subtract deltaTime from it and explode once it drops
        /// below zero.
        /// </summary>
        public float aliveTime
        {
            set
            {
                m_aliveTime = value;
            }
        }

        public float sameModuleDamageMultiplier
        {
            get
            {
                return m_sameModuleDamageMultiplier;
            }
            set
            {
                m_sameModuleDamageMultiplier = value;
            }
        }
    }
}
