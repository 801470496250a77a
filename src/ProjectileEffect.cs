using UnityEngine;

/// <summary>
/// A shot's tracer: it flies from the gun to the end point over its lifetime and, when it hit something, leaves
/// the hit effect there.
/// </summary>
public class ProjectileEffect : Effect
{
	[SerializeField]
	private Effect m_hitEffect;
	private Vector3 m_from;
	private Vector3 m_to;

	public bool hitSomething { get; set; }

	public void SetPoints(Vector3 from, Vector3 to)
	{
		m_from = from;
		m_to = to;
		hitSomething = true;
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg - 90f);
	}

	protected override void Update()
	{
		transform.position = m_to + (m_from - m_to) * (m_timeLeft / m_lifetime);
		base.Update();
	}

	protected override void Expire()
	{
		if (hitSomething)
		{
			NonPersistentSingleton<EffectManager>.Instance.Spawn(m_hitEffect, m_to);
		}
		base.Expire();
	}
}
