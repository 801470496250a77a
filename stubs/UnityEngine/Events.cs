// Stand-in for the Unity engine: UnityEngine.Events (callbacks set at run time) and the UnityEngine.Analytics namespace.
using System;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners live in a delegate field: they are set at run time, so Instantiate does not copy them.
	public abstract class UnityEventBase
	{
		protected Delegate m_calls;

		public void RemoveAllListeners()
		{
			m_calls = null;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			m_calls = Delegate.Combine(m_calls, call);
		}

		public void RemoveListener(UnityAction call)
		{
			m_calls = Delegate.Remove(m_calls, call);
		}

		public void Invoke()
		{
			((UnityAction)m_calls)?.Invoke();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			m_calls = Delegate.Combine(m_calls, call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			m_calls = Delegate.Remove(m_calls, call);
		}

		public void Invoke(T0 arg0)
		{
			((UnityAction<T0>)m_calls)?.Invoke(arg0);
		}
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
	}
}
