using System;
using Dalsato.TimelineEzEvents;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using static EntityManagement_Characters;
using static GameProgressManagement;

public class AnchorTests
{
	[Fact]
	public void TappingAnAnchorWalksTheCharacterThereThenInteracts()
	{
		AnchorPointInteractible anchor = null;
		var main = Boot(zone => anchor = Anchor<AnchorPointInteractible>(zone, 1, a =>
		{
			a.InteractCharacterMode = AnchorPointInteractible.InteractCharacterModeEnum.NeedCharacterProximity;
			a.HideOnInteract = true;
			a.OnInteraction_ParticleSystem = MainScene.Obj("Fx", a.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			// OnClick and OnInteract count into separate variables, so the test can tell the tap
			// (counted at once) from the interaction (counted after the walk).
			a.Events_OnClick = Count(a, VariableEnum.Atto1_BusArrived);
			a.Events_OnInteract = Count(a, VariableEnum.Atto1_PosterWatched);
		}));
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		bool heard = false;
		anchor.AddListener_Interact((s, e) => heard = true);
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		Assert.True(anchor.GetComponent<Animation>().IsPlaying("Transition_Anchor_ClickSpring"));
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_BusArrived));
		Assert.Equal(0f, Number(main, VariableEnum.Atto1_PosterWatched));
		// HideOnInteract deactivates the anchor, which ends the loop; 600 frames cap a walk that
		// never gets there.
		for (int i = 0; i < 600 && anchor.gameObject.activeSelf; i++) Player.Frame();
		Game.NoExceptions();
		// The anchor stands at x = 1; the character must end within 0.5 of it.
		Assert.InRange(antonio.transform.position.x, 0.5f, 1.5f);
		Assert.True(heard);
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_PosterWatched));
		Assert.True(anchor.OnInteraction_ParticleSystem.isPlaying);
		Assert.False(anchor.gameObject.activeSelf);
	}

	[Fact]
	public void AnAnchorRefusesWhileItsConditionIsFalseAndItsButtonIsOffWhileAnchorsAreConstrained()
	{
		AnchorPointInteractible anchor = null;
		var main = Boot(zone => anchor = Anchor<AnchorPointInteractible>(zone, 1, a =>
		{
			a.Events_InteractCondition = Events(a, "GameProgress_IsVariable_Bool", VariableEnum.Atto1_BusArrived);
			a.Events_OnInteract = Count(a, VariableEnum.Atto1_PosterWatched);
			a.HideOnInteract = true;
		}));
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		// BusArrived is still false, so the condition refuses and PosterWatched stays 0.
		Assert.Equal(0f, Number(main, VariableEnum.Atto1_PosterWatched));
		main.GameManager.GameProgressManager.SetVariable(VariableEnum.Atto1_BusArrived, true);
		var levels = main.GameManager.LevelManager;
		levels.InputConstraints_SetRequest(main, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, anchorPoints: true));
		Player.Frame();
		Assert.False(anchor.Btn_Interact.interactable);
		// Player.Click fails only when its target cannot be hit (inactive, no enabled raycast
		// target, or under a CanvasGroup that blocks no raycasts), so this checks more than
		// interactable.
		Assert.False(Player.Click(anchor.Btn_Interact.gameObject));
		levels.InputConstraints_RequesterRemove(main);
		Player.Frame();
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		Game.NoExceptions();
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_PosterWatched));
		Assert.False(anchor.gameObject.activeSelf);
	}

	[Fact]
	public void TimelineCommandsSwitchAnAnchorToTapsAndWaitForItsInteraction()
	{
		AnchorPointInteractible anchor = null, scripted = null;
		CommandsDispatching cd = null;
		var main = Boot(zone =>
		{
			// Starts with no tap input; the first timeline clip must switch it to Click before the
			// taps below can reach it.
			anchor = Anchor<AnchorPointInteractible>(zone, 1, a => a.InteractInputMode = AnchorPointInteractible.InteractInputEnum.None);
			scripted = Anchor<AnchorPointInteractible>(zone, 3, a => a.Events_OnInteract = Count(a, VariableEnum.Atto1_BusArrived));
			cd = MainScene.Obj("Timeline", zone.transform, typeof(CommandsDispatching), typeof(PlayableDirector)).GetComponent<CommandsDispatching>();
			cd.Director = cd.GetComponent<PlayableDirector>();
			cd.Director.playOnAwake = false;
			Timelines.EzEventsTimeline(cd.Director,
				Timelines.Clip(0, 0.1, cd, "AnchorPoint_SetInteractInput", anchor.gameObject, AnchorPointInteractible.InteractInputEnum.Click),
				Timelines.Clip(0.2, 0.1, cd, "AnchorPoint_TimelinePauseUntilInteract", anchor.gameObject),
				Timelines.Clip(0.4, 0.1, cd, "AnchorPoint_ExecuteInteraction", scripted.gameObject),
				Timelines.Clip(0.6, 0.1, cd, "AnchorPoint_ClickBtnInteraction", scripted.gameObject),
				Timelines.Clip(0.8, 0.1, cd, "AnchorPoint_TimelinePauseUntilInteract", scripted.gameObject),
				Timelines.Clip(1, 0.1, cd, "AnchorPoint_ExecuteInteraction", scripted.gameObject));
		});
		cd.Director.Play();
		Player.RunSeconds(1);
		// One second in, the director is held by the 0.2 s clip waiting for the anchor; the 0.4 s
		// interaction of scripted has not run, so the count is 0.
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Assert.Equal(0f, Number(main, VariableEnum.Atto1_BusArrived));
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		Player.RunSeconds(1);
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		Player.RunSeconds(1);
		Game.NoExceptions();
		Assert.Equal(2f, Number(main, VariableEnum.Atto1_BusArrived));
	}

	[Fact]
	public void WalkingIntoATriggerAnchorInteractsOnce()
	{
		AnchorPoint_CollisionTrigger trigger = null;
		var main = Boot(zone => trigger = Anchor<AnchorPoint_CollisionTrigger>(zone, 0, a =>
		{
			// A box 2 wide at x = 0 spans -1 to 1; walking between -3 and 3 crosses it each time.
			Box(a, 2);
			a.InteractOnce = true;
			a.CharactersFiltering = new[] { CharactersNameEnum.CURRENT };
			a.Events_InteractCondition = Events(a, "GameProgress_IsVariable_Bool", VariableEnum.Atto1_PosterWatched);
			a.Events_OnInteract = Count(a, VariableEnum.Atto1_BusArrived);
		}));
		Assert.True(Walk(main, 3));
		// The condition variable is still false, so crossing does not count.
		Assert.Equal(0f, Number(main, VariableEnum.Atto1_BusArrived));
		main.GameManager.GameProgressManager.SetVariable(VariableEnum.Atto1_PosterWatched, true);
		Assert.True(Walk(main, -3));
		Assert.True(Walk(main, 3));
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_BusArrived));
		Assert.True(Walk(main, -3));
		Assert.True(Walk(main, 3));
		// The button still takes the tap, but InteractOnce keeps the count at 1.
		Assert.True(Player.Click(trigger.Btn_Interact.gameObject));
		Game.NoExceptions();
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_BusArrived));
		Assert.False(trigger.GetComponent<BoxCollider2D>().enabled);
	}

	[Fact]
	public void TriggerAnchorPushesTheCharacterToItsBorderAgainAfterLeavingAndIgnoresOtherNames()
	{
		var main = Boot(zone =>
		{
			Anchor<AnchorPoint_CollisionTrigger>(zone, 0, a =>
			{
				Box(a, 2);
				a.OnEnter_MoveToBorders = true;
				a.CharactersFiltering = new[] { CharactersNameEnum.none, CharactersNameEnum.Antonio };
				a.Events_OnInteract = Count(a, VariableEnum.Atto1_BusArrived);
			});
			Anchor<AnchorPoint_CollisionTrigger>(zone, 6, a =>
			{
				Box(a, 2);
				a.CharactersFiltering = new[] { CharactersNameEnum.Silvia };
				a.Events_OnInteract = Count(a, VariableEnum.Atto1_PosterWatched);
			});
			Crate(zone, 6);
		});
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		// The box spans -1 to 1; entering half a unit inside either border must push the character
		// 0.25 past that border, to -1.25 or 1.25.
		foreach (var (x, pushedTo) in new[] { (-0.5f, -1.25f), (0.5f, 1.25f) })
		{
			antonio.SetPosition(new Vector2(x, 0));
			Player.Frame(3);
			Assert.Equal(pushedTo, antonio.transform.position.x, 2);
			// Moved well outside between entries, so each entry counts again: 2 in all.
			antonio.SetPosition(new Vector2(-4, 0));
			Player.Frame(3);
		}
		// x = 6 is inside the Silvia-only trigger; neither Antonio nor the crate there counts, so
		// PosterWatched stays 0.
		antonio.SetPosition(new Vector2(6, 0));
		Player.Frame(3);
		Game.NoExceptions();
		Assert.Equal(2f, Number(main, VariableEnum.Atto1_BusArrived));
		Assert.Equal(0f, Number(main, VariableEnum.Atto1_PosterWatched));
	}

	[Fact]
	public void AreaFaderFadesEachSideWithTheCharacterSide()
	{
		SpriteRenderer left = null, right = null, far = null;
		GameObject crate = null;
		var main = Boot(zone =>
		{
			Anchor<AnchorPoint_AreaFader>(zone, 2, a =>
			{
				// The box is 4 wide at x = 2, spanning 0 to 4.
				Box(a, 4);
				left = MainScene.Obj("Left", zone.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
				right = MainScene.Obj("Right", zone.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
				a.FadeObjs_Left = new AnchorPoint_AreaFader.FadeObjectsConfiguration { TargetGameObject = new[] { left.gameObject }, ColorEnable = true, ColorShow = Color.white, ColorHide = Color.clear };
				a.FadeObjs_Right = new AnchorPoint_AreaFader.FadeObjectsConfiguration { TargetGameObject = new[] { right.gameObject }, AlphaEnable = true };
				// Starting on the Left side shows the left object (alpha 1) and hides the right
				// one (alpha 0).
				a.OnInit_SetSide = AnchorPoint_AreaFader.DirEnum.Left;
			});
			Anchor<AnchorPoint_AreaFader>(zone, 8, a =>
			{
				Box(a, 2);
				far = MainScene.Obj("Far", zone.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
				a.FadeObjs_Right.TargetGameObject = new[] { far.gameObject };
				a.FadeObjs_Right.AlphaEnable = true;
			});
			crate = Crate(zone, 8);
		});
		// Moved out of the far fader's box, which spans 7 to 9, before any frame runs.
		crate.transform.position = new Vector3(20, 1, 0);
		Player.Frame(3);
		Assert.Equal((1f, 0f, 1f), (left.color.a, right.color.a, far.color.a));
		Assert.True(Walk(main, 3));
		Player.RunSeconds(0.5f);
		Assert.Equal((0f, 1f), (left.color.a, right.color.a));
		Assert.True(Walk(main, -2));
		Game.NoExceptions();
		Assert.Equal((1f, 0f), (left.color.a, right.color.a));
	}

	[Fact]
	public void MusicVolumeFollowsTheCharacterDistanceFromTheAreaCentre()
	{
		const string music = "ATTO1_RYTHMGAME_MUSIC";
		// The box is 4 wide at x = 2, so the volume is 1 at the centre and drops by half per unit,
		// e.g. 0.5 at x = 1 or 3.
		var main = Boot(zone => Anchor<AnchorPoint_MusicModifier>(zone, 2, a => { Box(a, 4); a.MusicName = music; a.Volume_Min = 0.1f; }));
		var source = main.AudioManager.PlayMusic(music).GetComponent<AudioSource>();
		Assert.True(Walk(main, 1));
		Player.Frame(3);
		Game.NoExceptions();
		float expected = 1 - Mathf.Abs(main.GameManager.EntityManager.Characters.CurrentMainCharacter.transform.position.x - 2) / 2;
		// Uses the character's actual x rather than 1, so exactly where the walk stopped does not
		// matter.
		Assert.Equal(expected, source.volume, 3);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void RestrictedAreaTalksOrBarksLocksInputAndWalksTheCharacterBack(bool bark)
	{
		var main = Boot(zone => Anchor<AnchorPoint_RestrictedArea>(zone, 2, a =>
		{
			Box(a, 2);
			a.ConversationIsBark = bark;
			a.ConversationDuration = 10;
			a.StartConversationName = "TEST/NO";
			a.Transform_GetBackPos = MainScene.Obj("Back", zone.transform).transform;
			// The way back is one unit left of the zone's origin; the asserts accept x within 0.2
			// of -1.
			a.Transform_GetBackPos.localPosition = new Vector3(-1, 0, 0);
		}));
		Talk("TEST/NO", "Stop", "Fermo", "Not that way", "Non di là");
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var popUp = antonio.GetComponentInChildren<PopUpBark>(true);
		// The trigger spans 1 to 3, so x = 2 lands inside it.
		antonio.SetPosition(new Vector2(2, 0));
		Player.Frame(3);
		Assert.Equal(!bark, main.GuiManager.Dialogue_IsConversationPlaying("TEST/NO"));
		Assert.Equal(bark, popUp.gameObject.activeSelf);
		Assert.True(Constrained(main));
		// 900 frames cap the wait for the input lock to lift.
		for (int i = 0; i < 900 && Constrained(main); i++) Player.Frame();
		Game.NoExceptions();
		Assert.False(main.GuiManager.Dialogue_IsConversationPlaying(""));
		Assert.False(Constrained(main));
		Assert.InRange(antonio.transform.position.x, -1.2f, -0.8f);
		// A bark leaves its English line on the pop-up; the spoken conversation leaves the label
		// empty.
		Assert.Equal(bark ? "Not that way" : "", popUp.Label.text);
	}

	[Fact]
	public void ConversationAnchorPlaysItsConversationThenItsRecapAfterSettingItsVariable()
	{
		AnchorPoint_Conversation anchor = null;
		var main = Boot(zone => anchor = Anchor<AnchorPoint_Conversation>(zone, 1, a =>
		{
			a.ConversationName = "TEST/FIRST";
			a.ConversationRecapName = "TEST/RECAP";
			// The same variable is set when the conversation ends and checked to choose the recap
			// on the next tap.
			a.VariableToSet = a.VariableCheckForRecap = VariableEnum.Atto1_SilviaMetBand;
			a.Events_OnFinishConversation = Count(a, VariableEnum.Atto1_BusArrived);
		}));
		Talk("TEST/FIRST", "Hello", "Ciao", "Bye", "Addio");
		Talk("TEST/RECAP", "Again", "Ancora", "Bye", "Addio");
		var gui = main.GuiManager;
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		Game.NoExceptions();
		Assert.True(gui.Dialogue_IsConversationPlaying("TEST/FIRST"));
		for (int i = 0; i < 600 && gui.Dialogue_IsConversationPlaying(""); i++) Player.Frame();
		Player.Frame();
		Assert.True(main.GameManager.GameProgressManager.GetVariable(VariableEnum.Atto1_SilviaMetBand).Values[0].BoolValue);
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_BusArrived));
		Assert.True(Player.Click(anchor.Btn_Interact.gameObject));
		Game.NoExceptions();
		Assert.True(gui.Dialogue_IsConversationPlaying("TEST/RECAP"));
		// Unloading and loading the act again must reset the variable to false.
		main.LoadManager.UnloadCurrentLevel(null);
		Player.RunSeconds(1);
		Game.LoadAct(main);
		Game.NoExceptions();
		Assert.False(main.GameManager.GameProgressManager.GetVariable(VariableEnum.Atto1_SilviaMetBand).Values[0].BoolValue);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ZonePortalTakesTheCharacterToItsTargetPortalOrZone(bool toZone)
	{
		Zone first = null, second = null;
		Character silvia = null, pietro = null;
		AnchorPoint_ZonePortal portal = null;
		var main = Boot(zone =>
		{
			first = zone;
			// Copied before any anchor is added, so the second zone holds none of the first zone's
			// anchors.
			second = UnityEngine.Object.Instantiate(zone.gameObject, zone.transform.parent).GetComponent<Zone>();
			var target = Anchor<AnchorPoint_ZonePortal>(second, 5, a => { });
			portal = Anchor<AnchorPoint_ZonePortal>(zone, 1, a => a.TargetZonePortal = target);
			if (!toZone) return;
			portal.TargetZone = second;
			silvia = ActScene.Character(CharactersNameEnum.Silvia, second.transform);
			pietro = ActScene.Character(CharactersNameEnum.Pietro, second.transform);
			// Lists all three characters as active at start in the second zone.
			second.EntitiesConfig.Configs = Array.ConvertAll(new[] { CharactersNameEnum.Antonio, CharactersNameEnum.Silvia, CharactersNameEnum.Pietro }, n => new Zone.EntitiesSetup.EntityConfiguration { CharName = n, InitialActive = true });
		});
		// pietro is null when toZone is false, so the attach runs only in the zone case.
		pietro?.AttachTo(silvia.transform, true, false, false);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		Assert.True(Player.Click(portal.Btn_Interact.gameObject));
		Assert.True(Constrained(main));
		// 900 frames cap the wait for the portal's input lock to lift.
		for (int i = 0; i < 900 && Constrained(main); i++) Player.Frame();
		Game.NoExceptions();
		Assert.Same(second, main.GameManager.LevelManager.CurLevel.CurSection.CurZone);
		Assert.True(second.IsStarted && second.gameObject.activeSelf);
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal(second.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform, antonio.transform.parent);
		Assert.Equal(toZone ? -2f : 5f, antonio.transform.position.x, 2);
		if (toZone) Assert.Equal((second.transform, second.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform), (silvia.transform.parent, pietro.transform.parent));
	}

	[Fact]
	public void AnchorsRunTheirOnEnableEventsAndAnExamineAnchorOpensACutScene()
	{
		AnchorPoint_Examine examine = null;
		CutSceneBase cutScene = null;
		var main = Boot(zone =>
		{
			// Counts once when enabled, so the count is 1 right after boot, with no input.
			Anchor<AnchorPoint>(zone, 0, a => a.Events_OnEnable = Count(a, VariableEnum.Atto1_BusArrived));
			cutScene = MainScene.Ui("CutScene", zone.transform.parent, typeof(CutSceneBase), typeof(PlayableDirector)).GetComponent<CutSceneBase>();
			cutScene.Director = cutScene.GetComponent<PlayableDirector>();
			cutScene.Director.playOnAwake = false;
			examine = Anchor<AnchorPoint_Examine>(zone, 1, a => a.Events_OnInteract = Events(a, "ExecuteCutScene", cutScene.gameObject));
		});
		Assert.Equal(1f, Number(main, VariableEnum.Atto1_BusArrived));
		// The cut scene object starts inactive; the examine tap's ExecuteCutScene event must
		// activate it.
		Assert.False(cutScene.gameObject.activeSelf);
		Assert.True(Player.Click(examine.Btn_Interact.gameObject));
		Game.NoExceptions();
		Assert.True(cutScene.gameObject.activeSelf);
	}

	/// <summary>Boots the main scene with act 0's scene holding what build adds to its zone, loads that act and waits for its input lock to lift.</summary>
	static Main Boot(Action<Zone> build)
	{
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () => build(ActScene.Build(0).GetComponentInChildren<Zone>())));
		Game.LoadAct(main);
		// 600 frames cap the wait, so a lock that never lifts does not hang the test.
		for (int i = 0; i < 600 && Constrained(main); i++) Player.Frame();
		return main;
	}

	static bool Constrained(Main main) => main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.AnchorPoints);

	/// <summary>An anchor of the zone at x, set up (as its scene fields are) before it wakes; an interactible one has its tap button, in Click mode, and its click clip.</summary>
	static T Anchor<T>(Zone zone, float x, Action<T> setup) where T : AnchorPoint
	{
		var go = new GameObject(typeof(T).Name);
		// Inactive while the component is added, so its Awake and OnEnable run only at
		// SetActive(true), after setup has set its fields.
		go.SetActive(false);
		go.transform.SetParent(zone.transform, false);
		go.transform.localPosition = new Vector3(x, 0, 0);
		var anchor = go.AddComponent<T>();
		if (anchor is AnchorPointInteractible interactible)
		{
			interactible.Btn_Interact = MainScene.Button("Btn_Interact", go.transform);
			interactible.InteractInputMode = AnchorPointInteractible.InteractInputEnum.Click;
			// Added for every interactible anchor; the first test asserts this clip plays after a
			// tap.
			go.GetComponent<Animation>().AddClip(Player.MakeAnimationClip("Transition_Anchor_ClickSpring", 0.3f), "Transition_Anchor_ClickSpring");
		}
		setup(anchor);
		go.SetActive(true);
		return anchor;
	}

	/// <summary>The anchor's trigger box, width wide and 2 high, standing on the floor.</summary>
	static void Box(Component anchor, float width)
	{
		var box = anchor.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(width, 2);
		box.offset = new Vector2(0, 1);
	}

	/// <summary>A box with a rigidbody but no Character, standing at x.</summary>
	static GameObject Crate(Zone zone, float x)
	{
		var crate = MainScene.Obj("Crate", zone.transform, typeof(BoxCollider2D), typeof(Rigidbody2D));
		crate.transform.localPosition = new Vector3(x, 1, 0);
		return crate;
	}

	/// <summary>Walks the main character to x with an AI sequence; true once it arrived.</summary>
	static bool Walk(Main main, float x)
	{
		var target = new GameObject("WalkTarget").transform;
		target.position = new Vector3(x, 0, 0);
		bool arrived = false;
		var seq = main.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, target, true, Entity.MoveTypeEnum.Walk);
		seq.AddActor(AISequence.AiActorCategoryEnum.A, main.GameManager.EntityManager.Characters.CurrentMainCharacter);
		seq.Execute((s, e) => arrived = true);
		// 900 frames cap the walk; false means it never arrived.
		for (int i = 0; i < 900 && !arrived; i++) Player.Frame();
		return arrived;
	}

	/// <summary>An events container calling target.method(args).</summary>
	static TimelineEzEventsContainer Events(Component target, string method, params object[] args)
	{
		return new TimelineEzEventsContainer { TargetGameObject = target.gameObject, Events = new[] { Timelines.Event(target, method, args) } };
	}

	/// <summary>Events that add 1 to a progress variable, counting their calls.</summary>
	static TimelineEzEventsContainer Count(Component target, VariableEnum variable) => Events(target, "GameProgress_SetVariableOperation_Number", variable, ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.ADD, 1f, false);

	/// <summary>A conversation of the given English/Italian lines, spoken by the narrator.</summary>
	static void Talk(string title, params string[] englishItalian)
	{
		foreach (var entry in Dialogues.Text(DialogueManager.MasterDatabase, title, englishItalian).dialogueEntries) entry.ActorID = 3;
	}

	static float Number(Main main, VariableEnum variable) => main.GameManager.GameProgressManager.GetVariable(variable).Values[0].FloatValue;
}
