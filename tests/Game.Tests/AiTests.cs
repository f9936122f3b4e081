using System;
using StandIn;
using UnityEngine;
using Xunit;

public class AiTests
{
	[Fact]
	public void GoToDestinationWalksTheCharacterAndReportsArrival()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var target = new GameObject("Target").transform;
		target.position = new Vector3(1, 0, 0);
		bool arrived = false;
		var seq = main.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, target, true, Entity.MoveTypeEnum.Walk);
		seq.AddActor(AISequence.AiActorCategoryEnum.A, antonio);
		seq.Execute((sender, e) => arrived = true);
		Player.Frame(10);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Move, antonio.GetComponent<StateMachineBase>().CurState);
		for (int i = 0; i < 600 && !arrived; i++) Player.Frame();
		Game.NoExceptions();
		Assert.True(arrived);
		Assert.InRange(antonio.transform.position.x, 0.8f, 1.2f);
		Assert.Equal(0f, antonio.transform.position.y, 3);
		Assert.False(main.GameManager.AiManager.IsThereAnySequenceRunning());
		Assert.Null(antonio.GetComponent<AIbase>().CurCommand);
	}
}
