/*
 * Pools projectile instances per prefab, keyed by the prefab's index in m_poolList. Spawn reuses
 * the first inactive instance in that prefab's list, or else instantiates a new one and adds it to
 * the list. Callers release an instance by deactivating its GameObject.
 */
using System.Collections.Generic;
using ShipBuilding.Projectiles;
using UnityEngine;

public class ProjectileCache : NonPersistentSingleton<ProjectileCache> {
    private Dictionary<int, List<Projectile>> m_pool = new Dictionary<int,List<Projectile>>();

    [SerializeField] private List<Projectile> m_poolList;

    public Projectile Spawn(Projectile projectile, Transform parent = null)
    {
        // A prefab that is not in m_poolList gets index -1, so all such prefabs share one list.
        int id = m_poolList.IndexOf(projectile);
        AssertPool(projectile);
        foreach (var projectileInstance in m_pool[id])
        {
            if ((projectileInstance.gameObject.activeSelf == false))
            {
                projectileInstance.transform.parent = parent;
                projectileInstance.gameObject.SetActive(true);
                return projectileInstance;
            }
        }

        Projectile instance = Instantiate(projectile);
        instance.transform.parent = parent;
        m_pool[id].Add(instance);
        return instance;
    }

    private void AssertPool(Projectile projectile)
    {
        int id = m_poolList.IndexOf(projectile);
        if ((m_pool.ContainsKey(id) == false))
        {
            m_pool.Add(id, new List<Projectile>());
        }
    }
}
