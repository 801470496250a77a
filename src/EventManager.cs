using System;
using System.Collections.Generic;

public static class EventManager
{
	public interface IEvent
	{
	}

	// Handlers of one event type are kept as one multicast delegate: it is immutable, so a Send runs over the
	// handlers attached when it began, whatever they attach or detach meanwhile.
	private static Dictionary<Type, Delegate> m_handlers = new Dictionary<Type, Delegate>();
	private static Dictionary<Type, Action<Delegate, IEvent>> m_invokers = new Dictionary<Type, Action<Delegate, IEvent>>();

	public static void Attach<T>(Action<T> handler) where T : IEvent
	{
		Delegate handlers;
		m_handlers.TryGetValue(typeof(T), out handlers);
		m_handlers[typeof(T)] = Delegate.Combine(handlers, handler);
		m_invokers[typeof(T)] = (d, e) => ((Action<T>)d)((T)e);
	}

	public static void Detach<T>(Action<T> handler) where T : IEvent
	{
		Delegate handlers;
		if (m_handlers.TryGetValue(typeof(T), out handlers))
		{
			m_handlers[typeof(T)] = Delegate.Remove(handlers, handler);
		}
	}

	public static void Send<T>(T evnt) where T : IEvent
	{
		Delegate handlers;
		if (m_handlers.TryGetValue(evnt.GetType(), out handlers) && handlers != null)
		{
			m_invokers[evnt.GetType()](handlers, evnt);
		}
	}
}
