// Stand-in for UnityEngine legacy animation: Animation, AnimationState, AnimationClip; states advance with scaled time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AnimationClip : Object
	{
		[SerializeField] internal float m_Length;
		public WrapMode wrapMode;
		public float length => m_Length;
	}

	public partial class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1;
		public bool enabled;
		public WrapMode wrapMode;
		public float length => clip != null ? clip.length : 0;
		public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
	}

	public partial class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[SerializeField] List<string> m_Names = new List<string>();
		[NonSerialized] List<AnimationState> m_States;
		List<AnimationState> States
		{
			get
			{
				if (m_States == null)
				{
					m_States = new List<AnimationState>();
					for (int i = 0; i < m_Clips.Count; i++)
						m_States.Add(new AnimationState { name = m_Names[i], clip = m_Clips[i] });
				}
				return m_States;
			}
		}
		public AnimationState this[string name] => States.Find(s => s.name == name);
		public bool isPlaying => States.Exists(s => s.enabled);
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
		public int GetClipCount() => States.Count;
		public AnimationClip GetClip(string name) => this[name]?.clip;
		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_Clips.Add(clip);
			m_Names.Add(newName);
			States.Add(new AnimationState { name = newName, clip = clip });
		}
		public void RemoveClip(string clipName)
		{
			int i = m_Names.IndexOf(clipName);
			if (i >= 0)
			{
				m_Names.RemoveAt(i);
				m_Clips.RemoveAt(i);
			}
			States.RemoveAll(s => s.name == clipName);
		}
		public bool Play()
		{
			if (clip == null)
				return false;
			if (this[clip.name] == null)
				AddClip(clip, clip.name);
			return Play(clip.name);
		}
		public bool Play(string animation)
		{
			AnimationState st = this[animation];
			if (st == null)
			{
				Debug.LogWarning("The AnimationClip '" + animation + "' used by the Animation component '" + name + "' could not be found.");
				return false;
			}
			foreach (AnimationState s in States)
				if (s != st)
				{
					s.enabled = false;
					s.time = 0;
				}
			st.enabled = true;
			return true;
		}
		public void Stop()
		{
			foreach (AnimationState s in States)
			{
				s.enabled = false;
				s.time = 0;
			}
		}
		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
			{
				s.enabled = false;
				s.time = 0;
			}
		}
		/// <summary>
		/// Empty here; in Unity it samples the current state and applies it at once.
		/// </summary>
		public void Sample() { }
		// Walks the states by index, so a state removed meanwhile shifts the rest.
		public IEnumerator GetEnumerator() { for (int i = 0; i < States.Count; i++) yield return States[i]; }
		void Start() { if (playAutomatically && clip != null) Play(); }
		void Update()
		{
			float dt = Time.deltaTime;
			foreach (AnimationState s in States)
			{
				if (!s.enabled)
					continue;
				s.time += dt * s.speed;
				float len = s.length;
				if (s.time < len)
					continue;
				WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip != null && s.clip.wrapMode != WrapMode.Default ? s.clip.wrapMode : wrapMode;
				if ((w == WrapMode.Loop || w == WrapMode.PingPong) && len > 0)
					s.time %= len;
				else if (w != WrapMode.ClampForever)
				{
					s.enabled = false;
					s.time = 0;
				}
			}
		}
	}
}
