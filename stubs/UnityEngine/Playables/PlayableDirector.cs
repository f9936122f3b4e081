// Stand-in for UnityEngine.Playables.PlayableDirector: builds and plays a playable asset's graph frame by frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public class PlayableDirector : Behaviour, IExposedPropertyTable
	{
		public bool playOnAwake = true;
		public DirectorUpdateMode timeUpdateMode = DirectorUpdateMode.GameTime;
		public DirectorWrapMode extrapolationMode = DirectorWrapMode.Hold;
		public double initialTime;
		[SerializeField] PlayableAsset m_PlayableAsset;
		[SerializeField] List<Object> bindingKeys = new List<Object>(), bindingValues = new List<Object>();
		[SerializeField] List<string> referenceNames = new List<string>();
		[SerializeField] List<Object> referenceValues = new List<Object>();
		[NonSerialized] PlayableGraph graph;
		[NonSerialized] PlayState m_State;
		[NonSerialized] double m_Time;
		[NonSerialized] bool advance, deferred;
		[NonSerialized] ulong frameId;
		[field: NonSerialized] public event Action<PlayableDirector> played, paused, stopped;

		public PlayableAsset playableAsset
		{
			get => m_PlayableAsset;
			set
			{
				if (value != m_PlayableAsset && graph.IsValid())
				{
					graph.Destroy();
					m_State = PlayState.Paused;
				}
				m_PlayableAsset = value;
			}
		}
		public PlayState state => m_State;
		public double time { get => m_Time; set => m_Time = value; }
		public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0;

		void OnEnable()
		{
			if (playOnAwake && m_PlayableAsset != null)
			{
				Play();
			}
		}

		void OnDisable()
		{
			if (graph.IsValid())
			{
				Stop();
			}
		}

		void Build()
		{
			graph = PlayableGraph.Create(this);
			graph.data.Root = m_PlayableAsset.CreatePlayable(graph, gameObject);
			advance = false;
		}

		public void Play()
		{
			if (m_PlayableAsset == null)
			{
				return;
			}
			if (!graph.IsValid())
			{
				m_Time = initialTime;
				Build();
			}
			if (m_State != PlayState.Playing)
			{
				m_State = PlayState.Playing;
				played?.Invoke(this);
			}
		}

		public void Pause()
		{
			if (graph.IsValid() && m_State == PlayState.Playing)
			{
				m_State = PlayState.Paused;
				paused?.Invoke(this);
			}
		}

		public void Resume()
		{
			if (graph.IsValid() && m_State != PlayState.Playing)
			{
				m_State = PlayState.Playing;
				played?.Invoke(this);
			}
		}

		public void Stop()
		{
			bool had = graph.IsValid();
			graph.Destroy();
			graph = default;
			m_State = PlayState.Paused;
			m_Time = initialTime;
			if (had)
			{
				stopped?.Invoke(this);
			}
		}

		public void Evaluate()
		{
			if (m_PlayableAsset == null)
			{
				return;
			}
			if (!graph.IsValid())
			{
				Build();
			}
			EvaluateGraph(0);
		}

		public void DeferredEvaluate() => deferred = true;

		void LateUpdate()
		{
			if (graph.IsValid() && m_State == PlayState.Playing)
			{
				deferred = false;
				float dt = 0;
				if (advance && timeUpdateMode != DirectorUpdateMode.Manual)
				{
					// DSPClock falls into this branch and advances by Time.deltaTime here, unlike
					// Unity, which follows the audio DSP clock in that mode.
					dt = timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
					m_Time += dt;
				}
				advance = true;
				double end = duration;
				if (m_Time >= end)
				{
					if (extrapolationMode == DirectorWrapMode.Loop && end > 0)
					{
						m_Time %= end;
					}
					else
					{
						m_Time = end;
					}
				}
				var data = graph.data;
				EvaluateGraph(dt);
				if (extrapolationMode == DirectorWrapMode.None && m_Time >= end && graph.data == data && graph.IsValid())
				{
					Stop();
				}
			}
			else if (deferred)
			{
				deferred = false;
				Evaluate();
			}
		}

		void EvaluateGraph(float dt)
		{
			var data = graph.data;
			var info = new FrameData { frameId = ++frameId, deltaTime = dt };
			var root = data.Root;
			if (root.node != null)
			{
				root.SetTime(m_Time);
				root.behaviour?.PrepareFrame(root, info);
			}
			foreach (var output in data.Outputs.ToArray())
			{
				if (!data.Valid)
				{
					break;
				}
				Process(output.Value, info, GetGenericBinding(output.Key));
			}
		}

		static void Process(Playable p, FrameData info, object playerData)
		{
			if (p.node == null)
			{
				return;
			}
			p.behaviour?.PrepareFrame(p, info);
			for (int i = 0; i < p.node.Inputs.Length; i++)
			{
				if (p.node.Weights[i] > 0f)
				{
					Process(p.node.Inputs[i], info, playerData);
				}
			}
			p.behaviour?.ProcessFrame(p, info, playerData);
		}

		public Object GetGenericBinding(Object key)
		{
			int i = key == null ? -1 : bindingKeys.FindIndex(k => ReferenceEquals(k, key));
			return i < 0 ? null : bindingValues[i];
		}

		public void SetGenericBinding(Object key, Object value)
		{
			int i = bindingKeys.FindIndex(k => ReferenceEquals(k, key));
			if (i < 0)
			{
				bindingKeys.Add(key);
				bindingValues.Add(value);
			}
			else
			{
				bindingValues[i] = value;
			}
		}

		public void SetReferenceValue(PropertyName id, Object value)
		{
			int i = referenceNames.IndexOf(id.ToString());
			if (i < 0)
			{
				referenceNames.Add(id.ToString());
				referenceValues.Add(value);
			}
			else
			{
				referenceValues[i] = value;
			}
		}

		public Object GetReferenceValue(PropertyName id, out bool idValid)
		{
			int i = referenceNames.IndexOf(id.ToString());
			idValid = i >= 0;
			return idValid ? referenceValues[i] : null;
		}

		public void ClearReferenceValue(PropertyName id)
		{
			int i = referenceNames.IndexOf(id.ToString());
			if (i >= 0)
			{
				referenceNames.RemoveAt(i);
				referenceValues.RemoveAt(i);
			}
		}
	}
}
