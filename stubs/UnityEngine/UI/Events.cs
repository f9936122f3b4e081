// Stand-in for UnityEngine.Events: UnityEvent runtime listeners (not copied by Instantiate) and the UnityAction delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// Holds runtime listeners only; Unity's events also invoke persistent listeners set in the
		/// Inspector.
		/// </summary>
		[NonSerialized] List<Delegate> calls;

		protected void AddCall(Delegate call)
		{
			if (call != null) (calls ??= new List<Delegate>()).Add(call);
		}

		protected void RemoveCall(Delegate call)
		{
			if (call != null && calls != null) calls.RemoveAll(c => c.Equals(call));
		}

		protected Delegate[] Calls()
		{
			return calls == null ? Array.Empty<Delegate>() : calls.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { foreach (UnityAction c in Calls()) c(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Calls()) c(arg0, arg1); }
	}
}
