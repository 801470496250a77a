/*
 * Shoots down hostile missiles, torpedoes and mines near the ship. Each update lowers
 * m_shootTimer, and while it is negative the module scans a circle of m_radius on the "Projectile"
 * layer. The first hit the filter accepts is checked against the Missile, Torpedo and Mine types.
 * For an engaged projectile of the other side, a roll against that type's chance decides whether a
 * beam is drawn and the projectile explodes, and the timer is reset to m_shootDelay whether the
 * roll succeeds or fails. OnDrawGizmos shows the last scan result and whether the module is
 * waiting.
 */
using Audio;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class PointDefense : Module
    {
        /// <summary>
        /// Lowered by frame time and starting at 0, so the first update already scans; a scan runs
        /// only while it is negative.
        /// </summary>
        float m_shootTimer;
        /// <summary>
        /// Set when the last scan found a projectile the filter accepted; read only by
        /// OnDrawGizmos.
        /// </summary>
        bool m_hit;

        [SerializeField] float m_shootDelay = .5f;
        /// <summary>
        /// Each chance is compared against Random.value, so 0.5 shoots down about half the attempts
        /// and 0 shoots down none.
        /// </summary>
        [SerializeField] float m_shootDownChanceMissile = .5f;
        [SerializeField] float m_shootDownChanceTorpedo = .5f;
        [SerializeField] float m_shootDownChanceMine = .5f;
        [SerializeField] float m_radius = 20.0f;

        [SerializeField] LaserEffect m_beamPrefab;
        [SerializeField] AudioClip m_beamSound;

        public float ShootDelay
        {
            get { return m_shootDelay; }
            set { m_shootDelay = value; }
        }
        public float ShootDownChanceMissile
        {
            get { return m_shootDownChanceMissile; }
            set { m_shootDownChanceMissile = value; }
        }
        public float ShootDownChanceTorpedo
        {
            get { return m_shootDownChanceTorpedo; }
            set { m_shootDownChanceTorpedo = value; }
        }
        public float ShootDownChanceMine
        {
            get { return m_shootDownChanceMine; }
            set { m_shootDownChanceMine = value; }
        }
        public float Radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        void OnDrawGizmos()
        {
            // The sphere is red after a scan that found a projectile and blue otherwise, but gray
            // overrides both while the timer is not yet negative.
            Gizmos.color = m_hit ? Color.red : Color.blue;
            Gizmos.color = m_shootTimer < 0 ? Gizmos.color : Color.gray;

            Gizmos.DrawWireSphere(transform.position, m_radius);
        }


        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();

            m_shootTimer -= Time.deltaTime;

            if(m_shootTimer < 0)
            {
                // Cleared before every scan, so it reflects only the latest one.
                m_hit = false;
                // The tiny cast distance makes this a circle overlap test. The first hit that is not
                // this ship's own projectile is taken, so at most one projectile is handled per check.
                RaycastHit2D hit = System.Array.Find(Physics2D.CircleCastAll(transform.position, m_radius, Vector2.up, .1f, LayerMask.GetMask("Projectile")), h => h.collider.GetComponent<Projectiles.Projectile>() == null || h.collider.GetComponent<Projectiles.Projectile>().side != m_side);

                // A RaycastHit2D converts to false when it has no collider, which is the default
                // Array.Find returns when nothing matches.
                if (hit)
                {
                    // Set for any projectile but this ship's own.
                    m_hit = true;

                    Collider2D collider = hit.collider;
                    if(collider)
                    {
                 
                        // Missiles are checked first; only when the collider is not an enemy
                        // missile are the torpedo and mine checks tried.
                        Projectiles.Missile mi = collider.gameObject.GetComponent<Projectiles.Missile>();
                     
                        if(mi && mi.side != m_side)
                        {
                          
                            if (Random.value < m_shootDownChanceMissile)
                            {
                                Debug.DrawLine(transform.position, mi.transform.position, Color.blue, 1);
                                ShootBeam(transform.position, mi.transform.position);
                                mi.Explode();
                            }
                            // The delay restarts even when the roll fails, so a failed attempt
                            // costs a full m_shootDelay. A projectile the filter accepts that is
                            // not a missile, torpedo or mine sets m_hit but leaves the timer
                            // negative, so the module scans again on the next update.
                            m_shootTimer = m_shootDelay;
                        }
                        else
                        {
                            // The torpedo and mine checks are separate ifs, each with its own roll
                            // and timer reset.
                            if(collider.gameObject.GetComponent<Projectiles.Torpedo>() && collider.gameObject.GetComponent<Projectiles.Torpedo>().side != m_side)
                            {
                                if (Random.value < m_shootDownChanceTorpedo)
                                {
                                    Projectiles.Torpedo t = collider.gameObject.GetComponent<Projectiles.Torpedo>();
                                    Debug.DrawLine(transform.position, t.transform.position, Color.blue, 1);
                                    ShootBeam(transform.position, t.transform.position);
                                    t.Explode();
                                }
                                m_shootTimer = m_shootDelay;
                            }
                            if (collider.gameObject.GetComponent<Projectiles.Mine>() && collider.gameObject.GetComponent<Projectiles.Mine>().side != m_side)
                            {
                                if (Random.value < m_shootDownChanceMine)
                                {
                                    Projectiles.Mine mine = collider.gameObject.GetComponent<Projectiles.Mine>();
                                    Debug.DrawLine(transform.position, mine.transform.position, Color.blue, 1);
                                    ShootBeam(transform.position, mine.transform.position);
                                    mine.Explode();
                                }
                                m_shootTimer = m_shootDelay;
                            }
                        }

                    }
                
                }
            }
        }

        /// <summary>
        /// Plays the laser sound, passing a random value in -0.1..0.1 as the extra argument, and
        /// spawns the beam at the module. Points are set only when the spawned object is a
        /// LaserEffect, since the as cast gives null otherwise.
        /// </summary>
        void ShootBeam(Vector3 start, Vector3 end)
        {
            BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsLaser, m_beamSound, Random.Range(-.1f, .1f));

            LaserEffect beam = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_beamPrefab, transform.position) as LaserEffect;

            if (beam != null)
            {
                beam.SetPoints(start, end);
            }
        }
    }
}
