using UnityEngine;

/// <summary>
/// A pooled battle effect (EffectManager): it switches itself off m_lifetime seconds after it was spawned or its
/// lifetime was last reset.
/// </summary>
public class Effect : MonoBehaviour
{
	[SerializeField]
	protected float m_lifetime = 1f;
	protected float m_timeLeft;

	protected void OnEnable()
	{
		ResetLifetime();
	}

	protected virtual void Update()
	{
		m_timeLeft -= Time.deltaTime;
		if (m_timeLeft <= 0)
		{
			Expire();
		}
	}

	protected virtual void Expire()
	{
		gameObject.SetActive(false);
	}

	public void ResetLifetime()
	{
		m_timeLeft = m_lifetime;
	}
}
