/*
 * Heals the ship's damaged modules from a finite pool, m_maxHeal, and does nothing once the pool
 * is no longer positive. While fewer than m_maxPatients modules are listed, each update adds one
 * random damaged, alive module that is not already listed. Each listed module then gains up to
 * m_healSpeed per second, and every point healed is subtracted from the pool. Particles mark the
 * healing, and full or dead modules are removed after the loop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class RepairBay : Module
    {
        [SerializeField] float m_maxHeal;
        [SerializeField] float m_healSpeed;
        [SerializeField] int m_maxPatients;
        [SerializeField] ParticleSystem m_particleSystem;

        float m_particleDelay;

        List<Module> m_healingModules = new List<Module>();

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();

            if (m_maxHeal > 0)
            {
                if(m_healingModules.Count < m_maxPatients)
                {
                    Module mod = m_ship.GetRandomDamagedAliveModule();
                    if(mod != null && m_healingModules.Contains(mod) == false)
                    {
                        m_healingModules.Add(mod);
                    }
                }
                foreach(Module module in m_healingModules)
                {
                    float amountNeeded = module.maxHealth - module.health;
                    // The heal is capped by the missing health and by the per-frame amount: with 3
                    // health missing, m_healSpeed 10 and a frame of 0.5 s, the cap is 5 and 3 is
                    // healed.
                    float amountToHeal = Mathf.Clamp(amountNeeded, 0, m_healSpeed * Time.deltaTime);
                    module.health += amountToHeal;
                    m_maxHeal -= amountToHeal;

                    // The particle delay is shared by all patients and lowered once per patient,
                    // so with 3 patients and 0.02 s frames it drops by 0.06 per frame.
                    m_particleDelay -= Time.deltaTime;
                    if(m_particleDelay < 0 && module != null)
                    {
                        m_particleDelay = .1f;
                        Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                        dir = dir.normalized * Random.Range(.5f, 2f);
                        m_particleSystem.Emit(module.transform.position, dir, 1.2f, .7f, Color.white);
                    }
                }

                // Removal happens after the foreach, because changing a list while enumerating it
                // throws; modules at or above max health, or at zero or less, leave the list.
                m_healingModules.RemoveAll((Module m)=> { return m.health >= m.maxHealth || m.health <= 0; });
            }
        }
    }
}
