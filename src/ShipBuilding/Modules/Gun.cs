/*
 * Hitscan gun module. Each ModuleUpdate while enabled calls TryToFire, either every frame (Normal)
 * or only during bursts separated by m_burstDelay (Burst). TryToFire counts down the attack timer,
 * then fires at the first listed enemy inside both the fire cone and range. Shoot raycasts with
 * random spread and applies recoil to the gun's own ship. On a hit it damages and pushes an enemy
 * Ship, or damages an enemy EnergyShield or Scrap. It then rearms the timer with a randomized
 * interval.
 */
using UnityEngine;
using System.Collections.Generic;
using Audio;

namespace ShipBuilding.Modules
{
    public class Gun : Module
    {
        public enum FireMode {
            Normal,
            Burst
        }

        [SerializeField]protected FireMode m_fireMode;
        [SerializeField]protected float m_burstDelay;
        /// <summary>
        /// Countdown until the next burst may start; it is reset to m_burstDelay each time a burst
        /// begins.
        /// </summary>
        protected float m_timeToBurst;
        [SerializeField]protected float m_dmg;
        [SerializeField]protected float m_attackSpeed;
        [SerializeField]protected float m_fireCone;
        [SerializeField]protected float m_shootSpread;
        [SerializeField]protected float m_range;
        protected float m_timeToNextAttack;
        [SerializeField]protected ProjectileEffect m_projectilePrefab;
        [SerializeField]protected float m_impactForce;
        [SerializeField]protected float m_impactPush;
        [SerializeField]protected float m_recoilForce;
        [SerializeField]protected float m_recoilPush;
        /// <summary>
        /// Holds the cone and range result for the last enemy checked, not for the whole enemy
        /// list.
        /// </summary>
        bool m_inRange;
        bool m_burstFiring;
        int m_burstFires;

        [SerializeField]private int m_burstFireCount;
        [SerializeField]protected List<AudioClip> m_shootSounds = new List<AudioClip>();
        [SerializeField]protected float m_randomMultiplier = 0.1f;
        [SerializeField]private float m_shootRandomPitch = 0.05f;

        public override void StartBattle(List<Ship> enemies)
        {
            base.StartBattle(enemies);
            // Interval is attackSpeed * (1 + m * (u1 - u2)) with two random draws; e.g.
            // attackSpeed 2 and multiplier 0.1 give a value between 1.8 and 2.2.
            m_timeToNextAttack = m_attackSpeed + m_attackSpeed * m_randomMultiplier * Random.value - m_attackSpeed * m_randomMultiplier * Random.value;
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();
            if(m_isEnabled){
                switch (m_fireMode) {
                case FireMode.Normal:
                    TryToFire();
                    return;
                case FireMode.Burst:
                    // Shots within a burst are still gated by the attack timer. After
                    // m_burstFireCount successful shots, the next update only ends the burst, so
                    // that frame fires nothing.
                    if ( m_burstFiring )
                    {
                        if ( m_burstFires >= m_burstFireCount ) {
                            m_burstFires = 0;
                            m_burstFiring = false;
                            return;
                        }
                        if (TryToFire()) {
                            m_burstFires++;
                        }
                    }
                    else {
                        // Outside a burst only the burst countdown advances; the attack timer
                        // keeps its value until firing resumes.
                        m_timeToBurst -= Time.deltaTime;
                        if (m_timeToBurst <= 0) {
                            m_timeToBurst = m_burstDelay;
                            m_burstFiring = true;
                        }
                    }
                    return;
                default:
                    return;
                }
            }
        }

        public bool inRange
        {
            get
            {
                return m_inRange;
            }
        }

        public float range{
            get{return m_range;}
            set{m_range = value;}
        }
        public float damage{
            get{ return m_dmg; }
            set{ m_dmg = value; }
        }

        public float attackSpeed
        {
            get
            {
                return m_attackSpeed;
            }

            set
            {
                m_attackSpeed = value;
            }
        }

        public float fireCone{
            get { return m_fireCone; }
            set { m_fireCone = value; }
        }
        public float shootSpread{
            get { return m_shootSpread; }
            set { m_shootSpread = value; }
        }

