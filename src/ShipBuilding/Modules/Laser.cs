using UnityEngine;

namespace ShipBuilding.Modules
{
	/// <summary>
	/// A gun whose shot, hitting as a Gun's does, holds a beam on the target for m_duration seconds.
	/// </summary>
	public class Laser : Gun
	{
		[SerializeField] float m_duration;
		[SerializeField] LaserEffect m_beamPrefab;
		LaserEffect m_beam;
		Ship m_target;
		float m_beamTimeLeft;

		public float duration
		{
			get { return m_duration; }
			set { m_duration = value; }
		}

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
		{
			base.Shoot(relativeAngle, absoluteAngle, enemy);
			m_target = enemy;
			m_beamTimeLeft = m_duration;
			m_beam = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_beamPrefab, transform.position) as LaserEffect;
		}

		protected override void ModuleUpdate()
		{
			base.ModuleUpdate();
			m_beamTimeLeft -= Time.deltaTime;
			if (m_beam != null && m_target != null && m_beamTimeLeft > 0)
			{
				m_beam.SetPoints(transform.position, m_target.transform.position);
				m_beam.ResetLifetime();
			}
		}
	}
}
