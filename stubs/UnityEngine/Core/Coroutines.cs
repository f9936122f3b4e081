// Stand-in for Unity's coroutine and yield types and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int phase, due;
		internal Func<bool> ready;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal void Stop() => done = true;
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> handlers;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value?.Invoke(this); else handlers += value; }
			remove { handlers -= value; }
		}
		internal void Complete()
		{
			isDone = true;
			progress = 1;
			var h = handlers;
			handlers = null;
			try { h?.Invoke(this); } catch (Exception e) { World.Report(e); }
		}
	}
}
