/*
 * A physics-driven homing missile. Each frame it adds acceleration toward its target, turned by a
 * small random angle, to the Rigidbody2D velocity and rotates its sprite to face that velocity. A
 * smoke effect is spawned at the end of the enabling frame, kept alive and made to follow the
 * missile each frame, and stopped on disable. The missile explodes when its target is gone or out
 * of battle, or when its alive time runs out, and on a ship hit it pushes the ship along its
 * flight direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Assets.Scripts.Effects;

namespace ShipBuilding.Projectiles
{
    public class Missile : ExplodingProjectile
    {
        [SerializeField]
        ParticleEffect m_smokeEffectPrefab;
        [SerializeField]
        Rigidbody2D m_rigidbody;

        float m_speed;
        float m_acceleration;
        ParticleEffect m_smokeEffect;
        Vector2 m_randomDir;
        /// <summary>
        /// In degrees, because it is passed to Quaternion.Euler.
        /// </summary>
        float m_flightJitter = 0.05f;

        void OnDisable()
        {
            // Stops and rewinds every emitter on the smoke effect and its children so the trail
            // does not keep running after the missile is deactivated.
            if (m_smokeEffect != null)
            {
                var effects = m_smokeEffect.GetComponents<ParticleSystem>().ToList();
                effects.AddRange(m_smokeEffect.GetComponentsInChildren<ParticleSystem>());
                foreach (var effect in effects)
                {
                    effect.Stop();
                    effect.time = 0;
                }
            }
        }

        void OnEnable()
        {
            m_randomDir = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            // The wait means the smoke is spawned where the missile stands at the end of the
            // enabling frame, not where it was at the moment of enabling.
            StartCoroutine(StartEmittersLater());
        }
        
        IEnumerator StartEmittersLater()
        {
            yield return new WaitForEndOfFrame();
            // If the spawned effect is not a ParticleEffect the cast gives null, and Update tries
            // again.
            m_smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab, transform.position) as ParticleEffect;
            if (m_smokeEffect)
            {
                var effects = m_smokeEffect.GetComponents<ParticleSystem>().ToList();
                effects.AddRange(m_smokeEffect.GetComponentsInChildren<ParticleSystem>());

                m_smokeEffect.transform.position = transform.position;
                m_smokeEffect.transform.rotation = transform.rotation;
                foreach (var effect in effects)
                {
                    effect.gameObject.SetActive(true);
                    effect.time = 0;
                    effect.Clear();
                    effect.Play();
                }
            }
        }

        void Update()
        {
            if (m_smokeEffect == null)
            {
                // Spawns an effect whenever none is held, including on an Update that runs before
                // the coroutine has finished.
                m_smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab, transform.position) as ParticleEffect;
            }
            if (m_smokeEffect != null)
            {
                // Resetting the lifetime every frame keeps the effect from expiring while the
                // missile is still flying.
                m_smokeEffect.ResetLifetime();
                m_smokeEffect.transform.position = transform.position;
                m_smokeEffect.transform.rotation = transform.rotation;
            }
            Vector2 targetVelocity;
            // Unity's null check also treats a destroyed target as missing.
            if (m_target && m_target.isInBattle)
            {
                targetVelocity = (m_target.transform.position - transform.position).normalized;
            }
            else
            {
                Explode();
                return;
            }
            // Turns the desired direction by a random angle within ±m_flightJitter degrees.
            targetVelocity = Quaternion.Euler(0, 0, Random.Range(-m_flightJitter, m_flightJitter)) * targetVelocity;
            // For example, an acceleration of 20 and a deltaTime of 0.02 add 0.4 units/s toward
            // the target each frame; the speed has no cap here.
            var additionalForce = targetVelocity.normalized * m_acceleration * Time.deltaTime;
            m_rigidbody.velocity += additionalForce;
            var currentForce = GetComponent<Rigidbody2D>().velocity;
            // Atan2 measures the velocity angle from +x, and 90 is subtracted because the sprite's
            // forward is transform.up; a velocity of (0, 5) gives 90 - 90 = 0.
            Quaternion newRotation = Quaternion.Euler(0, 0, Mathf.Atan2(currentForce.y, currentForce.x) * Mathf.Rad2Deg - 90);
            transform.rotation = newRotation;
            m_aliveTime -= Time.deltaTime;
            if (m_aliveTime < 0)
            {
                Explode();
            }
        }

        protected override void Impact(Ship target)
        {
            base.Impact(target);
            // A zero velocity normalizes to a zero vector, so the ship gets no force or push.
            var shipForce = m_rigidbody.velocity.normalized * m_explosionForce;
            var shipPush = m_rigidbody.velocity.normalized * m_explosionPush;
            target.Impact(shipForce, shipPush, transform.position);
        }

        public override void Explode()
        {
            if (m_smokeEffect)
            {
                // Refreshes the trail's lifetime one last time so it can fade after the missile is
                // gone; OnDisable then stops its emitters.
                m_smokeEffect.ResetLifetime();
            }
            base.Explode();
        }

        /// <summary>
        /// Sets the launch velocity along the current transform.up, so the orientation must be set
        /// before this.
        /// </summary>
        public float speed
        {
            set
            {
                m_speed = value;
                m_rigidbody.velocity = transform.up * value;
            }
        }

        public float acceleration
        {
            set
            {
                m_acceleration = value;
            }
        }

        public float flightJitter
        {
            set
            {
                m_flightJitter = value;
            }
        }
    }
}
