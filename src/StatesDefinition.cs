/*
 * Holds named StateConfig fields for the character states alongside a matching enum. Init stamps
 * the state type onto the Idle, Move and Run configs and leaves the None config's type untouched.
 */
using Dalsato.TimelineEzEvents;
using Spine.Unity;
using UnityEngine;

[System.Serializable]
public class StatesDefinition
{
	public enum StatesEnum{
		/// <summary>
		/// None is 0, so the following members are 1, 2 and 3, the same values as Idle, Move and
		/// Run in StateMachineBase.StatesEnum.
		/// </summary>
		None = (int)StateMachineBase.StatesEnum.None,
		Character_Idle,
		Character_Move,
		Character_Run,
	}
	public StateConfig None, 
						Character_Idle, 
						Character_Move, 
						Character_Run;
	public void Init()
	{
		Character_Idle.StateType = StateMachineBase.StatesEnum.Character_Idle;
		Character_Move.StateType = StateMachineBase.StatesEnum.Character_Move;
		Character_Run.StateType = StateMachineBase.StatesEnum.Character_Run;
	}
}
