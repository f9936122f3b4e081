// Stand-in for UnityEngine.Animator: a state machine of named, tagged, timed states with trigger transitions set up by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public partial class RuntimeAnimatorController : Object
	{
		internal class State { public string name, tag, next; public float length; }
		internal class Transition { public string trigger, from, to; }
		internal List<State> states = new List<State>();
		internal List<Transition> transitions = new List<Transition>();
		internal State Find(string name) => states.Find(s => s.name == name);
	}

	public partial struct AnimatorStateInfo
	{
		string m_Name, m_Tag;
		float m_NormalizedTime, m_Length, m_Speed;
		internal AnimatorStateInfo(string name, string tag, float normalizedTime, float length, float speed) { m_Name = name; m_Tag = tag; m_NormalizedTime = normalizedTime; m_Length = length; m_Speed = speed; }
		public bool IsName(string name) => m_Name != null && (name == m_Name || name == "Base Layer." + m_Name);
		public bool IsTag(string tag) => m_Tag != null && tag == m_Tag;
	}

	public partial struct AnimatorClipInfo
	{
	}

	public partial class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public AnimatorUpdateMode updateMode;
		public float speed = 1;
		[NonSerialized] RuntimeAnimatorController.State m_Cur;
		[NonSerialized] float m_Time;
		[NonSerialized] HashSet<string> m_Triggers = new HashSet<string>();
		[NonSerialized] Dictionary<string, object> m_Params = new Dictionary<string, object>();
		public void SetTrigger(string name) => m_Triggers.Add(name);
		public void SetFloat(string name, float value) => m_Params[name] = value;
		/// <summary>
		/// Always false here, since triggers switch states at once; Unity reports true while a
		/// transition blends.
		/// </summary>
		public bool IsInTransition(int layerIndex) => false;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			RuntimeAnimatorController.State s = Current;
			return s == null ? default : new AnimatorStateInfo(s.name, s.tag ?? "", s.length > 0 ? m_Time / s.length : 0, s.length, speed);
		}
		/// <summary>
		/// Always default here; Unity fills it while a transition is running.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
		/// <summary>
		/// Empty here; Unity lists the clips playing in the current state.
		/// </summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
		public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
		public void Play(string stateName, int layer, float normalizedTime)
		{
			RuntimeAnimatorController.State s = runtimeAnimatorController?.Find(stateName);
			if (s == null)
			{
				Debug.LogWarning("Animator.GotoState: State could not be found");
				return;
			}
			m_Cur = s;
			m_Time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * s.length;
		}
		public void Update(float deltaTime)
		{
			RuntimeAnimatorController c = runtimeAnimatorController;
			RuntimeAnimatorController.State s = Current;
			if (s == null)
				return;
			foreach (RuntimeAnimatorController.Transition t in c.transitions)
				if ((t.from == null || t.from == s.name) && m_Triggers.Contains(t.trigger) && c.Find(t.to) != null)
				{
					m_Triggers.Remove(t.trigger);
					m_Cur = s = c.Find(t.to);
					m_Time = 0;
					break;
				}
			m_Time += deltaTime * speed;
			for (int guard = 0; guard < 16 && s.next != null && s.length > 0 && m_Time >= s.length && c.Find(s.next) != null; guard++)
			{
				m_Time -= s.length;
				m_Cur = s = c.Find(s.next);
			}
		}
		RuntimeAnimatorController.State Current
		{
			get
			{
				if (runtimeAnimatorController == null || runtimeAnimatorController.states.Count == 0)
					return null;
				if (m_Cur == null || !runtimeAnimatorController.states.Contains(m_Cur))
				{
					m_Cur = runtimeAnimatorController.states[0];
					m_Time = 0;
				}
				return m_Cur;
			}
		}
		void OnEnable() { m_Cur = null; m_Time = 0; m_Triggers.Clear(); }
		void Update() { Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime); }
	}
}
