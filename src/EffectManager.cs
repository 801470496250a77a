/*
 * Keeps one list for each effect prefab, holding every instance made from it. Spawn reuses the
 * first instance that has switched itself off and only instantiates when every instance in the
 * list is active. The projectile and explosion helpers spawn through Spawn, then aim or scale
 * whatever it returns.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the battle effects from pools: an effect that has switched itself off is reused for its prefab.
/// </summary>
public class EffectManager : NonPersistentSingleton<EffectManager>
{
	/// <summary>
	/// Keyed by the prefab asset. The lists only grow, because nothing here destroys an instance.
	/// </summary>
	private readonly Dictionary<Effect, List<Effect>> m_pool = new Dictionary<Effect, List<Effect>>();

	public Effect Spawn(Effect prefab, Vector3 position)
	{
		if (prefab == null)
		{
			return null;
		}
		List<Effect> pool;
		if (!m_pool.TryGetValue(prefab, out pool))
		{
			pool = new List<Effect>();
			m_pool.Add(prefab, pool);
		}
		Effect effect = pool.Find(e => !e.gameObject.activeSelf);
		if (effect == null)
		{
			effect = Instantiate(prefab);
			pool.Add(effect);
		}
		effect.transform.position = position;
		effect.gameObject.SetActive(true);
		return effect;
	}

	public ProjectileEffect SpawnProjectile(ProjectileEffect prefab, Vector3 from, Vector3 to)
	{
		ProjectileEffect effect = Spawn(prefab, from) as ProjectileEffect;
		if (effect != null)
		{
			effect.SetPoints(from, to);
		}
		return effect;
	}

	public void SpawnExplosion(float radius, Effect prefab, Vector3 position)
	{
		Effect effect = Spawn(prefab, position);
		if (effect != null)
		{
			effect.transform.localScale = Vector3.one * radius;
		}
	}
}
