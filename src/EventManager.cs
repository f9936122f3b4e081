/*
 * An event bus keyed by integer IDs, with 64 slots that each hold one combined delegate. All
 * listeners in a slot must share one Action signature: adding or removing with another type throws
 * ListenerException. Broadcasting with a mismatched type throws BroadcastException. The oneShot
 * option wraps a handler so that it removes itself after its first call. RemoveAllListeners
 * empties every slot by allocating a fresh array.
 */
using System;

public class ListenerException : Exception
{
	public ListenerException(string msg) : base(msg) { }
}

public class BroadcastException : Exception
{
	public BroadcastException(string msg) : base(msg) { }
}

public class InvalidGenericTypeException : Exception
{
	public InvalidGenericTypeException(string msg) : base(msg) { }
}

public class EventManager
{
	/// <summary>
	/// Event IDs index the array directly, so they must lie in 0 to 63.
	/// </summary>
	int numOfEventsOfThisType;
	Delegate[] eventHandlers;

	public EventManager()
	{
		init();
	}

	void init()
	{
		this.numOfEventsOfThisType = 64;
		eventHandlers = new Delegate[numOfEventsOfThisType];
	}

	/// <summary>
	/// Counts slots that have at least one listener, not the listeners themselves.
	/// </summary>
	int getCount()
	{
		int count = 0;
		for (int i = 0; i < eventHandlers.Length; i++)
		{
			if (eventHandlers[i] != null)
			{
				count++;
			}
		}

		return count;
	}

	void OnListenerAdding(int eventID, Delegate listenerBeingAdded)
	{
		Delegate d = eventHandlers[eventID];

		// The slot keeps the exact delegate type, so an Action<int> cannot join a slot already
		// holding Action listeners.
		if (d != null && d.GetType() != listenerBeingAdded.GetType())
			throw new ListenerException(string.Format("Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}", eventID, d.GetType().Name, listenerBeingAdded.GetType().Name));
	}

	void OnListenerRemoving(int eventID, Delegate listenerBeingRemoved)
	{
		Delegate d = eventHandlers[eventID];

		// Removing from an empty slot is silently ignored.
		if (d == null)
		{
			return;
		}
		else if (d.GetType() != listenerBeingRemoved.GetType())
			throw new ListenerException(
				string.Format("Attempting to remove listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}", eventID, d.GetType().Name, listenerBeingRemoved.GetType().Name));
	}

	public void AddListener(int eventName, Action handler,bool oneShot = false)
	{
		var evt =  eventName;
		if (oneShot)
		{
			// The lambda captures the variable, which by then holds handler plus remover; that
			// combined sequence is what Remove takes out, so both parts leave the slot after the
			// first call.
			handler += () => RemoveListener(eventName, handler);
		}
		OnListenerAdding(evt, handler);
		// Combining with an empty (null) slot just yields the handler.
		eventHandlers[evt] = (Action)Delegate.Combine((Action)eventHandlers[evt], handler);
	}
	//Ascoltatore dove il broadcast è di tipo T
	public void AddListener<T>(int eventName, Action<T> handler,bool oneShot = false)
	{
		var evt =  eventName;
		if (oneShot)
		{
			// A parameterless anonymous method converts to Action<T>, and here too it removes the
			// combined handler.
			handler += delegate { this.RemoveListener(eventName,handler); };
		}
		OnListenerAdding(evt, handler);
		eventHandlers[evt] = Delegate.Combine((Action<T>)eventHandlers[evt], handler);
	}
	//Ascoltatore dove il broadcast è di tipo T, e il tipo U come argomenti della funzione che ascolta
	public void AddListener<T,U>(int eventName, Action<T,U> handler,bool oneShot = false)
	{
		var evt =  eventName;
		if (oneShot)
		{
			handler += delegate { this.RemoveListener(eventName,handler); };
		}
		OnListenerAdding(evt, handler);
		eventHandlers[evt] = (Action<T,U>)Delegate.Combine((Action<T,U>)eventHandlers[evt], handler);
	}
	
	public void AddListener<T,U,V>(int eventName, Action<T,U,V> handler,bool oneShot = false)
	{
		var evt =  eventName;
		if (oneShot)
		{
			handler += delegate { this.RemoveListener(eventName,handler); };
		}
		OnListenerAdding(evt, handler);
		eventHandlers[evt] = (Action<T, U, V>)Delegate.Combine((Action<T, U, V>)eventHandlers[evt], handler);
	}
	public void RemoveAllListeners()
	{
		init();
	}
	public void RemoveListener(int eventName, Action handler)
	{
		var evt =  eventName;
		OnListenerRemoving(evt, handler);
		// When the last listener is removed the slot becomes null again, so a listener of any
		// signature may be added to it next.
		eventHandlers[evt] = (Action)Delegate.Remove((Action)eventHandlers[evt], handler);
	}

	public void RemoveListener<T>(int eventName, Action<T> handler)
	{
		var evt =  eventName;
		OnListenerRemoving(evt, handler);
		eventHandlers[evt] = (Action<T>)Delegate.Remove((Action<T>)eventHandlers[evt], handler);
	} 
	
	public void RemoveListener<T,U>(int eventName, Action<T,U> handler)
	{
		var evt =  eventName;
		OnListenerRemoving(evt, handler);
		eventHandlers[evt] = Delegate.Remove((Action<T,U>)eventHandlers[evt], handler);
	}
	
	public void RemoveListener<T,U,V>(int eventName, Action<T,U,V> handler)
	{
		var evt =  eventName;
		OnListenerRemoving(evt, handler);
		eventHandlers[evt] = (Action<T, U, V>)Delegate.Remove((Action<T, U, V>)eventHandlers[evt], handler);
	}


	static BroadcastException CreateBroadcastSignatureException(int eventID)
	{
		return new BroadcastException(string.Format("Broadcasting message for event \"{0}\" but listeners have a different signature than the broadcaster.", eventID));
	}
	
	public void Broadcast(int eventName)
	{
		var evt =  eventName;
		Delegate d = eventHandlers[evt];
		if (d != null)
		{
			// The as-cast yields null when the slot holds another signature, which triggers the
			// exception; an empty slot broadcasts nothing.
			Action callback = (d as Action);
			
			if (callback != null)
				callback();
			else
				throw CreateBroadcastSignatureException(evt);
		}
	}
	public void Broadcast<T>(int eventName, T arg1)
	{
		var evt =  eventName;
		Delegate d = eventHandlers[evt];
		if (d != null)
		{
			Action<T> callback = (d as Action<T>);
			
			if (callback != null)
			{
				// Listeners run in the order they were added, and an exception in one stops the
				// rest.
				callback(arg1);
			}
			else
				throw CreateBroadcastSignatureException(evt);
		}
	}
	
	public void Broadcast<T,U>(int eventName, T arg1, U arg2)
	{
		var evt =  eventName;
		Delegate d = eventHandlers[evt];
		if (d != null)
		{
			Action<T,U> callback = (d as Action<T,U>);
			
			if (callback != null)
			{
				callback(arg1, arg2);
			}
			else
				throw CreateBroadcastSignatureException(evt);
		}
	}
	
	public void Broadcast<T,U,V>(int eventName, T arg1, U arg2, V arg3)
	{
		var evt =  eventName;
		Delegate d = eventHandlers[evt];
		if (d != null)
		{
			Action<T, U, V> callback = (d as Action<T, U, V>);
			
			if (callback != null)
			{
				callback(arg1, arg2, arg3);
			}
			else
				throw CreateBroadcastSignatureException(evt);
		}
	}
}
