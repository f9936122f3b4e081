/*
 * Adds nothing to StateMachineBase: both overrides only call the base.
 */
using Dalsato.TimelineEzEvents;
using Spine.Unity;
using UnityEngine;

public class StateMachineCharacter : StateMachineBase
{
	public override void Init(Entity e)
	{
		base.Init(e);
	}

	public override void Update()
	{
		base.Update();
	}
}
