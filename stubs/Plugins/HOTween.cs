// Stands in for the HOTween tween engine (Holoville.HOTween): tweens run on the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}
}

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInOutExpo
	}

	public enum TweenType
	{
		To
	}

	public interface IHOTweenComponent
	{
		// Advances by dt; false once done.
		internal bool Step(float dt);
	}

	public class TweenParms
	{
		internal string m_prop;
		internal object m_value;
		internal bool m_relative;
		internal EaseType m_ease;
		internal float m_delay;
		internal TweenDelegate.TweenCallback m_onComplete;

		public TweenParms Prop(string name, object value)
		{
			m_prop = name;
			m_value = value;
			return this;
		}

		public TweenParms Ease(EaseType ease)
		{
			m_ease = ease;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
		{
			m_onComplete = callback;
			return this;
		}
	}

	public static class HOTween
	{
		private static readonly List<IHOTweenComponent> s_running = new List<IHOTweenComponent>();
		private static Runner s_runner;
		private static bool s_overwrite;

		public static void Init(bool permanentInstances, bool renameInstances, bool allowOverwriteManager)
		{
			// permanentInstances and renameInstances are ignored here, and only the overwrite flag
			// is kept.
			s_overwrite = allowOverwriteManager;
		}

		public static Tweener To(object target, float duration, string prop, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(prop, endValue));
		}

		public static Tweener To(object target, float duration, string prop, object endValue, bool isRelative, EaseType ease, float delay)
		{
			return To(target, duration, new TweenParms { m_prop = prop, m_value = endValue, m_relative = isRelative, m_ease = ease, m_delay = delay });
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			Tweener tweener = new Tweener(target, null, null, duration, parms);
			Play(tweener);
			return tweener;
		}

		public static int Kill(object target)
		{
			return s_running.RemoveAll(c => c is Tweener t && t.m_prop != null && ReferenceEquals(t.m_target, target));
		}

		internal static void Play(IHOTweenComponent tween)
		{
			if (s_runner == null)
			{
				s_running.Clear();
				GameObject holder = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(holder);
				s_runner = holder.AddComponent<Runner>();
			}
			if (!s_running.Contains(tween))
			{
				s_running.Add(tween);
			}
		}

		internal static void Stop(IHOTweenComponent tween)
		{
			s_running.Remove(tween);
		}

		// A tween starting on a property kills the running ones on the same property (overwrite manager).
		internal static void Overwrite(Tweener tweener)
		{
			if (s_overwrite && tweener.m_prop != null)
			{
				s_running.RemoveAll(c => c != tweener && c is Tweener t && t.m_prop == tweener.m_prop && t.Started && ReferenceEquals(t.m_target, tweener.m_target));
			}
		}

		private class Runner : MonoBehaviour
		{
			private void Update()
			{
				float dt = Time.deltaTime;
				foreach (IHOTweenComponent tween in s_running.ToArray())
				{
					if (s_running.Contains(tween) && !tween.Step(dt))
					{
						s_running.Remove(tween);
					}
				}
			}
		}
	}

	public class Tweener : IHOTweenComponent
	{
		internal readonly object m_target;
		internal string m_prop;
		private Func<object> m_get;
		private Action<object> m_set;
		private object m_endValue;
		private bool m_relative;
		private EaseType m_ease;
		private float m_delay;
		private float m_duration;
		private float m_time;
		private TweenDelegate.TweenCallback m_onComplete;
		private object m_startValue;
		private float[] m_from;
		private float[] m_to;

		// get/set given: a tween over accessors (DOTween.To); otherwise parms names the target's property or field.
		internal Tweener(object target, Func<object> get, Action<object> set, float duration, TweenParms parms)
		{
			m_target = target;
			m_get = get;
			m_set = set;
			Change(duration, parms);
		}

		public float elapsed
		{
			get { return Math.Clamp(m_time - m_delay, 0f, m_duration); }
		}

		internal float Length
		{
			get { return m_delay + m_duration; }
		}

		internal bool Started
		{
			get { return m_from != null; }
		}

		public void ResetAndChangeParms(TweenType tweenType, float duration, TweenParms parms)
		{
			Change(duration, parms);
			HOTween.Play(this);
		}

		private void Change(float duration, TweenParms parms)
		{
			if (parms.m_prop != null && parms.m_prop != m_prop)
			{
				m_prop = parms.m_prop;
				const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
				PropertyInfo property = m_target.GetType().GetProperty(m_prop, flags);
				FieldInfo field = m_target.GetType().GetField(m_prop, flags);
				m_get = () => property != null ? property.GetValue(m_target) : field.GetValue(m_target);
				m_set = v => { if (property != null) property.SetValue(m_target, v); else field.SetValue(m_target, v); };
			}
			m_endValue = parms.m_value;
			m_relative = parms.m_relative;
			m_ease = parms.m_ease;
			m_delay = parms.m_delay;
			m_onComplete = parms.m_onComplete;
			m_duration = duration;
			m_time = 0f;
			m_from = null;
		}

		bool IHOTweenComponent.Step(float dt)
		{
			return !GoTo(m_time + dt);
		}

		// Puts the tween at the given time (delay included); true once it has ended.
		internal bool GoTo(float time)
		{
			if (m_target is UnityEngine.Object obj && obj == null)
			{
				return true;
			}
			m_time = time;
			if (time < m_delay)
			{
				return false;
			}
			if (m_from == null)
			{
				m_startValue = m_get();
				m_from = Parts(m_startValue);
				m_to = Parts(m_endValue);
				for (int i = 0; m_relative && i < m_to.Length; i++)
				{
					m_to[i] += m_from[i];
				}
				HOTween.Overwrite(this);
			}
			bool done = time >= Length;
			float f = done ? 1f : Eased((time - m_delay) / m_duration);
			m_set(Value(f, done));
			if (done && m_onComplete != null)
			{
				m_onComplete();
			}
			return done;
		}

		private object Value(float f, bool done)
		{
			if (m_endValue is string end)
			{
				string start = (string)m_startValue ?? "";
				int n = (int)Math.Round(end.Length * f);
				return end.Substring(0, n) + (start.Length > n ? start.Substring(n) : "");
			}
			float[] v = new float[m_from.Length];
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = done ? m_to[i] : m_from[i] + (m_to[i] - m_from[i]) * f;
			}
			// Only float, Vector2, Vector3, Color and string values are tweened here, while
			// HOTween's plug-ins also cover types such as int, Quaternion and Rect, which fail in
			// this stub.
			switch (m_startValue)
			{
				case Vector2 _: return new Vector2(v[0], v[1]);
				case Vector3 _: return new Vector3(v[0], v[1], v[2]);
				case Color _: return new Color(v[0], v[1], v[2], v[3]);
				default: return v[0];
			}
		}

		private static float[] Parts(object value)
		{
			switch (value)
			{
				case string _: return new float[0];
				case Vector2 v: return new[] { v.x, v.y };
				case Vector3 v: return new[] { v.x, v.y, v.z };
				case Color c: return new[] { c.r, c.g, c.b, c.a };
				default: return new[] { Convert.ToSingle(value) };
			}
		}

		private float Eased(float t)
		{
			switch (m_ease)
			{
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseOutQuad: return t * (2f - t);
				case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				case EaseType.EaseInOutExpo: return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, 10f - 20f * t);
				default: return t;
			}
		}
	}

	public class Sequence : IHOTweenComponent
	{
		// Tweens by start time, in start order.
		private readonly List<KeyValuePair<float, Tweener>> m_tweens = new List<KeyValuePair<float, Tweener>>();
		private float m_duration;
		private float m_time;
		private int m_loopsDone;
		public int loops = 1;

		public float Append(IHOTweenComponent tween)
		{
			return Insert(m_duration, tween);
		}

		public float AppendInterval(float duration)
		{
			m_duration += duration;
			return m_duration;
		}

		public float Insert(float time, IHOTweenComponent tween)
		{
			// A nested Sequence throws InvalidCastException here, while HOTween lets a sequence
			// hold other sequences.
			Tweener tweener = (Tweener)tween;
			HOTween.Stop(tweener);
			m_tweens.Insert(m_tweens.FindLastIndex(e => e.Key <= time) + 1, new KeyValuePair<float, Tweener>(time, tweener));
			m_duration = Math.Max(m_duration, time + tweener.Length);
			return m_duration;
		}

		public void Play()
		{
			HOTween.Play(this);
		}

		public void Pause()
		{
			HOTween.Stop(this);
		}

		public void Kill()
		{
			// This only stops the sequence, so a later Play resumes it, whereas HOTween's Kill
			// ends it for good.
			HOTween.Stop(this);
		}

		bool IHOTweenComponent.Step(float dt)
		{
			float from = m_time;
			m_time += dt;
			// A loops value of -1, which HOTween reads as endless, plays once here.
			while (m_time >= m_duration && m_loopsDone + 1 < loops)
			{
				Run(from, m_duration);
				m_loopsDone++;
				m_time -= m_duration;
				from = 0f;
			}
			Run(from, Math.Min(m_time, m_duration));
			return m_time < m_duration;
		}

		// Moves the tweens that run at some point in (from, to].
		private void Run(float from, float to)
		{
			foreach (KeyValuePair<float, Tweener> e in m_tweens)
			{
				if (e.Key <= to && e.Key + e.Value.Length > from)
				{
					e.Value.GoTo(to - e.Key);
				}
			}
		}
	}
}
