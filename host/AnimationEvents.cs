// Stands in for the animation clips' events: when the Animator enters a state ("" = its default state), the named
// method runs on the object's components once the clip's length has passed.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public class AnimationEvents : MonoBehaviour
	{
		public Dictionary<string, string> events = new Dictionary<string, string>();
		public float length = 0.5f;
		string m_state;
		float m_left = -1f;

		void OnEnable()
		{
			m_state = GetComponent<Animator>().CurrentState;
			m_left = events.ContainsKey(m_state ?? "") ? length : -1f;
		}

		void Update()
		{
			string state = GetComponent<Animator>().CurrentState;
			if (state != m_state)
			{
				m_state = state;
				m_left = events.ContainsKey(state ?? "") ? length : -1f;
			}
			if (m_left >= 0f && (m_left -= Time.deltaTime) < 0f)
			{
				foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
				{
					mb.GetType().GetMethod(events[m_state ?? ""], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
				}
			}
		}
	}
}
