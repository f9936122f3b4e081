// Stand-in for UnityEngine.Playables: playables, graph, behaviours, frame data and assets.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }
	public enum DirectorWrapMode { Hold, Loop, None }
	public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

	/// <summary>
	/// Only frameId and deltaTime exist here, while Unity's FrameData also reports weight,
	/// effectiveWeight and evaluationType.
	/// </summary>
	public struct FrameData
	{
		public ulong frameId { get; internal set; }
		public float deltaTime { get; internal set; }
	}

	internal class PlayableNode
	{
		public PlayableGraph Graph;
		public IPlayableBehaviour Behaviour;
		public Playable[] Inputs;
		public float[] Weights;
		public double Time, PreviousTime, Duration = double.PositiveInfinity;

		public PlayableNode(PlayableGraph graph, IPlayableBehaviour behaviour, int inputCount)
		{
			Graph = graph;
			Behaviour = behaviour;
			Inputs = new Playable[Math.Max(0, inputCount)];
			Weights = new float[Inputs.Length];
		}

		public void Connect(int port, Playable input, float weight)
		{
			if (port >= Inputs.Length)
			{
				Array.Resize(ref Inputs, port + 1);
				Array.Resize(ref Weights, port + 1);
			}
			Inputs[port] = input;
			Weights[port] = weight;
		}
	}

	internal class GraphData
	{
		public IExposedPropertyTable Resolver;
		public bool Valid = true;
		public Playable Root;
		public List<KeyValuePair<Object, Playable>> Outputs = new List<KeyValuePair<Object, Playable>>();
	}

	public struct PlayableGraph
	{
		internal GraphData data;
		internal static PlayableGraph Create(IExposedPropertyTable resolver) => new PlayableGraph { data = new GraphData { Resolver = resolver } };
		public IExposedPropertyTable GetResolver() => data?.Resolver;
		public bool IsValid() => data != null && data.Valid;
		public void Destroy()
		{
			if (data != null)
			{
				data.Valid = false;
			}
		}
		internal void AddOutput(Object key, Playable source) => data.Outputs.Add(new KeyValuePair<Object, Playable>(key, source));
	}

	public struct Playable
	{
		internal PlayableNode node;
		internal Playable(PlayableNode n) { node = n; }
		public static Playable Null => default;
		public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(new PlayableNode(graph, null, inputCount));
		internal IPlayableBehaviour behaviour => node?.Behaviour;
		public bool IsNull() => node == null;
		public PlayableGraph GetGraph() => node?.Graph ?? default;
		public int GetInputCount() => node?.Inputs.Length ?? 0;
		public Playable GetInput(int inputIndex) => node != null && inputIndex >= 0 && inputIndex < node.Inputs.Length ? node.Inputs[inputIndex] : Null;
		public float GetInputWeight(int inputIndex) => node != null && inputIndex >= 0 && inputIndex < node.Weights.Length ? node.Weights[inputIndex] : 0f;
		public void SetInputWeight(int inputIndex, float weight) => node.Weights[inputIndex] = weight;
		public double GetTime() => node?.Time ?? 0;
		public void SetTime(double value)
		{
			node.PreviousTime = node.Time;
			node.Time = value;
		}
		public void SetDuration(double value) => node.Duration = value;
	}

	/// <summary>
	/// Only these three callbacks exist here, while Unity's IPlayableBehaviour also has graph start
	/// and stop, behaviour play and pause, and destroy callbacks.
	/// </summary>
	public interface IPlayableBehaviour
	{
		void OnPlayableCreate(Playable playable);
		void PrepareFrame(Playable playable, FrameData info);
		void ProcessFrame(Playable playable, FrameData info, object playerData);
	}

	public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
	{
		public virtual void OnPlayableCreate(Playable playable) { }
		public virtual void PrepareFrame(Playable playable, FrameData info) { }
		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
		public virtual object Clone() => MemberwiseClone();
	}

	public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
	{
		PlayableNode node;

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			T behaviour = template == null ? new T() : template is ICloneable c ? (T)c.Clone() : template;
			var p = new ScriptPlayable<T> { node = new PlayableNode(graph, behaviour, inputCount) };
			behaviour.OnPlayableCreate(p);
			return p;
		}

		public T GetBehaviour() => node?.Behaviour as T;
		public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);

		public static explicit operator ScriptPlayable<T>(Playable playable)
		{
			if (playable.node != null && !(playable.node.Behaviour is T))
			{
				throw new InvalidCastException("Can't cast Playable to ScriptPlayable<" + typeof(T).Name + ">");
			}
			return new ScriptPlayable<T> { node = playable.node };
		}
	}

	public struct PlayableBinding
	{
		public Object sourceObject { get; internal set; }
		public string streamName { get; internal set; }
	}

	public abstract class PlayableAsset : ScriptableObject
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
		public virtual double duration => double.PositiveInfinity;
		public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
	}
}
