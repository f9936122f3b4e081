/*
 * Tests for the commands that timelines invoke on CommandsDispatching. Each test places EzEvents
 * clips on a timeline, runs real time through Player, and then checks the game's state and whether
 * the director is paused or playing. Blocking commands pause the director until their condition is
 * met, and the tests choose check times on either side of that moment. Play and At build the
 * timeline, and Load builds act 0 with the test's additions to its zone.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using Chars = EntityManagement_Characters.CharactersNameEnum;
using V = GameProgressManagement.VariableEnum;

/// <summary>The game's timeline commands, each reached as a timeline reaches it: an EzEvents clip naming CommandsDispatching.Method(args).</summary>
public class CommandTests
{
	/// <summary>Plays, on a dispatcher of its own in the loaded act, a timeline whose clips call its commands.</summary>
	static CommandsDispatching Play(Main main, System.Func<CommandsDispatching, (double, double, Component, string, object[])[]> clips)
	{
		// A new dispatcher is created for each test. The delegate receives it, so clips can target
		// it and pass it as an argument.
		var cd = TimelineTests.Dispatcher();
		// The clips are laid out before Play starts the director.
		Timelines.EzEventsTimeline(cd.Director, clips(cd));
		cd.Director.Play();
		return cd;
	}

	/// <summary>
	/// Each clip is 0.1 seconds long and starts at the given time, so its command fires about when
	/// the timeline reaches that start.
	/// </summary>
	static (double, double, Component, string, object[]) At(CommandsDispatching cd, double start, string method, params object[] args) => Timelines.Clip(start, 0.1, cd, method, args);

	[Fact]
	public void TimelineControlWaitsForAButtonJumpsToTheNextClipWaitsForAClickAndPauses()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var button = MainScene.Button("Btn_Continue", GameObject.Find("Canvas").transform);
		// The button wait at 0.1 pauses the director. After the click, Timeline_GotoNextClip(true)
		// at 0.3 jumps to the clip at 2, which sets Atto1_BusArrived. The input wait at 2.2 then
		// pauses again, so the time stays between 2.2 and 2.3.
		var cd = Play(main, cd => new[] { At(cd, 0.1, "Timeline_WaitForButton", button.gameObject), At(cd, 0.3, "Timeline_GotoNextClip", true),
			At(cd, 2, "GameProgress_SetVariable_Bool", V.Atto1_BusArrived, true, false), At(cd, 2.2, "Timeline_WaitForInput", true, false), At(cd, 2.5, "Timeline_PlayControl", CommandsDispatching.TimelinePlayStatusEnum.Pause) });
		Player.RunSeconds(0.5f);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Player.Click(button.gameObject);
		Player.RunSeconds(0.5f);
		Assert.InRange(cd.Director.time, 2.2, 2.3);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Assert.True(main.GameManager.GameProgressManager.GetVariable(V.Atto1_BusArrived).Values[0].BoolValue);
		// A press followed by a release ends the input wait. Half a second later the time has
		// passed the pause clip at 2.5.
		Player.SetMouse(new Vector2(100, 100), true);
		Player.Frame();
		Player.SetMouse(new Vector2(100, 100), false);
		Player.RunSeconds(0.5f);
		Assert.InRange(cd.Director.time, 2.5, 2.6);
		Game.NoExceptions();
	}

	[Fact]
	public void CameraFadeOutBlocksTheTimelineUntilTheFadeEnds()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		// The fade starts at 0.1 and lasts 0.5, blocking until about 0.6. The checks at 0.3 and
		// 0.9 fall on either side of that point.
		var cd = Play(main, cd => new[] { At(cd, 0.1, "Camera_FadeOut", 0.5f, true), At(cd, 1, "GameObject_SetActiveStatus", cd.gameObject, true) });
		Player.RunSeconds(0.3f);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Player.RunSeconds(0.6f);
		Assert.Equal(PlayState.Playing, cd.Director.state);
		Game.NoExceptions();
	}

	[Fact]
	public void GameObjectCommandsReparentAndDeactivate()
	{
		var main = Game.Boot();
		var parent = new GameObject("Parent");
		// The sibling is already under the parent. SiblingPosEnum.First must put the moved object
		// at index 0, ahead of it.
		new GameObject("Sibling").transform.SetParent(parent.transform);
		var obj = new GameObject("Obj");
		Play(main, cd => new[] { At(cd, 0, "GameObject_SetParent", obj, parent, false, GameManagement.SiblingPosEnum.First), At(cd, 0.2, "GameObject_SetActiveStatus", obj, false) });
		Player.RunSeconds(0.4f);
		Assert.Same(parent.transform, obj.transform.parent);
		Assert.Equal(0, obj.transform.GetSiblingIndex());
		Assert.False(obj.activeSelf);
		Game.NoExceptions();
	}

	[Fact]
	public void ProgressCommandsSetAVariableAndTestItAsACondition()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var cd = Play(main, cd => new[] { At(cd, 0, "GameProgress_SetVariable_Number", V.Atto1_PosterWatched, 3f, true),
			At(cd, 0.1, "GameProgress_SetVariableOperation_Number", V.Atto1_PosterWatched, GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.DIV, 0f, false), At(cd, 0.2, "GameProgress_SetVariable_Bool", V.Atto1_BusArrived, true, true) });
		// This finds the first event of the last clip, the one that sets Atto1_BusArrived.
		var ev = ((Dalsato.TimelineEzEvents.TimelineEzEventsClip)((UnityEngine.Timeline.TimelineAsset)cd.Director.playableAsset).GetOutputTrack(0).GetClips().Last().asset).behaviourTemplate.EventsContainer.Events[0];
		// The first method slot of that event is replaced with the second method entry of an event
		// built for GameProgress_IsVariable_Number, using GREATERANDODD and 2 on
		// Atto1_PosterWatched. With the value 3, which is greater than 2 and odd, Atto1_BusArrived
		// is still expected to end up true.
		ev.MethodConfigurations[0] = Timelines.Event(cd, "GameProgress_IsVariable_Number", new object[] { V.Atto1_PosterWatched, GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.GREATERANDODD, 2f }).MethodConfigurations[1];
		Player.RunSeconds(0.4f);
		// A DIV by 0 is expected to leave the 3 set by the first clip unchanged.
		Assert.Equal(3, TimelineTests.Num(V.Atto1_PosterWatched));
		Assert.True(main.GameManager.GameProgressManager.GetVariable(V.Atto1_BusArrived).Values[0].BoolValue);
		Game.NoExceptions();
	}

	[Fact]
	public void InputConstraintsAreSetForTheDispatcherAndRemoved()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		// The constraint is set at 0 and removed at 0.5. The checks at 0.3 and 0.7 fall on either
		// side of the removal.
		var cd = Play(main, cd => new[] { At(cd, 0, "InputConstraints_Set", null, InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, false, false), At(cd, 0.5, "InputConstraints_RemoveRequester", (object)null) });
		Player.RunSeconds(0.3f);
		Assert.True(main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement));
		Player.RunSeconds(0.4f);
		Assert.False(main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement));
		Game.NoExceptions();
	}

	[Fact]
	public void AudioCommandPlaysAMusicOfTheDatabase()
	{
		var main = Game.Boot();
		// The music named in the database must be playing at volume 0.5 within 0.2 seconds.
		Play(main, cd => new[] { At(cd, 0, "Audio_PlayMusic", "ATTO1_RYTHMGAME_MUSIC", false, 0f, 0.5f) });
		Player.RunSeconds(0.2f);
		var music = main.AudioManager.GetMusic("ATTO1_RYTHMGAME_MUSIC");
		Assert.True(music.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(0.5f, music.Volume, 2);
		Game.NoExceptions();
	}

	[Fact]
	public void GuiPanelCommandOpensAPanelAndBlocksUntilItIsOpen()
	{
		var main = Game.Boot();
		GuiPanel panel = null;
		var cd = CutSceneTests.LoadActWith<CutSceneBase>(main, c =>
		{
			panel = MainScene.Panel<GuiPanel>("Panel_Test", c.transform, GuiPanel.PanelGroupIdEnum.C);
			// The panel opens at 0.1 as a blocking command. Once it is open, the director is
			// playing again by 0.6.
			Timelines.EzEventsTimeline(c.Director, At(c, 0.1, "GuiPanel_SetStatus", panel.gameObject, GuiComponent.StatusEnum.Active, true), At(c, 1, "Timeline_PlayControl", CommandsDispatching.TimelinePlayStatusEnum.Pause));
			var pauseClip = (Dalsato.TimelineEzEvents.TimelineEzEventsClip)((UnityEngine.Timeline.TimelineAsset)c.Director.playableAsset).GetOutputTrack(0).GetClips().Last().asset;
			// The pause clip at 1 first closes the panel without blocking and then runs its
			// original pause event. At 1.6 the panel is deactivated and the director is paused.
			pauseClip.behaviourTemplate.EventsContainer.Events = new[] { Timelines.Event(c, "GuiPanel_SetStatus", new object[] { panel.gameObject, GuiComponent.StatusEnum.Deactivated, false }), pauseClip.behaviourTemplate.EventsContainer.Events[0] };
		});
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cd, null, null);
		Player.RunSeconds(0.5f);
		Assert.Equal(GuiComponent.StatusEnum.Active, panel.CurStatus);
		Assert.Equal(PlayState.Playing, cd.Director.state);
		// A non-blocking close leaves the timeline paused by the other clip.
		Player.RunSeconds(1f);
		Assert.Equal(GuiComponent.StatusEnum.Deactivated, panel.CurStatus);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Game.NoExceptions();
	}

	[Fact]
	public void AiCommandAbortsTheCharactersRunningSequence()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		// The sequence sends Antonio walking to a new object. The abort clip at 0.2 must leave no
		// sequence running by 0.4.
		var seq = main.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, new GameObject("Far").transform, true, Entity.MoveTypeEnum.Walk);
		seq.AddActor(AISequence.AiActorCategoryEnum.A, antonio);
		seq.Execute(null);
		Play(main, cd => new[] { At(cd, 0.2, "AI_AbortRunningSequence", Chars.Antonio) });
		Player.RunSeconds(0.4f);
		Assert.False(main.GameManager.AiManager.IsThereAnySequenceRunning());
		Game.NoExceptions();
	}

	[Fact]
	public void CharacterGoToBlocksTheTimelineUntilTheCharacterArrives()
	{
		AnchorPoint dest = null;
		// The destination is put 1 unit along x inside the zone.
		var main = Load(zone => { dest = MainScene.Obj("Dest", zone.transform, typeof(AnchorPoint)).GetComponent<AnchorPoint>(); dest.transform.position = new Vector3(1, 0, 0); });
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var cd = Play(main, cd => new[] { At(cd, 0, "MainChar_GoTo", Chars.Antonio, dest.gameObject, false, Vector3.zero, Entity.MoveTypeEnum.Walk, true) });
		Player.RunSeconds(0.3f);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		// Frames run until the move unblocks the director, with a limit of 600 frames. Antonio
		// must then be within 0.2 of x = 1.
		for (int i = 0; i < 600 && cd.Director.state == PlayState.Paused; i++) Player.Frame();
		Assert.InRange(antonio.transform.position.x, 0.8f, 1.2f);
		Game.NoExceptions();
	}

	/// <summary>Boots with act 0 built as the example does plus what the test adds to its zone, then loads it.</summary>
	static Main Load(System.Action<Zone> build)
	{
		// The builder runs inside the scene registration during Game.LoadAct, so locals it assigns
		// are set once this returns.
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () => build(ActScene.Build(0).GetComponentInChildren<Zone>())));
		Game.LoadAct(main);
		return main;
	}

	[Fact]
	public void DialogueCommandBlocksTheTimelineUntilTheConversationEnds()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var talk = Dialogues.Text(PixelCrushers.DialogueSystem.DialogueManager.MasterDatabase, "TEST/COMMAND", "Hello", "Ciao", "Bye", "Addio");
		talk.ActorID = 2;
		talk.ConversantID = 3;
		foreach (var entry in talk.dialogueEntries) (entry.ActorID, entry.ConversantID) = (3, 2);
		// The blocking conversation at 0.1 holds the director until the conversation ends.
		// Timeline time then goes on to the non-blocking one at 1.2 and the close at 1.7. The
		// checks half a second apart see the second conversation open and then closed.
		var cd = Play(main, cd => new[] { At(cd, 0.1, "Dialogue_StartConversation", "TEST/COMMAND", 0, GuiManagement.DialogConversationUiTypeEnum.Overlay, true), At(cd, 1.2, "Dialogue_StartConversation", "TEST/COMMAND", 0, GuiManagement.DialogConversationUiTypeEnum.Overlay, false), At(cd, 1.7, "Dialogue_CurrentConversationClose") });
		Player.RunSeconds(0.5f);
		Assert.True(main.GuiManager.Dialogue_IsConversationPlaying("TEST/COMMAND"));
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Player.RunSeconds(4.5f);
		Assert.False(main.GuiManager.Dialogue_IsConversationPlaying("TEST/COMMAND"));
		Assert.Equal(PlayState.Playing, cd.Director.state);
		Player.RunSeconds(0.5f);
		Assert.True(main.GuiManager.Dialogue_IsConversationPlaying("TEST/COMMAND"));
		Player.RunSeconds(0.5f);
		Assert.False(main.GuiManager.Dialogue_IsConversationPlaying("TEST/COMMAND"));
		// Once the conversations are closed, no input constraint may remain applied.
		Assert.Equal(InputManagement.InputConstraints.ConstraintTypeEnum.None, main.InputManager.GetAppliedConstraints().Get());
		Game.NoExceptions();
	}

	[Fact]
	public void ZoneTravelCommandBlocksTheTimelineUntilTheTravelIsMidway()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		// 1.5 seconds pass before the dispatcher and its timeline are created.
		Player.RunSeconds(1.5f);
		// The travel starts at 0.1 with 0.5 as its first duration. The midway point is near 0.6,
		// between the checks at 0.4 (paused, camera fading) and 0.8 (playing).
		var cd = Play(main, cd => new[] { At(cd, 0.1, "Zone_Travel", level.CurSection.CurZone.gameObject, false, true, true, 0.5f, 0.5f) });
		Player.RunSeconds(0.4f);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Assert.True(main.CameraManager.GameCamera.IsFading());
		Player.RunSeconds(0.4f);
		Assert.Equal(PlayState.Playing, cd.Director.state);
		Game.NoExceptions();
	}

	[Fact]
	public void VirtualCameraCommandMakesTheCurrentCameraFollowAnObject()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var target = new GameObject("Target");
		target.transform.position = new Vector3(3, 0.5f, 0);
		// The current virtual camera must follow the target, whose x is 3.
		Play(main, cd => new[] { At(cd, 0, "VirtualCamera_SetFollowObject", CameraGame.VirtualCameraTypeEnum.Current, target, 0f) });
		Player.RunSeconds(0.3f);
		Assert.Equal(3, main.CameraManager.GameCamera.VirtualCamera_Get(CameraGame.VirtualCameraTypeEnum.Current).VirtualCamera.Follow.position.x, 1);
		Game.NoExceptions();
	}

	[Fact]
	public void TypeWriterAndAnimatedFramesFollowTheClipTime()
	{
		var main = Game.Boot();
		var writer = MainScene.Ui("Writer", null, typeof(Text), typeof(TypeWriter)).GetComponent<TypeWriter>();
		writer.OriginalText = "0123456789";
		var framesObj = MainScene.Ui("Frames");
		// The frame component is added while the object is inactive, and its Frames are set before
		// the object is activated again.
		framesObj.SetActive(false);
		var frames = framesObj.AddComponent<GuiUiFrameAnimation>();
		frames.Frames = Enumerable.Range(0, 4).Select(i => MainScene.Ui("Frame" + i, framesObj.transform, typeof(Image)).GetComponent<Image>()).ToArray();
		framesObj.SetActive(true);
		// The typewriter clip spans 0 to 1, and the frames clip spans 1 to 2.
		var cd = Play(main, cd => new[] { Timelines.Clip(0, 1, cd, "TypeWriter_TimelineClipSet", writer.gameObject, null), Timelines.Clip(1, 1, cd, "UI_AnimatedFramesTimelineClipSet", framesObj, null, 1f) });
		foreach (var clip in ((UnityEngine.Timeline.TimelineAsset)cd.Director.playableAsset).GetOutputTrack(0).GetClips())
			((Dalsato.TimelineEzEvents.TimelineEzEventsClip)clip.asset).behaviourTemplate.EventsContainer.Events[0].OnClipInvocationTime = Dalsato.TimelineEzEvents.EzEvent.OnClipInvocationTimeEnum.EachFrame;
		Player.RunSeconds(0.5f);
		// At 0.5, halfway through the clip, 5 of the 10 characters are shown.
		Assert.Equal("01234", writer.GetComponent<Text>().text);
		Player.RunSeconds(1f);
		// At 1.5, halfway through the second clip, the 4 frames give frame 2. Only that frame's
		// Image is enabled.
		Assert.Equal(2, frames.CurFrame);
		Assert.True(frames.Frames[2].enabled && !frames.Frames[0].enabled);
		Game.NoExceptions();
	}

	[Fact]
	public void TouchControlsAndImageCommandsSetTheControlsStatesAndASpriteChosenByAVariable()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		var sprites = new[] { Player.MakeSprite("A"), Player.MakeSprite("B") };
		level.TexturesConfig.Misc.Sprites = sprites;
		var image = MainScene.Ui("Img", null, typeof(Image)).GetComponent<Image>();
		// The test expects the value 0.9, with 1 as the command's last argument, to select
		// sprites[1].
		main.GameManager.GameProgressManager.SetVariable(V.Atto1_PosterWatched, 0.9f, false);
		Play(main, cd => new[] { At(cd, 0, "Gui_Image_SetSprite", image.gameObject, V.Atto1_PosterWatched, 1),
			At(cd, 0.1, "GuiTouchControls_SetState", TouchControlsManagement.VisualStateEnum.Directions_Visible, TouchControlsManagement.InputStateEnum.Directions_Enable, TouchControlsManagement.LockStateEnum.LockDirectionLeft) });
		Player.RunSeconds(0.3f);
		Assert.Same(sprites[1], image.sprite);
		var touch = main.GuiManager.TouchControlsManager;
		Assert.Equal((TouchControlsManagement.VisualStateEnum.Directions_Visible, TouchControlsManagement.InputStateEnum.Directions_Enable, TouchControlsManagement.LockStateEnum.LockDirectionLeft), (touch.VisualState, touch.InputState, touch.LockState));
		Game.NoExceptions();
	}

	[Fact]
	public void CutSceneCommandExecutesACutSceneOfTheLevel()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var cutScene = main.GameManager.LevelManager.CutScenesManager.CutScene_LevelTitle;
		Play(main, cd => new[] { At(cd, 0, "CutScene_Execute", cutScene.gameObject, (object)null) });
		Player.RunSeconds(0.2f);
		Assert.True(cutScene.IsExecuting);
		Player.RunSeconds(3f);
		Assert.False(cutScene.IsExecuting);
		Game.NoExceptions();
	}

	[Fact]
	public void CharacterCommandsSwitchAttachDetachHideAndBlockUntilTheirPopUpIconIsClickedOrHidesItself()
	{
		Character silvia = null;
		GameObject bench = null;
		var main = Load(zone => { silvia = ActScene.Character(Chars.Silvia, zone.transform); silvia.transform.position = new Vector3(3, 0, 0); bench = MainScene.Obj("Bench", zone.transform); });
		var chars = main.GameManager.EntityManager.Characters;
		var antonio = chars.CurrentMainCharacter;
		var zoneObj = main.GameManager.LevelManager.CurLevel.CurSection.CurZone.gameObject;
		// Silvia becomes the main character at 0, and Antonio is attached to the bench at 0.2 and
		// detached to the zone at 0.4. At 0.6 Silvia's icon blocks until clicked. At 1 a second
		// icon blocks until its life of 1 runs out, after which the clip at 1.2 shows Antonio
		// again.
		var cd = Play(main, cd => new[] { At(cd, 0, "MainChar_SetCurrent", Chars.Silvia, false, 0f), At(cd, 0.2, "MainChar_AttachTo", Chars.Antonio, bench, true, false, true),
			At(cd, 0.25, "Char_SetGlobalState", zoneObj, true, true, true, StateMachineBase.StatesEnum.Character_Idle, true),
			At(cd, 0.4, "MainChar_Detach", Chars.Antonio, zoneObj, false, GameManagement.SiblingPosEnum.None, true), At(cd, 0.6, "MainChar_SetPopupIcon", Chars.Silvia, 1, true, -1f, true, true),
			At(cd, 0.8, "MainChar_ActiveStatus", Chars.Antonio, false, false), At(cd, 1, "MainChar_SetPopupIcon", Chars.Silvia, 0, true, 1f, false, true),
			At(cd, 1.2, "MainChar_ActiveStatus", Chars.Antonio, true, false) });
		Player.RunSeconds(0.3f);
		Assert.Same(silvia, chars.CurrentMainCharacter);
		Assert.Same(bench.transform, antonio.transform.parent);
		Assert.True(antonio.GetComponent<Collider2D>().isTrigger);
		Player.RunSeconds(0.4f);
		Assert.Same(zoneObj.transform, antonio.transform.parent);
		// At 0.7 the director is paused by the first icon, which is still waiting after another
		// second. Only the click lets it go on to hide Antonio at 0.8.
		Assert.Equal(PlayState.Paused, cd.Director.state);
		var icon = silvia.GetComponentInChildren<PopUpIcon>(true).gameObject;
		Assert.True(icon.activeSelf);
		Player.RunSeconds(1f);
		Assert.True(Player.Click(icon));
		Player.RunSeconds(0.3f);
		Assert.False(antonio.gameObject.activeSelf);
		Player.RunSeconds(1f);
		// The director is paused again by the second icon. Two seconds later the icon has hidden
		// itself and Antonio is active again.
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Player.RunSeconds(2f);
		Assert.True(antonio.gameObject.activeSelf);
		Game.NoExceptions();
	}

	[Fact]
	public void DragLimitCommandBlocksTheTimelineUntilTheElementIsDraggedToTheEdge()
	{
		var main = Game.Boot();
		var canvas = main.GuiManager.Panel_Confirmation.transform.parent;
		var panel = MainScene.Panel<GuiPanel>("Panel_Drag", canvas, GuiPanel.PanelGroupIdEnum.C);
		var element = MainScene.Ui("Element", panel.transform, typeof(Image), typeof(GuiDragAndDropElementBase)).GetComponent<GuiDragAndDropElementBase>();
		element.DragMode = GuiDragAndDropElementBase.DragModeEnum.Move;
		// Only the right limit is enabled, at 300.
		element.DragLimitsXRightEnabled = true;
		element.DragLocalLimitsBottomRight = new Vector2(300, 0);
		panel.Init(new object[0]);
		main.GuiManager.SetPanelStatus(null, panel, GuiComponent.StatusEnum.Active, null, true);
		var cd = Play(main, cd => new[] { At(cd, 0, "DragGuiSetStatus", element.gameObject, true), At(cd, 0.1, "DragGui_CheckDragPosLimits", element.gameObject, false, false, true, false) });
		Player.RunSeconds(0.3f);
		Assert.Equal(PlayState.Paused, cd.Director.state);
		Player.SetMouse(new Vector2(960, 540), false);
		Player.Frame();
		// Five steps move the pointer 500 pixels to the right, past the 300 limit. Reaching the
		// edge unblocks the director.
		Player.Drag(element.gameObject, new Vector2(960, 540), new Vector2(1460, 540), 5, p => Player.SetMouse(p, true));
		Player.Frame();
		Assert.Equal(PlayState.Playing, cd.Director.state);
		Game.NoExceptions();
	}
}
