/*
 * The configuration of one state: its type and animation setup, plus a runtime link to the owning
 * state machine and the time the state was entered. Init must run before GetAnimation, since it
 * links the animation configuration to this state.
 */
using Spine;
using System;

[System.Serializable]
public class StateConfig
{
	public StateMachineBase.StatesEnum StateType;
	public AnimController.AnimationsConfiguration AnimConfiguration;
	[NonSerialized]
	public StateMachineBase LinkedStateMachine;
	[NonSerialized]
	public float EnteredTime;
	bool _hasFinished;
	[NonSerialized]
	public bool Executed;
	
	public void Init(StateMachineBase sm)
	{
		this.LinkedStateMachine = sm;
		this.AnimConfiguration.Init(this);
	}

	

	

	public bool HasFinished
	{
		get { return _hasFinished; }
		set
		{
			// Setting the same value again returns early.
			if (value == _hasFinished) 
				return;
			_hasFinished = value;
		}
	}

	public void Enter()
	{
		
	}
	public void Exit()
	{
		
	}
	public AnimController.AnimStruct GetAnimation(string newSuperState = null)
	{
		return AnimConfiguration.GetFinalAnimation(newSuperState);
	}
}
