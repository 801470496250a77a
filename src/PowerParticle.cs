/*
 * Moves a particle toward the power meter's position and destroys it on arrival. Start picks the
 * target and a random initial velocity. Each Update damps the velocity, pushes it toward the
 * target on each axis separately, and moves the particle by it.
 */
using Holoville.HOTween;
using System;
using UI.Popup;
using UnityEngine;

public class PowerParticle : MonoBehaviour
{
	#region Variables
	private Vector3	m_targetPos;
	[SerializeField]
	private float	m_startVelocity;
	[SerializeField]
	private float	m_acceleration;
	[SerializeField]
	private float	m_velocityDampen;
	private Vector2	m_velocity;
	private float	m_scaleMultiplier;
	#endregion



	#region MonoBehaviour functions
	private void	Start()
	{
		m_scaleMultiplier = Camera.main.orthographicSize / 5.59f;
		// The meter position is scaled by the camera's orthographic size relative to 5.59 and
		// offset by the camera position. The particle keeps its own z, so the distance check
		// ignores depth.
		m_targetPos = NonPersistentSingleton<PowerMeter>.Instance.transform.position * m_scaleMultiplier + Camera.main.transform.position;
		m_targetPos.z = transform.position.z;
		m_velocity = new Vector2(UnityEngine.Random.Range(0f, m_startVelocity), UnityEngine.Random.Range(-m_startVelocity, 0f));
	}

	private void	Update()
	{
		// The damping factor is applied once per frame and is not scaled by Time.deltaTime.
		m_velocity *= m_velocityDampen;

		// Move towards target
		Vector3 pos = transform.position;
		if (pos.x < m_targetPos.x)
			m_velocity.x += m_acceleration * Time.deltaTime;
		else
			m_velocity.x -= m_acceleration * Time.deltaTime;
		if (pos.y < m_targetPos.y)
			m_velocity.y += m_acceleration * Time.deltaTime;
		else
			m_velocity.y -= m_acceleration * Time.deltaTime;
		transform.position += (Vector3)m_velocity * Time.deltaTime;
		if (Vector3.Distance(transform.position, m_targetPos) < 0.7f)
			Destroy(gameObject);
	}
	#endregion
}
