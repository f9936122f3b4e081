/*
 * A state machine for an entity. Init builds a lookup from the serialized StateConfig entries and
 * prepares ExtraStatesManager, which switches Spine slot attachments ("props") on and off in named
 * super states. SetCurState exits the old state config, enters the new one, then broadcasts
 * StateExited, StateEntered and StateChanged through an EventManager keyed by StateEventsEnum.
 * That EventManager is created in Init, so listeners can be added only after Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalsato.TimelineEzEvents;
using Spine.Unity;
using UnityEngine;


public class StateMachineBase : MonoBehaviour
{
	public enum StateEventsEnum
	{
		StateEntered,
		StateExited,
		StateChanged,
	}
	public enum StatesEnum
	{
		None,
		Character_Idle,
		Character_Move,
		Character_Run,
		Character_SlowWalk,
	}

	[Serializable]
	public class ExtraStatesManagement
	{
		[Serializable]
		public class SuperStateConfiguration
		{
			public string Name;
			public string[] EnabledProps;
			public bool DisableOtherProps = true;
		}

		[Serializable]
		public class PropConfiguration
		{
			[Serializable]
			public struct SlotConfiguration
			{
				[SpineSlot]
				public string SlotName;

				[SpineAttachment()]
				public string Attachment;

				[NonSerialized]
				public Spine.Slot SlotObj;
				[NonSerialized]
				public Spine.Attachment AttachmentObj;
				
				[NonSerialized]
				PropConfiguration linkedPropConfig;

				/// <summary>
				/// Called on the array element in place, so the looked-up slot and attachment stay
				/// stored; a foreach would work on copies of the struct.
				/// </summary>
				public void Init(PropConfiguration propConfig)
				{
					this.linkedPropConfig = propConfig;
					SlotObj = linkedPropConfig.linkedManager.linkedEntity.SkeletonAnim.Skeleton.FindSlot(SlotName);
					AttachmentObj = linkedPropConfig.linkedManager.linkedEntity.SkeletonAnim.Skeleton.GetAttachment(SlotName, Attachment);
				}
			}
			
			
			public string Name = "SlotPlace";

			public SlotConfiguration[] Configs;

			public bool CurState = false;

			[NonSerialized] 
			ExtraStatesManagement linkedManager;
			

			public void Init(ExtraStatesManagement manager)
			{
				this.linkedManager = manager;
				
				for (int i = 0; i < Configs.Length; i++)
				{
					Configs[i].Init(this);
				}
			}

			public void SetAttachmentState(bool state)
			{
				for (int i = 0; i < Configs.Length; i++)
				{
					if (Configs[i].SlotObj != null)
					{
						// CurState changes only if at least one slot was found, so a prop without
						// any found slot keeps its old state.
						CurState = state;
						if (state)
						{
							Configs[i].SlotObj.Attachment = Configs[i].AttachmentObj;
						}
						else if(Configs[i].SlotObj.Attachment==Configs[i].AttachmentObj)
						{
							Configs[i].SlotObj.Attachment = null;
						}
					}
				}
			}
			public void Refresh()
			{
				SetAttachmentState(CurState);
			}
		}
		[NonSerialized]
		Entity linkedEntity;

		public string DefaultSuperState = "Default";
		public SuperStateConfiguration[] SuperStates;
		[NonSerialized]
		string _curSuperState;
		public string CurSuperState {
			get { return _curSuperState; }
			private set { _curSuperState = value; }
		}
		public PropConfiguration[] PropConfigs;
		[NonSerialized]
		Dictionary<string, PropConfiguration> dict_propConfigs;
		[NonSerialized]
		Dictionary<string, SuperStateConfiguration> dict_superStates;

		
		public void Init(Entity entity)
		{
			linkedEntity = entity;
			dict_superStates = new Dictionary<string, SuperStateConfiguration>();
			dict_propConfigs = new Dictionary<string, PropConfiguration>();
			// For a repeated name, only the first entry goes into the dictionary; later ones are
			// logged, though they still take part in array loops.
			foreach (var ss in SuperStates)
			{
				if (!dict_superStates.ContainsKey(ss.Name))
				{
					dict_superStates.Add(ss.Name, ss);
				}
				else
					Debug.LogError("SuperStateName: " + ss.Name +" is Duplicate!");
			}
			foreach (var pc in PropConfigs)
			{
				if (!dict_propConfigs.ContainsKey(pc.Name))
				{
					dict_propConfigs.Add(pc.Name, pc);
				}
				else
					Debug.LogError("PropName: " + pc.Name +" is Duplicate!");
			}
			foreach (var pc in PropConfigs)
			{
				pc.Init(this);
			}
		}



		public void SetPropState(string propName, bool state)
		{
			// An unknown prop name throws KeyNotFoundException.
			dict_propConfigs[propName].SetAttachmentState(state);
		}

		public void SetCurSuperState(string superStateName)
		{
			Debug.Log("SetSuperstate: " + superStateName + " on : " + linkedEntity);
			if (dict_superStates.ContainsKey(superStateName))
			{
				for (int i = 0; i < PropConfigs.Length; i++)
				{
					var superState = dict_superStates[superStateName];
					// Example: props A, B and C, with a super state enabling A. With
					// DisableOtherProps true, A turns on and B and C turn off; with false, only A
					// changes.
					bool enabled = superState.EnabledProps.Contains(PropConfigs[i].Name);
					if (enabled || superState.DisableOtherProps)
					{
						PropConfigs[i].SetAttachmentState(enabled);
					}
				}
			}
			else
			{
				Debug.LogError("SuperStateName: " + superStateName+" not Found on: "+linkedEntity);
			}
			// The name is recorded even when it was not found.
			CurSuperState = superStateName;
		}
		public void SetCurSuperState(int superStateIndex)
		{
			// Indexes at or past the array length are ignored.
			if(superStateIndex<this.SuperStates.Length)
				this.SetCurSuperState(this.SuperStates[superStateIndex].Name);
		}
		public void SuperStateRefresh()
		{
			for (int i = 0; i < this.PropConfigs.Length; i++)
			{
				this.PropConfigs[i].Refresh();
			}
		}

		public int GetSuperStateIndex(string superStateName)
		{
			// Returns -1 when no super state has that name.
			int index = -1;
			for (int i = 0; i < SuperStates.Length; i++)
			{
				if (superStateName == this.SuperStates[i].Name)
				{
					return i;
				}
			}
			return index;
		}



	}
	[NonSerialized]
	public Entity LinkedEntity;
	protected EventManager stateEventManager;
	public StateConfig[] StatesConfig;
	Dictionary<StatesEnum, StateConfig> statesConfDict;
	public StateMachineBase.StatesEnum prevState;
	public StateMachineBase.StatesEnum _curState;
	public StateMachineBase.ExtraStatesManagement ExtraStatesManager;

	public virtual void Init(Entity e)
	{
		this.LinkedEntity = e;
		this.stateEventManager = new EventManager();
		statesConfDict = new Dictionary<StatesEnum, StateConfig>();
		// A repeated StateType keeps the first config; later ones are neither stored nor
		// initialized, and no error is logged.
		foreach (var sc in StatesConfig)
		{
			if (!statesConfDict.ContainsKey(sc.StateType))
			{
				this.statesConfDict.Add(sc.StateType, sc);
				sc.Init(this);
			}
		}
		ExtraStatesManager.Init(LinkedEntity);
		
	}

	public virtual StatesEnum CurState
	{
		get { return _curState; }
	}

	public virtual void SetCurState(StatesEnum state, bool forceStateChange=false, float speedFactor = 1f)
	{
		// A request for the current state is ignored unless forced, in which case the same config
		// exits and enters again.
		if ((state == _curState) && !forceStateChange) 
			return;
		
		// prevState is updated before validation, so it changes even when the request is then
		// rejected.
		prevState = _curState;
		StateConfig sc = GetStateConfig(state),
					psc = GetStateConfig(this._curState);
		// None needs no config: it exits the old state and enters nothing.
		if (sc != null || state==StatesEnum.None)
		{
			if (psc != null && prevState != StatesEnum.None)
			{
				psc.Executed = false;
				psc.Exit();
				broadcastStateEvent(StateEventsEnum.StateExited, prevState, 1f);
			}
			if (state != StatesEnum.None)
			{
				sc.Enter();
				sc.HasFinished = false;
				sc.EnteredTime = Time.time;
			}

			this._curState = state;
			// Only StateEntered carries the speed factor; the exit and change events pass 1.
			broadcastStateEvent(StateEventsEnum.StateEntered, state, speedFactor);
			broadcastStateEvent(StateEventsEnum.StateChanged, state, 1f);
		}
		else
		{
			// An unconfigured state leaves _curState unchanged.
			DEBUG.Log(DEBUG.TypeEnum.ERROR,"MachineState: "+state+" on <b>"+this.name+"</b> not configured!", null);
		}
	}

	public virtual void Update()
	{
	}

	public StateConfig GetStateConfig(StateMachineBase.StatesEnum s)
	{
		if (this.statesConfDict.ContainsKey(s))
		{
			return this.statesConfDict[s];
		}

		return null;
	}

	public List<StateConfig> GetAllStateConfigs()
	{
		return this.statesConfDict.Values.ToList();
	}

	public void AddListener(StateEventsEnum stEvt, System.Action<StateEventsEnum, StateMachineBase.StatesEnum, float> a)
	{
		// Every state event uses this one three-argument signature, so a listener of another type
		// on the same ID throws ListenerException.
		stateEventManager.AddListener<StateEventsEnum, StatesEnum, float>((int)stEvt, a, false);
	}

	public void BroadcastCurrentStateEventRefresh()
	{
		// Sends StateEntered again for the current state at speed 1 without changing state.
		broadcastStateEvent(StateEventsEnum.StateEntered, _curState);
	}
	void broadcastStateEvent(StateEventsEnum stEvt, StatesEnum st,float speedFactor = 1f)
	{
		stateEventManager.Broadcast<StateEventsEnum, StatesEnum, float>((int)stEvt, stEvt, st, speedFactor);
	}
}
