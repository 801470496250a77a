/*
 * Caches one value per key, built on demand by the creator function. Get reads the current
 * dictionary without a lock. On a miss, AddValue takes the lock and either returns a value another
 * thread stored first or publishes a new copied dictionary, so a dictionary already visible to
 * readers is never changed.
 */
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
	internal class ThreadSafeStore<TKey, TValue>
	{
		private Dictionary<TKey, TValue> _store;
		private readonly object _lock = new object();
		private readonly Func<TKey, TValue> _creator;

		public ThreadSafeStore(Func<TKey, TValue> creator)
		{
		    if (creator == null)
		    {
		        throw new ArgumentNullException("creator");
		    }

		    _creator = creator;
		}

	    public TValue Get(TKey key)
	    {
	        if (_store == null)
	        {
	            return AddValue(key);
	        }

	        TValue value;
	        if (!_store.TryGetValue(key, out value))
	        {
	            return AddValue(key);
	        }

	        return value;
	    }

	    private TValue AddValue(TKey key)
	    {
	        // The creator runs outside the lock, so racing threads may each call it for one key;
	        // only the first stored result is kept.
	        TValue value = _creator(key);

	        lock (_lock)
	        {
	            if (_store == null)
	            {
	                _store = new Dictionary<TKey, TValue> {[key] = value};
	            }
	            else
	            {
	                TValue storedValue;
	                if (_store.TryGetValue(key, out storedValue))
	                {
	                    return storedValue;
	                }

	                _store = new Dictionary<TKey, TValue>(_store) {[key] = value};
	            }

	            return value;
	        }
	    }
	}
}
