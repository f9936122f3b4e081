/*
 * Runs cut scenes through the level's CutScenesManager in a booted game. Each test uses
 * LoadActWith to register a builder for the act scene and load the act. The builder wires a
 * timeline of event clips onto the cut scene's PlayableDirector. The test then steps simulated
 * time, clicks or drags through Player, and checks director state, progress variables and which
 * objects are active. Locals assigned inside a builder stay null until Game.LoadAct has run it.
 * Game.NoExceptions comes before the closing asserts, so a failure logged during playback is
 * reported first.
 */
using System;
using Dalsato.TimelineEzEvents;
using Dalsato.TimelineTransformBlender;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static MainScene;
using static Timelines;

public class CutSceneTests
{
	/// <summary>Loads act 0 with the given cutscene built under a canvas of its Level (as an act scene holds one), after the level title.</summary>
	internal static T LoadActWith<T>(Main main, Action<T> build) where T : CutSceneBase
	{
		// Captured by the builder closure; it is still null if Game.LoadAct never builds the
		// scene.
		T cutScene = null;
		// The builder must be registered before Game.LoadAct, which loads the scene by this name
		// and calls it.
		Player.RegisterScene("Atto1", () =>
		{
			// The cut scene sits under a canvas inside the Level built by ActScene.Build(0), so
			// GetComponentInParent<Level> from the cut scene finds that level.
			var canvas = Ui("Canvas", ActScene.Build(0).transform, typeof(Canvas)).GetComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = Camera.main;
			cutScene = Ui("CutScene", canvas.transform, typeof(T), typeof(PlayableDirector)).GetComponent<T>();
			// Director is read from the same GameObject, because Ui added both components there.
			cutScene.Director = cutScene.GetComponent<PlayableDirector>();
			// Without this, Unity would start the timeline when the object awakes; here it starts
			// only through ExecuteCutScene.
			cutScene.Director.playOnAwake = false;
			// The callback runs after Director is set, so it can build the timeline on c.Director.
			build(cutScene);
		});
		Game.LoadAct(main);
		return cutScene;
	}

	[Fact]
	public void CutSceneArmsItsButtonWritesTheVariableAndFinishesOncePerRun()
	{
		var main = Game.Boot();
		Button btn = null;
		GuiPanel panel = null;
		var cs = LoadActWith<CutSceneBase>(main, c =>
		{
			btn = Button("Btn", c.transform);
			c.Buttons = new[] { btn };
			panel = Panel<GuiPanel>("Panel", c.transform, GuiPanel.PanelGroupIdEnum.None);
			// Timeline: at 0 arm the continue button, at 0.2 arm it to write 7 into the variable,
			// at 0.5 finish.
			EzEventsTimeline(c.Director, Clip(0, 0.1, c, "CutScene_BtnContinue", true),
				Clip(0.2, 0.1, c, "CutScene_BtnWriteProgressVar", 0, GameProgressManagement.VariableEnum.Atto1_BusArrived, 7f),
				Clip(0.5, 0.1, c, "CutScene_Finish"));
		});
		var cutScenes = main.GameManager.LevelManager.CutScenesManager;
		var touchState = main.GuiManager.GetTouchControlsVisualState();
		int first = 0, second = 0;
		// Each run gets its own finish callback, so first and second count the runs separately.
		cutScenes.ExecuteCutScene(0, cs, null, (s, e) => first++);
		// Stepping 0.4 s passes the 0.2 clip, and the director is expected to pause there, waiting
		// for the button.
		Player.RunSeconds(0.4f);
		Assert.True(cs.gameObject.activeSelf);
		// Touch direction controls are expected hidden while the cut scene runs; the state saved
		// in touchState must come back after it finishes.
		Assert.Equal(TouchControlsManagement.VisualStateEnum.Directions_NotVisible, main.GuiManager.GetTouchControlsVisualState());
		Assert.Equal(PlayState.Paused, cs.Director.state);
		// A constraint request with cutScenes: true is expected to disable the panel's input;
		// removing the requester lifts it again.
		main.GameManager.LevelManager.InputConstraints_SetRequest(main.gameObject, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, cutScenes: true));
		Assert.True(panel.IsInputDisabled);
		main.GameManager.LevelManager.InputConstraints_RequesterRemove(main.gameObject);
		Assert.False(panel.IsInputDisabled);

