// Stand-in for the Unity engine: animators and particle systems record what they are told; nothing plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public string CurrentState { get; private set; }
		public string LastTrigger { get; private set; }
		public float speed { get; set; } = 1f;

		public void Play(string stateName)
		{
			CurrentState = stateName;
		}

		/// <summary>
		/// Keeps only the latest name and never clears it, while Unity keeps a trigger set until a
		/// transition consumes it.
		/// </summary>
		public void SetTrigger(string name)
		{
			LastTrigger = name;
		}
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float lifetime, startLifetime, size, rotation;
			public Color32 color;
		}

		List<Particle> m_particles = new List<Particle>();
		public bool isPlaying { get; private set; }
		public float time { get; set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Clear()
		{
			m_particles.Clear();
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			m_particles.Add(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color });
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles = new List<Particle>(particles[..size]);
		}
	}
}
