// Stands in for the clips that show or hide objects: when the Animator enters one of the states, the objects are set
// active (true) or inactive (false), in the frame's animation step (after Update and the coroutines).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public class AnimationShows : MonoBehaviour
	{
		public Dictionary<string, bool> states = new Dictionary<string, bool>();
		public List<GameObject> objects = new List<GameObject>();
		string m_state;

		void LateUpdate()
		{
			string state = GetComponent<Animator>().CurrentState;
			if (state != m_state && states.TryGetValue(state ?? "", out bool shown))
			{
				objects.ForEach(o => o.SetActive(shown));
			}
			m_state = state;
		}
	}
}