		// One click both writes 7 into the variable and resumes; the next 0.5 s reaches the Finish
		// clip.
		Assert.True(Player.Click(btn.gameObject));
		Assert.Equal(7f, main.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.Atto1_BusArrived).Values[0].FloatValue);
		Player.RunSeconds(0.5f);
		Assert.False(cs.gameObject.activeSelf);
		Assert.Equal(touchState, main.GuiManager.GetTouchControlsVisualState());
		Assert.Equal(1, first);

		// A rerun must rewind to time 0 and call only the new callback, so first stays at 1.
		cutScenes.ExecuteCutScene(0, cs, null, (s, e) => second++);
		Assert.Equal(0, cs.Director.time);
		Player.RunSeconds(0.4f);
		Player.Click(btn.gameObject);
		Player.RunSeconds(0.5f);
		Game.NoExceptions();
		Assert.Equal(1, first);
		Assert.Equal(1, second);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void ContinueButtonAppliesThePlayTimeOrTrackControlItsCommandArmed(int kind)
	{
		var main = Game.Boot();
		Button btn = null;
		TimelineTransformBlenderTrack track = null;
		var cs = LoadActWith<CutSceneBase>(main, c =>
		{
			btn = Button("Btn", c.transform);
			c.Buttons = new[] { btn };
			c.OnExecute_HideBtnContinue = false;
			// kind 0 and 3 (kind % 3 == 0) arm a play command, Resume or RewindAndStart. kind 1
			// arms a jump to 0.45 that does not play. kind 2 arms a track command that enables
			// track 0 and goes to 0.45.
			var armed = kind % 3 == 0 ? Clip(0.1, 0.1, c, "CutScene_BtnTimelineControlPlay", 0, kind == 0 ? CommandsDispatching.TimelinePlayStatusEnum.Resume : CommandsDispatching.TimelinePlayStatusEnum.RewindAndStart)
				: kind == 1 ? Clip(0.1, 0.1, c, "CutScene_BtnTimelineControlTime", 0, 0.45, false)
				: Clip(0.1, 0.1, c, "CutScene_BtnTimelineControlTrack", 0, 0, true, 0.45f, false);
			// The blender track starts disabled; only the track command (kind 2) is expected to
			// enable it.
			track = EzEventsTimeline(c.Director, armed, Clip(0.5, 0.1, c, "CutScene_Finish")).CreateTrack<TimelineTransformBlenderTrack>();
			track.IsDisabled = true;
		});
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cs);
		Player.RunSeconds(0.3f);
		Assert.Equal(PlayState.Paused, cs.Director.state);
		Assert.True(Player.Click(btn.gameObject));
		Game.NoExceptions();
		Assert.Equal(kind != 1, cs.Director.state == PlayState.Playing);
		// Expected time: kind 0 resumes from the 0.1 pause, kind 3 rewinds to 0, others land on
		// 0.45. The last argument compares to one decimal place.
		Assert.Equal(kind == 0 ? 0.1 : kind == 3 ? 0 : 0.45, cs.Director.time, 1);
		Assert.Equal(kind != 2, track.IsDisabled);
	}

	[Fact]
	public void ExamineShowsTheChosenTemplateWithTheLevelSpriteAndContinueResumesTheCaller()
	{
		var main = Game.Boot();
		var poster = Player.MakeSprite("Poster");
		var cs = LoadActWith<CutSceneBase>(main, c =>
		{
			// The level's examination sprites are replaced so that index 1 in the clip selects
			// poster.
			c.GetComponentInParent<Level>().TexturesConfig.Examination.Sprites = new[] { Player.MakeSprite("Bus"), poster };
			// The examine clip at 0 picks the FullScreenBG template and sprite 1; Finish waits at
			// 0.5.
			EzEventsTimeline(c.Director, Clip(0, 0.1, c, "CutScene_ExecuteExamine", CutSceneExamine.ExamineUITemplateEnum.FullScreenBG, null, 1, false, true), Clip(0.5, 0.1, c, "CutScene_Finish"));
		});
		var examine = main.GameManager.LevelManager.CutScenesManager.CutScene_Examine;
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cs);
		Player.RunSeconds(0.5f);
		var template = examine.Templates[1];
		Assert.True(template.Root.gameObject.activeInHierarchy);
		Assert.False(examine.Templates[0].Root.gameObject.activeSelf);
		Assert.Same(poster, template.Img.sprite);
		Assert.False(template.IconDrag.gameObject.activeSelf);
		Assert.Equal(PlayState.Paused, cs.Director.state);
		Assert.True(Player.Click(template.Btn_Continue.gameObject));
		// After continue, one second carries the director past the Finish clip at 0.5.
		Player.RunSeconds(1);
		Game.NoExceptions();
		Assert.False(examine.gameObject.activeSelf);
		Assert.False(cs.IsExecuting);
	}

	static void Click(Component c)
	{
		// The message names the object that could not be clicked.
		Assert.True(Player.Click(c.gameObject), c.name + " is not clickable");
		// The extra frame lets the click's effects show before the next assert.
		Player.Frame();
	}

	/// <summary>
	/// Builds a session with `items` deletable children, each with its own button and a 0.5 s
	/// Delete clip. That clip length is why the test waits 0.6 s after each delete.
	/// </summary>
	static MobileDeleteSession Session(CutSceneBase c, string name, int items)
	{
		var session = Ui(name, c.transform, typeof(MobileDeleteSession)).GetComponent<MobileDeleteSession>();
		session.SessionName = name;
		for (int i = 0; i < items; i++)
		{
			var item = Ui("Item" + i, session.transform, typeof(MobileDeleteItem)).GetComponent<MobileDeleteItem>();
			item.Btn_Main = Button("Btn", item.transform);
			item.GetComponent<Animation>().clip = Player.MakeAnimationClip("Delete", 0.5f);
		}
		return session;
	}

	[Fact]
	public void PhoneDeleteOpensSessionsDeletesTheirItemsAndResumesWhenBothAreDone()
	{
		var main = Game.Boot();
		var cs = LoadActWith<CutSceneMobileDelete>(main, c =>
		{
			c.textMesh_Title = Label("Title", c.transform);
			c.MainMenu = Ui("MainMenu", c.transform);
			c.Btn_MenuSessionMessages = Button("Btn_Messages", c.MainMenu.transform);
			c.Btn_MenuSessionImages = Button("Btn_Images", c.MainMenu.transform);
			c.Btn_Back = Button("Btn_Back", c.transform);
			c.Session_Messages = Session(c, "Messages", 2);
			c.Session_Images = Session(c, "Images", 1);
			// The timeline pauses itself at 0; only completing the sessions is expected to resume
			// it toward Finish at 0.5.
			EzEventsTimeline(c.Director, Clip(0, 0.1, c, "Timeline_PlayControl", CommandsDispatching.TimelinePlayStatusEnum.Pause), Clip(0.5, 0.1, c, "CutScene_Finish"));
		});
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cs);
		Player.Frame(2);
		Assert.Equal("Main Menu", cs.textMesh_Title.text);
		Assert.False(cs.Btn_Back.gameObject.activeSelf);
		Click(cs.Btn_MenuSessionMessages);
		Assert.Equal("Messages", cs.textMesh_Title.text);
		Assert.False(cs.MainMenu.activeSelf || cs.Session_Images.gameObject.activeSelf);
		var items = cs.Session_Messages.GetComponentsInChildren<MobileDeleteItem>();
		Click(items[0].Btn_Main);
		// Back is pressed while the delete animation runs; the session is expected to stay open.
		Click(cs.Btn_Back);
		Assert.True(cs.Session_Messages.gameObject.activeSelf);
		Player.RunSeconds(0.6f);
		// Unity's overloaded == reports a destroyed object as null.
		Assert.True(items[0] == null);
		Click(items[1].Btn_Main);
		Player.RunSeconds(0.6f);
		Assert.True(cs.Session_Messages.Completed);
		// One finished session is not enough: the director stays paused until the images session
		// is done too.
		Assert.Equal(PlayState.Paused, cs.Director.state);
		Click(cs.Btn_Back);
		Assert.Equal("Main Menu", cs.textMesh_Title.text);
		Click(cs.Btn_MenuSessionImages);
		Click(cs.Session_Images.GetComponentInChildren<MobileDeleteItem>().Btn_Main);
		// 1.2 s covers the 0.5 s delete plus the resumed timeline reaching Finish.
		Player.RunSeconds(1.2f);
		Game.NoExceptions();
		Assert.Equal(0, cs.Session_Images.transform.childCount);
		Assert.False(cs.IsExecuting);
	}

	[Fact]
	public void WardrobeResumesOnceNoDraggableIsLeftOnThePenDrive()
	{
		var main = Game.Boot();
		GuiDragAndDropElementBase element = null;
		var cs = LoadActWith<CutSceneArmadio>(main, c =>
		{
			var panel = Panel<GuiPanel>("Wardrobe", c.transform, GuiPanel.PanelGroupIdEnum.None);
			panel.DefaultState = GuiComponent.StatusEnum.Active;
			c.Collider_PenDrive = Ui("PenDrive", panel.transform, typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>();
			// A 60×60 square collider stands for the pen drive; the shirt's 20×20 box is what gets
			// tested against it.
			c.Collider_PenDrive.points = new[] { new Vector2(-30, -30), new Vector2(30, -30), new Vector2(30, 30), new Vector2(-30, 30) };
			element = Ui("Shirt", panel.transform, typeof(Image), typeof(GuiDragAndDropElementBase), typeof(BoxCollider2D)).GetComponent<GuiDragAndDropElementBase>();
			element.GetComponent<BoxCollider2D>().size = new Vector2(20, 20);
			element.DragMode = GuiDragAndDropElementBase.DragModeEnum.Move;
			EzEventsTimeline(c.Director, Clip(0, 0.1, c, "StartGame"), Clip(0.5, 0.1, c, "CutScene_Finish"));
		});
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cs);
		Player.RunSeconds(0.5f);
		Assert.Equal(PlayState.Paused, cs.Director.state);
		// The pointer rests at screen centre, unpressed, for one frame before the drag.
		Player.SetMouse(new Vector2(960, 540), false);
		Player.Frame();
		// The drag moves 500 pixels right in 5 steps, holding the mouse at each point. With the
		// only draggable off the pen drive, the director is expected to resume.
		Assert.True(Player.Drag(element.gameObject, new Vector2(960, 540), new Vector2(1460, 540), 5, p => Player.SetMouse(p, true)));
		Player.Frame();
		Assert.Equal(PlayState.Playing, cs.Director.state);
		Player.RunSeconds(0.5f);
		Game.NoExceptions();
		Assert.False(cs.IsExecuting);
	}

	/// <summary>A manual events container adding 1 to the variable each time it is invoked.</summary>
	static TimelineEzEventsContainer Counter(Component progress, GameProgressManagement.VariableEnum variable)
	{
		// ADD with operand 1f makes each invocation raise the variable by one.
		var add = GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.ADD;
		return new TimelineEzEventsContainer { TargetGameObject = progress.gameObject, Events = new[] { Event(progress, "GameProgress_SetVariableOperation_Number", new object[] { variable, add, 1f, false }) } };
	}

	[Fact]
	public void HoldingTheManualControlMovesTheTimelineAndFiresInteractEventsElseIdleEvents()
	{
		var main = Game.Boot();
		var progress = main.GameManager.GameProgressManager;
		ManualTimelineControlManagement control = null;
		var cs = LoadActWith<CutSceneBase>(main, c =>
		{
			control = Ui("Scrub", c.transform, typeof(Image), typeof(ManualTimelineControlManagement)).GetComponent<ManualTimelineControlManagement>();
			control.Director = c.Director;
			control.OperateMode = ManualTimelineControlManagement.OperateModeEnum.Hold;
			control.Events_OnInteract = Counter(progress, GameProgressManagement.VariableEnum.Atto1_BusArrived);
			control.Events_OnIdle = Counter(progress, GameProgressManagement.VariableEnum.Atto1_PosterWatched);
			EzEventsTimeline(c.Director, Clip(0, 0.1, c, "Timeline_PlayControl", CommandsDispatching.TimelinePlayStatusEnum.Pause), Clip(0.5, 0.1, c, "CutScene_Finish"));
		});
		Func<GameProgressManagement.VariableEnum, float> value = v => progress.GetVariable(v).Values[0].FloatValue;
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cs);
		// With nothing held, the idle events are expected to fire on at least 8 of these 10
		// frames.
		Player.Frame(10);
		float idle = value(GameProgressManagement.VariableEnum.Atto1_PosterWatched);
		Assert.True(idle >= 8);
		Assert.Equal(PlayState.Paused, cs.Director.state);
		double time = cs.Director.time;
		Assert.True(Player.PointerDown(control.gameObject));
		Player.Frame(20);
		// Holding in Hold mode moves the timeline by exactly one frame delta per frame, checked to
		// 3 decimals.
		Assert.Equal(time + 20 * Player.FrameDeltaTime, cs.Director.time, 3);
		// 20 frames held give 20 interact events, and the idle count must not change meanwhile.
		Assert.Equal(20f, value(GameProgressManagement.VariableEnum.Atto1_BusArrived));
		Assert.Equal(idle, value(GameProgressManagement.VariableEnum.Atto1_PosterWatched));
		Player.RunSeconds(0.3f);
		Game.NoExceptions();
		Assert.False(cs.IsExecuting);
	}

	[Fact]
	public void TheLevelTitleResumesTheCutSceneItWasGivenWhenItFinishes()
	{
		var main = Game.Boot();
		// The cut scene pauses at 0.1; Finish sits at 5, so it is still executing when the title
		// takes over.
		var cs = LoadActWith<CutSceneBase>(main, c => EzEventsTimeline(c.Director, Clip(0.1, 0.1, c, "Timeline_PlayControl", CommandsDispatching.TimelinePlayStatusEnum.Pause), Clip(5, 0.1, c, "CutScene_Finish")));
		var cutScenes = main.GameManager.LevelManager.CutScenesManager;
		cutScenes.ExecuteCutScene(0, cs);
		Player.RunSeconds(0.3f);
		int finished = 0;
		cutScenes.ExecuteLevelTitleScene(cs, (s, e) => finished++);
		// Frames are stepped until the title stops, capped at 1200 so a stuck title cannot hang
		// the test.
		for (int i = 0; i < 1200 && cutScenes.CutScene_LevelTitle.IsExecuting; i++) Player.Frame();
		Game.NoExceptions();
		Assert.Equal(1, finished);
		Assert.Equal(PlayState.Playing, cs.Director.state);
	}

	[Fact]
	public void UnloadingTheActResetsARunningCutSceneWithoutFinishingIt()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var title = main.GameManager.LevelManager.CutScenesManager.CutScene_LevelTitle;
		int finished = 0;
		// The title runs with no cut scene to resume; unloading mid-run must reset it without
		// calling the callback.
		main.GameManager.LevelManager.CutScenesManager.ExecuteLevelTitleScene(null, (s, e) => finished++);
		Player.Frame(2);
		Assert.True(title.IsExecuting);
		main.LoadManager.UnloadCurrentLevel(null);
		Player.RunSeconds(2);
		title.gameObject.SetActive(false);
		Game.NoExceptions();
		Assert.False(title.IsExecuting);
		Assert.Equal(0, title.Director.time);
		Assert.Equal(0, finished);
	}
}