        private bool TryToFire()
        {
            m_timeToNextAttack -= Time.deltaTime;
            if (m_timeToNextAttack <= 0)
            {
                // Only one shot per call: the loop stops at the first enemy that is in cone and
                // range, so list order sets the target priority.
                for (int i = 0, length = m_enemies.Count; i < length; i++) {
                    var enemy = m_enemies[i];
                    if ( enemy != null ) {
                        Vector2 heading = transform.up;
                        Vector2 distance = enemy.transform.position - gameObject.transform.position;
                        var range = distance.magnitude;
                        // Signed angle from the gun's up direction to the enemy via atan2(cross,
                        // dot); e.g. heading (0,1) and enemy offset (1,0) give atan2(-1,0) = -90°,
                        // so a fire cone of 90 or more allows the shot.
                        var angleInRadians = Mathf.Atan2(heading.x * distance.y - distance.x * heading.y, heading.x * distance.x + heading.y * distance.y) % (Mathf.PI * 2);
                        var angleInDegrees = angleInRadians * 57.2957795f;
                        var shootAngle = (enemy.transform.position - transform.position);
                        // World-space angle of the enemy measured from the +x axis, in degrees.
                        float absoluteAngle = Mathf.Atan2(shootAngle.y, shootAngle.x) * 57.2957795f;
                        m_inRange = m_fireCone >= Mathf.Abs(angleInDegrees) && range <= m_range;

                        if (m_inRange) {
                            Shoot(angleInDegrees, absoluteAngle, enemy);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected virtual void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
            AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsShoot, m_shootSounds, Random.Range(-m_shootRandomPitch, m_shootRandomPitch));
            // Random spread between -m_shootSpread and +m_shootSpread degrees, applied as a
            // rotation about z.
            float modifier = Random.value * m_shootSpread - Random.value * m_shootSpread;

            Vector3 shootVector = (enemy.transform.position - transform.position).normalized;
            shootVector = Quaternion.Euler(0, 0, modifier) * shootVector;

            LayerMask mask = enemy.mask;
            // Shifting the layer bits left by two adds layer n+2 for every layer n already in the
            // enemy mask, so the ray can stop on either.
            mask |= enemy.mask << 2;
            var hit = Physics2D.Raycast(gameObject.transform.position, shootVector, m_range, mask);

            // Recoil pushes the firing ship opposite the shot and is applied whether or not
            // anything is hit.
            var reverseVec = -shootVector.normalized * m_recoilForce;
            var push = -shootVector.normalized * m_recoilPush;
            m_ship.Impact(reverseVec, push, transform.position);

            if (hit.collider != null)
            {
                EffectManager.Instance.SpawnProjectile(m_projectilePrefab, transform.position, hit.point);

                var hitShip = hit.collider.gameObject.GetComponent<Ship>();
                if(hitShip != null)
                {
                    // A ray that stops on a friendly ship still draws the projectile effect but
                    // deals no damage or impact.
                    if(hitShip.side != m_side)
                    {
                        float lineLength = (hit.point - (Vector2)transform.position).magnitude;

                        // lineLength is passed with the hit point and direction so the ship can
                        // work out which cell was struck.
                        var pos = hitShip.GetCellPos(shootVector, hit.point, lineLength);
                        BattleManager.Instance.LastDamageDone(this);
                        hitShip.DealDamageAt(m_dmg, pos);
                        var dir = shootVector.normalized * m_impactForce;
                        var impactPush = shootVector.normalized * m_impactPush;
                        hitShip.Impact(dir, impactPush, hit.point);
                    }
                }
                else{
                    var shield = hit.collider.GetComponent<EnergyShield>();
                    if(shield != null) {
                        if (shield.side != m_side) {
                            shield.FlashPosition(hit.point);
                            // The shield gets the raw m_dmg; EnergyShield.TakeDamage applies the
                            // battle multiplier and its own armor.
                            shield.TakeDamage(m_dmg);
                        }
                    }
                    var scrap = hit.collider.GetComponent<Scrap>();
                    if ( scrap != null ) {
                        if ( scrap.side != m_side ) {
                            scrap.TakeDamage(m_dmg);
                        }
                    }
                }
            }
            else {
                // On a miss the effect is drawn out to full range and marked as not having hit
                // anything.
                var hitSomething = EffectManager.Instance.SpawnProjectile(m_projectilePrefab, transform.position, transform.position + shootVector * m_range);
                if ( hitSomething != null ) {
                    hitSomething.hitSomething = false;
                }
            }

            // TryToFire leaves the timer at or below zero, and only this line rearms it. An
            // override of Shoot that skips it would fire on every update.
            m_timeToNextAttack = randomizedAttackTime;
        }
        /// <summary>
        /// Same randomized formula as in StartBattle, with fresh random draws on every read.
        /// </summary>
        protected float randomizedAttackTime {
            get {
                    return m_attackSpeed + m_attackSpeed * m_randomMultiplier * Random.value - m_attackSpeed * m_randomMultiplier * Random.value;
            }
        }
        public float recoilPush{
            get { return m_recoilPush; }
            set { m_recoilPush = value; }
        }
        public float recoilForce{
            get { return m_recoilForce; }
            set { m_recoilForce = value; }
        }
        public float impactPush{
            get { return m_impactPush; }
            set { m_impactPush = value; }
        }
        public float impactForce{
            get { return m_impactForce; }
            set { m_impactForce = value; }
        }

        public FireMode fireMode
        {
            get
            {
                return m_fireMode;
            }
        }
        public float burstDelay
        {
            get{
                return m_burstDelay;
            }
        }
        public int burstFireCount
        {
            get
            {
                return m_burstFireCount;
            }
        }
    }
}
