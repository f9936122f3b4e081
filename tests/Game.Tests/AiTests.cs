using System;
using StandIn;
using UnityEngine;
using Xunit;

public class AiTests
{
	/// <summary>
	/// Queues a walk toward dest with ch as actor A and starts it; done is what Execute calls,
	/// which these tests treat as arrival.
	/// </summary>
	static AISequence GoTo(Main main, Character ch, UnityEngine.Object dest, EventHandler<GameManagement.EnventArgs_TargetObject> done, bool ignoreBounds = true)
	{
		var seq = main.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, dest, ignoreBounds, Entity.MoveTypeEnum.Walk);
		seq.AddActor(AISequence.AiActorCategoryEnum.A, ch);
		seq.Execute(done);
		return seq;
	}

	[Fact]
	public void GoToDestinationWalksToTheAnchorFacesItsWayAndReportsArrival()
	{
		AnchorPoint anchor = null;
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () =>
		{
			anchor = MainScene.Obj("Anchor", ActScene.Build(0).GetComponentInChildren<Zone>().transform, typeof(AnchorPoint)).GetComponent<AnchorPoint>();
			anchor.transform.position = new Vector3(1, 0, 0);
			anchor.MainPointReachDir = AnchorPoint.InteractionEnum.Left;
		}));
		Game.LoadAct(main);
		var ai = main.GameManager.AiManager;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var back = new GameObject("Back").transform;
		AISequence next = null;
		bool arrived = false;
		// The callback starts a second walk for the same character, so the test also covers a
		// sequence queued as the first one finishes.
		var seq = GoTo(main, antonio, anchor, (s, e) => { arrived = true; next = GoTo(main, antonio, back, null); });
		seq.AddActor(AISequence.AiActorCategoryEnum.A, antonio);	// listed once, however often it is added
		Player.Frame(10);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Move, antonio.CurState);
		Assert.Same(seq, ai.GetSequence(antonio));
		// Capped at 600 frames so a walk that never arrives fails the assertions instead of
		// hanging.
		for (int i = 0; i < 600 && !arrived; i++) Player.Frame();
		Game.NoExceptions();
		Assert.True(arrived);
		Assert.True(seq.IsCompleted);
		// The anchor stands at x = 1; arrival within 0.25 either side is accepted.
		Assert.InRange(antonio.transform.position.x, 0.75f, 1.25f);
		Assert.Equal(0f, antonio.transform.position.y, 3);
		Assert.True(antonio.SkeletonAnim.Skeleton.FlipX);
		// the sequence the callback chained for the same actor keeps running
		Player.Frame(5);
		Assert.Same(next, ai.GetSequence(antonio));
		Assert.NotNull(antonio.GetCurrentAiCommand());
	}

	[Fact]
	public void CharactersWalkingAlikeReportArrivalInTheSameStep()
	{
		Character silvia = null;
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () =>
		{
			silvia = ActScene.Character(EntityManagement_Characters.CharactersNameEnum.Silvia, ActScene.Build(0).GetComponentInChildren<Zone>().transform);
			silvia.transform.position = new Vector3(2, 0, 0);
		}));
		Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		float antonioAt = -1, silviaAt = -1;
		var middle = new GameObject("Middle").transform;
		GoTo(main, antonio, middle, (s, e) => antonioAt = Time.time);
		GoTo(main, silvia, middle, (s, e) => silviaAt = Time.time);
		// Only Silvia's arrival ends the loop; if Antonio has not arrived by then, antonioAt is
		// still -1 and the equality fails.
		for (int i = 0; i < 600 && silviaAt < 0; i++) Player.Frame();
		Game.NoExceptions();
		Assert.True(silviaAt > 0);
		// Time.time changes only between frames, so equal values mean both arrivals were reported
		// in one frame.
		Assert.Equal(antonioAt, silviaAt);
	}

	[Fact]
	public void AbortingTheCharactersSequenceStopsTheWalkAndDropsIt()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var ai = main.GameManager.AiManager;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var target = new GameObject("Target").transform;
		target.position = new Vector3(5, 0, 0);
		bool arrived = false;
		GoTo(main, antonio, target, (s, e) => arrived = true);
		Player.Frame(10);
		Assert.True(ai.IsThereAnySequenceRunning());
		ai.AbortSequence(antonio);
		// Two frames let the abort take hold; x is then sampled and must not change over the next
		// twenty.
		Player.Frame(2);
		float x = antonio.transform.position.x;
		Player.Frame(20);
		Game.NoExceptions();
		Assert.False(arrived);
		Assert.False(ai.IsThereAnySequenceRunning());
		Assert.Null(ai.GetSequence(antonio));
		Assert.Null(antonio.GetCurrentAiCommand());
		Assert.Equal(x, antonio.transform.position.x);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Idle, antonio.CurState);
	}

	[Fact]
	public void CrowdCharacterWandersInsideItsZonesWalkableArea()
	{
		Character silvia = null;
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () =>
		{
			var zone = ActScene.Build(0).GetComponentInChildren<Zone>();
			var area = MainScene.Obj("Walkable", zone.transform, typeof(AiWalkableArea)).GetComponent<BoxCollider2D>();
			// The box is 4 wide and centred at x = 5, so the walkable area spans 3 to 7; the
			// asserts allow 0.1 beyond it.
			area.size = new Vector2(4, 1);
			area.transform.position = new Vector3(5, 0.5f, 0);
			silvia = ActScene.Character(EntityManagement_Characters.CharactersNameEnum.Silvia, zone.transform, typeof(AICharacter_Crowd));
			silvia.transform.position = new Vector3(5, 0, 0);
			var crowd = silvia.GetComponent<AICharacter_Crowd>();
			crowd.OnEnabled_MoveImmediatelyForTime = 100;
			crowd.RandomActionDelayMin = 1;
			crowd.RandomActionDelayRnd = 1;
		}));
		Game.LoadAct(main);
		// Both start at Silvia's spawn x, so max - min is the span she wandered.
		float min = 5, max = 5;
		var states = new System.Collections.Generic.HashSet<StateMachineBase.StatesEnum>();
		for (int i = 0; i < 600; i++)
		{
			Player.Frame();
			min = Mathf.Min(min, silvia.transform.position.x);
			max = Mathf.Max(max, silvia.transform.position.x);
			states.Add(silvia.CurState);
		}
		Game.NoExceptions();
		Assert.Equal(Character.CharacterTypeEnum.Npc, silvia.CharacterType);
		Assert.True(max - min > 1, min + " " + max);
		Assert.InRange(min, 2.9f, 7.1f);
		Assert.InRange(max, 2.9f, 7.1f);
		Assert.Contains(StateMachineBase.StatesEnum.Character_Move, states);
		Assert.Contains(StateMachineBase.StatesEnum.Character_Idle, states);
	}
}
