/*
 * Launches m_torpedoCount torpedoes per shot, each taken from the projectile cache and set up by
 * the virtual SpawnProjectile. That method copies this gun's side, damage, speed, turning,
 * lifetime and explosion settings, targets the given enemy and sets the owner. Each torpedo's
 * angle starts from the passed absoluteAngle. The Random type adds an offset anywhere in
 * -180..180, and the Straight type adds one within the shoot spread. The torpedo is then placed at
 * the gun and rotated to that angle. The public properties let other code read and change the
 * settings used for the next spawn.
 */
using ShipBuilding.Projectiles;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class Torpedo : Gun
    {
        public enum ShootTypes
        {
            Straight,
            Random
        }
        [SerializeField] protected ShootTypes m_shootType;

        [SerializeField] protected float m_torpedoExplosionRadius;
        [SerializeField] protected int m_torpedoCount;
        [SerializeField] protected float m_torpedoExplosionForce;
        [SerializeField] protected ShipBuilding.Projectiles.Torpedo m_torpedoPrefab;
        [SerializeField] protected float m_torpedoLifetime;
        [SerializeField] protected float m_torpedoSpeed;
        [SerializeField] protected float m_torpedoTurningSpeed;
        /// <summary>
        /// Passed to each torpedo as sameModuleDamageMultiplier; unlike the other settings it has
        /// no property.
        /// </summary>
        [SerializeField] float m_torpedoSameModuleMultiplier;

        public float torpedoExplosionRadius
        {
            get { return m_torpedoExplosionRadius; }
            set { m_torpedoExplosionRadius = value; }
        }
        public int torpedoCount
        {
            get { return m_torpedoCount; }
            set { m_torpedoCount = value; }
        }
        public float torpedoExplosionForce
        {
            get { return m_torpedoExplosionForce; }
            set { m_torpedoExplosionForce = value; }
        }
        public float torpedoLifetime
        {
            get { return m_torpedoLifetime; }
            set { m_torpedoLifetime = value; }
        }
        public float torpedoSpeed
        {
            get { return m_torpedoSpeed; }
            set { m_torpedoSpeed = value; }
        }
        public float torpedoTurnSpeed
        {
            get { return m_torpedoTurningSpeed; }
            set { m_torpedoTurningSpeed = value; }
        }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            // The incoming aim is kept so every torpedo's offset is taken from the same base
            // angle.
            float aimAngle = absoluteAngle;
            for (int i = 0; i < m_torpedoCount; i++)
            {
                // absoluteAngle is reset to the aim for each torpedo, so offsets do not add up.
                absoluteAngle = aimAngle;
                switch (m_shootType)
                {
                    case ShootTypes.Random:
                        // The float Random.Range includes both ends, so this type can launch in
                        // any direction.
                        absoluteAngle += Random.Range(-180f, 180f);
                        break;
                    case ShootTypes.Straight:
                        absoluteAngle += Random.Range(-m_shootSpread, m_shootSpread);
                        break;
                    default:
                        break;
                }

                ShipBuilding.Projectiles.Torpedo torpedo = SpawnProjectile(enemy);
                torpedo.transform.position = this.transform.position;

                // Subtracting 90 degrees turns the transform's up axis onto the chosen angle: an
                // angle of 0 gives a rotation of -90, pointing up along +X.
                torpedo.transform.rotation = Quaternion.Euler(0, 0, absoluteAngle - 90f);


                // The unit vector at the chosen angle is only used for the debug line; 90 degrees
                // gives (0, 1, 0).
                Vector3 direction = new Vector3(Mathf.Cos(absoluteAngle * Mathf.Deg2Rad), Mathf.Sin(absoluteAngle * Mathf.Deg2Rad), 0);
                Debug.DrawLine(transform.position, transform.position + direction, Color.red, 1f);
            }

            m_timeToNextAttack = randomizedAttackTime;
        }

        /// <summary>
        /// The virtual method can be overridden to spawn or configure torpedoes differently, while
        /// Shoot still places and rotates whatever it returns.
        /// </summary>
        protected virtual ShipBuilding.Projectiles.Torpedo SpawnProjectile(Ship enemy)
        {
            // The as cast yields null when the cached object is not a projectile Torpedo.
            ShipBuilding.Projectiles.Torpedo torpey = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_torpedoPrefab) as ShipBuilding.Projectiles.Torpedo;
            torpey.SetSide(m_side);
            torpey.SetTarget(enemy);
            // lifetime and aliveTime both start at m_torpedoLifetime.
            torpey.lifetime = m_torpedoLifetime;
            torpey.aliveTime = m_torpedoLifetime;
            torpey.speed = m_torpedoSpeed;
            torpey.turningSpeed = m_torpedoTurningSpeed;
            torpey.damage = m_dmg;
            torpey.explosionRadius = m_torpedoExplosionRadius;
            torpey.explosionForce = m_torpedoExplosionForce;
            torpey.sameModuleDamageMultiplier = m_torpedoSameModuleMultiplier;
            torpey.owner = this;

            return torpey;
        }
    }
}
