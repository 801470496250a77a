/*
 * Fires a volley of homing missile projectiles in place of a single gun shot. Shoot plays the
 * shoot sound once, then spawns m_missileCount missiles from the ProjectileCache. Each missile is
 * placed at this module and turned toward the enemy's bearing with a random spread, then gets this
 * module's side, target, damage and missile stats. The write-only setters let those stats be
 * replaced after the prefab is loaded. The next-attack timer is reset once per volley, not per
 * missile.
 */
using Audio;
using UnityEngine;

namespace ShipBuilding.Modules
{
	/// <summary>
	/// Launches m_missileCount homing missiles per attack, each set up with this module's stats and aimed at the
	/// enemy within the shoot spread.
	/// </summary>
	public class Missile : Gun
	{
		[SerializeField] Projectiles.Missile m_missilePrefab;
		[SerializeField] float m_missileExplosionRadius;
		[SerializeField] int m_missileCount;
		[SerializeField] float m_missileExplosionForce;
		[SerializeField] float m_missileLifetime;
		[SerializeField] float m_missileSpeed;
		[SerializeField] float m_missileAcceleration;
		[SerializeField] float m_missileFlightJitter;

		public float missileExplosionRadius
		{
			get { return m_missileExplosionRadius; }
			set { m_missileExplosionRadius = value; }
		}
		public int missileCount
		{
			set { m_missileCount = value; }
		}
		public float missileExplosionForce
		{
			set { m_missileExplosionForce = value; }
		}
		public float missileLifetime
		{
			set { m_missileLifetime = value; }
		}
		public float missileSpeed
		{
			set { m_missileSpeed = value; }
		}
		public float missileAcceleration
		{
			set { m_missileAcceleration = value; }
		}
		public float missileFlightJitter
		{
			set { m_missileFlightJitter = value; }
		}

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
		{
			BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

			// A count of zero or less spawns nothing, yet the sound still plays and the attack
			// timer is still reset.
			for (int i = 0; i < m_missileCount; i++)
			{
				Projectiles.Missile missile = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_missilePrefab) as Projectiles.Missile;
				missile.transform.position = transform.position;
				// For example, absoluteAngle 90 with m_shootSpread 10 gives a z rotation anywhere
				// from -10 to 10 degrees.
				missile.transform.rotation = Quaternion.Euler(0, 0, absoluteAngle + Random.Range(-m_shootSpread, m_shootSpread) - 90f);
				missile.SetSide(m_side);
				missile.SetTarget(enemy);
				// lifetime and aliveTime both start at the same configured value on every spawn,
				// so a reused cached missile gets fresh values.
				missile.lifetime = m_missileLifetime;
				missile.aliveTime = m_missileLifetime;
				missile.speed = m_missileSpeed;
				missile.acceleration = m_missileAcceleration;
				missile.flightJitter = m_missileFlightJitter;
				missile.damage = m_dmg;
				missile.explosionRadius = m_missileExplosionRadius;
				missile.explosionForce = m_missileExplosionForce;
				missile.owner = this;
			}

			m_timeToNextAttack = randomizedAttackTime;
		}
	}
}
