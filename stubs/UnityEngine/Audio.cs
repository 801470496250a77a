// Stand-in for the Unity engine: audio sources, clips and mixers keep their settings; no sound is made.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public int priority { get; set; } = 128;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		bool m_playing;
		float m_endTime;

		// A clip that is not looped stops by itself once its length has played.
		public bool isPlaying => m_playing && (loop || Time.time <= m_endTime);

		public void Play()
		{
			m_playing = true;
			m_endTime = Time.time + (clip != null ? clip.length : 0f);
		}

		public void Stop()
		{
			m_playing = false;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Dictionary<string, float> m_floats = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			m_floats[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) => m_floats.TryGetValue(name, out value);
	}

	public class AudioMixerGroup : Object
	{
	}
}
