/*
 * Each shot takes m_junkCount scrap objects from the projectile cache and launches them from the
 * gun. For every piece, the shot direction is aimed at the enemy with a random spread, then turned
 * further by the same random angle used to rotate the sprite. The piece is pushed with a random
 * force and given its side, layer, sprite, hit points and lifetime. The reload timer is set before
 * the pieces are spawned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class ScrapLauncher : Gun
    {
        [SerializeField] int m_junkCount;

        [SerializeField] Scrap m_scrapPrefab;
        [SerializeField] float m_scrapHP;
        [SerializeField] float m_scrapLifetime;
        [SerializeField] int m_scrapForceMin;
        [SerializeField] int m_scrapForceMax;

        [SerializeField] List<Sprite> m_scrapSpriteList = new List<Sprite>();

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            DebugWrapper.Log("SHOOTING CRAP!");

            m_timeToNextAttack = randomizedAttackTime;

            for (int i = 0; i < m_junkCount; i++)
            {
                // The offset from the enemy direction is the same symmetric spread used by the
                // other guns, in -spread..spread.
                float aimAngle = Random.value * m_shootSpread - Random.value * m_shootSpread;
                Vector3 shootDirection = (enemy.transform.position - transform.position).normalized;
                shootDirection = Quaternion.Euler(0, 0, aimAngle) * shootDirection;

                Scrap scrap = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_scrapPrefab) as Scrap;

                scrap.transform.position = transform.position;
                scrap.SetSide(m_side);
                scrap.SetLayer(m_side);
                // The integer Random.Range excludes its maximum, so the index runs from 0 to Count
                // - 1; the sprite list must hold at least one sprite.
                scrap.SetSprite(m_scrapSpriteList[Random.Range(0, m_scrapSpriteList.Count)]);
                // With integer arguments the range is 0 to 358 whole degrees.
                float angle = Random.Range(0, 359);
                // The direction is turned by -angle while the sprite is turned by +angle. The
                // integer force range likewise excludes m_scrapForceMax, so a 10..20 range gives
                // 10 to 19.
                shootDirection = Quaternion.Euler(0, 0,-angle) * shootDirection;
                scrap.gameObject.transform.eulerAngles = new Vector3(0, 0, angle);
                scrap.AddForce(shootDirection * Random.Range(m_scrapForceMin, m_scrapForceMax));
                scrap.SetHp(m_scrapHP);
                scrap.SetLifeTime(m_scrapLifetime);
            }

        }
    }
}
