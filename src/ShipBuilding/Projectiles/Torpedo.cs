/*
 * A homing torpedo moved by its transform, not by physics. Each frame it turns toward its target
 * by a clamped angle scaled by deltaTime and moves forward at constant speed. It explodes when the
 * target is null or destroyed, or when its alive time runs out. Its smoke effect is spawned at the
 * end of the enabling frame, made to follow it and kept alive each frame, and stopped on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Assets.Scripts.Effects;

namespace ShipBuilding.Projectiles
{
    public class Torpedo : ExplodingProjectile
    {
        [SerializeField]
        protected ParticleEffect m_smokeEffectPrefab;

        protected float m_speed;
        /// <summary>
        /// Transform.Rotate takes degrees, so this caps the turn at m_turningSpeed degrees per
        /// second; the default is 0.05.
        /// </summary>
        protected float m_turningSpeed = 0.05f;
        protected ParticleEffect m_smokeEffect;
        protected Vector2 m_randomDir;
        
        void OnDisable()
        {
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
            StartCoroutine(StartEmittersLater());
        }

        IEnumerator StartEmittersLater()
        {
            // Waiting until the end of the frame spawns the smoke at the position the torpedo
            // holds after that frame's setup.
            yield return new WaitForEndOfFrame();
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
            // Unlike Missile, this checks only for a missing or destroyed target, not whether it
            // is still in battle.
            if (m_target == null)
            {
                Explode();
                return;
            }
            if (m_smokeEffect == null)
            {
                m_smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab, transform.position) as ParticleEffect;
            }
            if (m_smokeEffect != null)
            {
                m_smokeEffect.ResetLifetime();
                m_smokeEffect.transform.position = transform.position;
                m_smokeEffect.transform.rotation = transform.rotation;
            }
            var angle = Utils.MathUtil.RelativeAngle(gameObject, m_target.gameObject);
            // For example, a relative angle of 30 with a turning speed of 10 clamps to 10, and at
            // a deltaTime of 0.02 the torpedo rotates 0.2 degrees.
            angle = Mathf.Clamp(angle, -m_turningSpeed, m_turningSpeed);
            transform.Rotate(new Vector3(0, 0, angle * Time.deltaTime));
            // The speed is fixed and there is no acceleration; collisions still come through the
            // base trigger handler.
            transform.position += transform.up * m_speed * Time.deltaTime;

            m_aliveTime -= Time.deltaTime;
            if (m_aliveTime < 0)
            {
                Explode();
            }           
        }

        public override void Explode()
        {
            if (m_smokeEffect)
            {
                m_smokeEffect.ResetLifetime();
            }
            base.Explode();
        }

        public float speed
        {
            set
            {
                m_speed = value;
            }
        }

        public float turningSpeed
        {
            set
            {
                m_turningSpeed = value;
            }
        }

    }
}
