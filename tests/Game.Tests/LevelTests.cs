/*
 * Covers the level flow from the acts page through act loading, the level-title cutscene, zone
 * start and zone travel. It also covers input-constraint requests, act completion, zone lights and
 * editor debug switches. WithAct re-registers "Atto1" so that each load builds act 0 through
 * ActScene and then runs the test's callback, so it must be called before the act loads. Play
 * builds a director whose clips call named commands such as Zone_TravelResume, letting a test
 * trigger what a scene's timeline would. Results are read from the level manager, camera, applied
 * input constraints, progress variables and saved prefs.
 */
using System;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameProgressManagement;
using static MainScene;

public class LevelTests
{
	/// <summary>Registers again, after boot, act 0's scene as ActScene builds it plus what the test adds to it.</summary>
	static void WithAct(Action<Level> add)
	{
		// The lambda is registered, not run: add executes on each load of the scene, which is why
		// tests read captured zones only after LoadAct.
		Player.RegisterScene("Atto1", () => add(ActScene.Build(0)));
	}

	/// <summary>A second zone in the act's section (asleep until first started), with a start point at x=5.</summary>
	static Zone AddZone(Level level)
	{
		var section = level.GetComponentInChildren<Section>();
		var go = Obj("Zone1", section.ZonesContainer);
		// The zone is created inactive, so it does not start with the section.
		go.SetActive(false);
		var zone = go.AddComponent<Zone>();
		// Travel parents the character under the zone's Characters plane, so one is added.
		Obj("CharsPlane", zone.transform, typeof(ZonePlane)).GetComponent<ZonePlane>().PlaneType = ZonePlane.PlanesTypeEnum.Characters;
		zone.DefaultStartPoint = Obj("Start", zone.transform, typeof(AnchorPoint)).GetComponent<AnchorPoint>();
		zone.DefaultStartPoint.transform.localPosition = new Vector3(5, 0, 0);
		zone.ZoneCameraSettings = Obj("Cam", zone.transform, typeof(CameraSettings), typeof(PolygonCollider2D)).GetComponent<CameraSettings>();
		zone.ZoneCameraSettings.Confines = zone.ZoneCameraSettings.GetComponent<PolygonCollider2D>();
		// Zoom 9 lets tests recognise this zone's camera settings once they are applied.
		zone.ZoneCameraSettings.Zoom = 9;
		return zone;
	}

	/// <summary>Plays a timeline whose clips call commands, as a scene's director would.</summary>
	static PlayableDirector Play(params (double, double, Component, string, object[])[] clips)
	{
		var director = Obj("Director", null, typeof(PlayableDirector)).GetComponent<PlayableDirector>();
		// Each tuple is two times, the target component, the command name and its arguments, as
		// Timelines.Clip returns them.
		Timelines.EzEventsTimeline(director, clips);
		director.Play();
		return director;
	}

	/// <summary>The tint an entity sets on its skeleton.</summary>
	static Color Tint(Entity entity)
	{
		var skeleton = entity.SkeletonAnim.Skeleton;
		// Alpha is dropped, so the result compares with the opaque Color constants.
		return new Color(skeleton.r, skeleton.g, skeleton.b);
	}

	[Fact]
	public void ActsPageLoadsTheActUnderTheGameContainerAndStartsItsFirstZone()
	{
		var main = Game.Boot();
		var root = (GuiPanel_MainMenu_Root)main.MainMenuManager.Panel_MainMenu.Panel_Pages[0];
		// Page 0 is the root page; its start button leads to page 1, the acts page, whose own
		// start button loads the act.
		Assert.True(Player.Click(root.Btn_StartGame.gameObject));
		Player.Frame();
		var atti = (GuiPanel_MainMenu_PageAtti)main.MainMenuManager.Panel_MainMenu.Panel_Pages[1];
		Assert.True(Player.Click(atti.Btn_StartGame.gameObject));
		Player.Frame();
		Assert.Equal(GuiComponent.StatusEnum.Deactivated, main.MainMenuManager.Status);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(main.LoadManager.IsLoading);
		Assert.True(main.LoadManager.Panel.gameObject.activeSelf);
		// Right after the click the menu is deactivated, time runs at scale 1, and the loading
		// panel shows while the in-game overlay is hidden.
		Assert.False(main.GuiManager.InGameOverlayGUI.gameObject.activeSelf);
		// Up to 1200 frames are allowed for loading and the title cutscene to reach a started
		// zone.
		for (int i = 0; i < 1200 && !Game.ZoneStarted(main); i++) Player.Frame();
		Game.NoExceptions();
		var level = main.GameManager.LevelManager.CurLevel;
		Assert.Equal(main.GameManager.GameContainer, level.transform.parent);
		Assert.Equal("Atto1", SceneManager.GetActiveScene().name);
		Assert.False(main.LoadManager.Panel.gameObject.activeSelf);
		Assert.Equal(0, level.Index);
		Assert.Equal(2, level.SpritesSlidesRythmGame.Length);
		Assert.True(level.CurSection.CurZone.IsStarted);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		Assert.Equal(EntityManagement_Characters.CharactersNameEnum.Antonio, antonio.NameFromEnum);
	}

	[Fact]
	public void LevelStartPlacesTheCharacterShowsTheTitleThenFadesInTheStartZone()
	{
		var main = Game.Boot();
		// The flag is set before loading; this level start clears it, unlike the debug-switch test
		// where it survives.
		main.GameManager.GameProgressManager.SetVariable(VariableEnum.Atto1_BusArrived, true, false);
		main.MainMenuManager.Close();
		main.LoadManager.LoadLevel(0);
		var title = main.GameManager.LevelManager.CutScenesManager.CutScene_LevelTitle;
		// Waits up to 300 frames for the title conversation to begin.
		for (int i = 0; i < 300 && !main.GuiManager.Dialogue_IsConversationPlaying("GAME/TITLES/ATTO1"); i++) Player.Frame();
		var level = main.GameManager.LevelManager.CurLevel;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		Assert.False(main.GameManager.GameProgressManager.GetVariable(VariableEnum.Atto1_BusArrived).Values[0].BoolValue);
		Assert.Equal(level.CurSection.CurZone.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform, antonio.transform.parent);
		Assert.Equal(-2f, antonio.transform.position.x, 3);
		Assert.True(title.gameObject.activeSelf);
		Assert.Equal(PlayState.Paused, title.Director.state);
		Assert.Equal("Act 1", main.GuiManager.DialogueUI_Overlay.GetComponentInChildren<Text>().text);
		// While the title plays, its director is paused, the character already sits in the
		// Characters plane at x -2, and the zone has not started.
		Assert.False(level.CurSection.CurZone.IsStarted);
		// Then waits for both the zone start and the end of the camera fade, as LoadAct does.
		for (int i = 0; i < 1200 && (!Game.ZoneStarted(main) || main.CameraManager.GameCamera.IsFading()); i++) Player.Frame();
		Game.NoExceptions();
		Assert.False(title.gameObject.activeSelf);
		Assert.True(level.CurSection.CurZone.IsStarted);
		// Once the fade-in ends, no input constraint remains.
		Assert.Equal(InputManagement.InputConstraints.ConstraintTypeEnum.None, main.InputManager.GetAppliedConstraints().Get());
	}

	[Fact]
	public void ZoneStartSetsItsEntitiesCameraAndTouchControlsAndCallsItsListeners()
	{
		Character silvia = null;
		var main = Game.Boot();
		WithAct(level =>
		{
			silvia = ActScene.Character(EntityManagement_Characters.CharactersNameEnum.Silvia, level.transform);
			var zone = level.GetComponentInChildren<Zone>();
			zone.ZoneCameraSettings.Zoom = 9;
			var spot = Obj("Spot", zone.transform, typeof(AnchorPoint)).GetComponent<AnchorPoint>();
			spot.transform.localPosition = new Vector3(3, 0, 0);
			// One entity config: the character starts active at a spot at local x 3 with a red
			// tint.
			zone.EntitiesConfig.Configs = new[] { new Zone.EntitiesSetup.EntityConfiguration { CharName = EntityManagement_Characters.CharactersNameEnum.Silvia, InitialActive = true, DefaultStartPosition = spot, SetTintColor = true, DefaultTintColor = Color.red } };
		});
		int starting = 0;
		// The listener is added before loading, so the single zone start is counted.
		main.GameManager.LevelManager.AddListener_ZoneIsStarting((s, e) => starting++);
		var level = Game.LoadAct(main);
		Game.NoExceptions();
		Assert.Equal(1, starting);
		Assert.True(silvia.gameObject.activeSelf);
		Assert.Equal(level.CurSection.CurZone.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform, silvia.transform.parent);
		Assert.Equal(3f, silvia.transform.position.x, 3);
		Assert.Equal(Color.red, Tint(silvia));
		Assert.Equal(9f, main.CameraManager.GameCamera.CurCamSettings.Zoom);
		Assert.Equal(TouchControlsManagement.VisualStateEnum.Directions_And_Actions_Visible, main.GuiManager.GetTouchControlsVisualState());
		// TotalZoneTravels is already 1 after only the first zone start.
		Assert.Equal(1f, main.GameManager.GameProgressManager.GetVariable(VariableEnum.TotalZoneTravels).Values[0].FloatValue);
	}

	[Fact]
	public void ZoneTravelPausesAtMidwayUntilResumedThenMovesTheEntityAndReleasesInput()
	{
		Zone zone1 = null;
		var main = Game.Boot();
		WithAct(level => zone1 = AddZone(level));
		var level = Game.LoadAct(main);
		var zone0 = level.CurSection.CurZone;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		int midway = 0, completed = 0;
		// The arguments are the entity, the source zone, the target start point, a midway
		// callback, true, a completion callback and two 0.5 values. With true, the test shows
		// travel waiting at midway.
		level.ZoneTravel_Start(antonio, zone0, zone1.DefaultStartPoint, (s, e) => midway++, true, (s, e) => completed++, 0.5f, 0.5f);
		Player.Frame();
		// While travel runs, character movement is constrained.
		Assert.True(main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement));
		Player.RunSeconds(1);
		Assert.Equal(1, midway);
		// After a second the midway callback has run once, but the current zone is still zone0.
		Assert.Equal(zone0, level.CurSection.CurZone);
		// The Zone_TravelResume command on zone0 lets the travel continue.
		Play(Timelines.Clip(0, 0.1, zone0, "Zone_TravelResume"));
		Player.Frame();
		Assert.Equal(zone1, level.CurSection.CurZone);
		Assert.True(zone1.IsStarted);
		Assert.False(zone0.gameObject.activeSelf);
		Assert.Equal(zone1.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform, antonio.transform.parent);
		Assert.Equal(5f, antonio.transform.position.x, 3);
		// One frame later zone1 has started and zone0 is inactive. The character sits at zone1's
		// start point (x 5) and the camera uses zone1's zoom 9.
		Assert.Equal(9f, main.CameraManager.GameCamera.CurCamSettings.Zoom);
		Assert.Equal(0, completed);
		Player.RunSeconds(1);
		Game.NoExceptions();
		Assert.Equal(1, completed);
		// Completion comes only after more time passes, and the constraints clear with it.
		Assert.Equal(InputManagement.InputConstraints.ConstraintTypeEnum.None, main.InputManager.GetAppliedConstraints().Get());
	}

	[Fact]
	public void InputRequestsCombineBlockMovementUntilTheirRequesterIsRemovedAndWhileFading()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var levels = main.GameManager.LevelManager;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		GameObject a = new GameObject("A"), b = new GameObject("B");
		levels.InputConstraints_SetRequest(a, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, false, false));
		levels.InputConstraints_SetRequest(b, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, false, true, false));
		// Requester a sets movement and requester b sets anchor points; the applied constraints
		// combine both.
		Assert.Equal(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement | InputManagement.InputConstraints.ConstraintTypeEnum.AnchorPoints, main.InputManager.GetAppliedConstraints().Get());
		float x = antonio.transform.position.x;
		Player.PressKey(KeyCode.RightArrow);
		Player.RunSeconds(0.5f);
		Assert.Equal(x, antonio.transform.position.x, 3);
		levels.InputConstraints_RequesterRemove(a);
		Assert.Equal(InputManagement.InputConstraints.ConstraintTypeEnum.AnchorPoints, main.InputManager.GetAppliedConstraints().Get());
		Player.RunSeconds(0.5f);
		// Removing a leaves only b's constraint, so the held arrow now walks.
		Assert.True(antonio.transform.position.x > x + 0.1f);
		Player.ReleaseKey(KeyCode.RightArrow);
		main.CameraManager.GameCamera.FadeOut(1, null);
		// Starting a fade out adds the Cutscenes constraint with no requester involved.
		Assert.True(main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.Cutscenes));
		Game.NoExceptions();
	}

	[Fact]
	public void ActCompletedSavesTheReachedActAndGameFinishedUnloadsItThenOpensTheMenu()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		var zone = level.CurSection.CurZone;
		Play(Timelines.Clip(0, 0.1, zone, "Level_CurrentCompleted"), Timelines.Clip(0.2, 0.1, zone, "Level_GameFinished"));
		Player.RunSeconds(0.1f);
		Assert.Equal(1, main.GameManager.GameProgressManager.CurGameStatus.GameDataVar.ReachedLevelID);
		// At 0.1 s Level_CurrentCompleted raises ReachedLevelID from act 0's 1 and writes it into
		// the save JSON under SaveGameKey; Level_GameFinished follows at 0.2 s.
		Assert.Contains("\"ReachedLevelID\":1", PlayerPrefs.GetString(GameStatus.SaveGameKey));
		main.GuiManager.Dialogue_StartConversation("GAME/CREDITS");
		// Up to 60 frames are allowed for unloading to begin, during which the menu must not be
		// active, and 60 more for it to end.
		for (int i = 0; i < 60 && !main.LoadManager.IsLoading; i++) Player.Frame();
		Assert.NotEqual(GuiComponent.StatusEnum.Active, main.MainMenuManager.Status);
		for (int i = 0; i < 60 && main.LoadManager.IsLoading; i++) Player.Frame();
		Game.NoExceptions();
		Assert.True(main.GameManager.LevelManager.CurLevel == null);
		Assert.Equal(1, SceneManager.sceneCount);
		Assert.False(main.GuiManager.Dialogue_IsConversationPlaying(""));
		Assert.Equal(GuiComponent.StatusEnum.Active, main.MainMenuManager.Status);
		// Afterwards only the main scene remains, no conversation plays, and the menu is active on
		// page 2.
		Assert.Equal(2, main.MainMenuManager.Panel_MainMenu.CurPageIndex);
	}

	[Fact]
	public void LightsTintTheCharacterBetweenTheLightItStandsInAndTheNext()
	{
		Zone zone1 = null;
		var main = Game.Boot();
		WithAct(level =>
		{
			zone1 = AddZone(level);
			zone1.LightsManager = Obj("Lights", zone1.transform, typeof(ZoneLightsManagement)).GetComponent<ZoneLightsManagement>();
			foreach (var (x, color) in new[] { (0f, Color.red), (10f, Color.blue) })
			{
				var light = Obj("Light", zone1.LightsManager.transform, typeof(BoxCollider2D), typeof(LightTrigger)).GetComponent<LightTrigger>();
				light.transform.localPosition = new Vector3(x, 0, 0);
				light.GetComponent<BoxCollider2D>().size = new Vector2(1, 10);
				// Two lights at local x 0 and 10, each 1 wide and 10 tall, coloured red and blue.
				light.LightColor = color;
			}
		});
		var level = Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		// Zero durations with no pause or callbacks move the character straight to zone1's start
		// at x 5.
		level.ZoneTravel_Start(antonio, level.CurSection.CurZone, zone1.DefaultStartPoint, null, false, null, 0, 0);
		Player.RunSeconds(0.2f);
		Game.NoExceptions();
		var box = zone1.LightsManager.GetComponentInChildren<BoxCollider2D>();
		Assert.Equal(new Vector2(10, 10), box.size);
		// The first light's box stretches to reach the next light: width 10 at offset 5 spans x 0
		// to 10.
		Assert.Equal(new Vector2(5, 0), box.offset);
		// At x 5 the character is halfway between the two lights, so its tint is Lerp(red, blue,
		// 0.5).
		Assert.Equal(Color.Lerp(Color.red, Color.blue, 0.5f), Tint(antonio));
	}

	[Fact]
	public void DebugSwitchesBypassTheSaveAndTheTitleAndChooseTheStartZoneInTheEditor()
	{
		Zone zone1 = null;
		// This setup runs before the main scene's Awake: the act is registered, the editor flag
		// set, an unreadable save stored, and three debug switches turned on.
		var main = Game.Boot(m =>
		{
			WithAct(level => zone1 = AddZone(level));
			Player.IsEditor = true;
			PlayerPrefs.SetString(GameStatus.SaveGameKey, "not a save");
			m.GameConfig.DebugConfig.BypassLoadSaveProgress = true;
			m.GameConfig.DebugConfig.BypassCutsceneLevelStart = true;
			m.GameConfig.DebugConfig.Start_ZoneIndex = 1;
		});
		// The stored string is left unchanged by boot.
		Assert.Equal("not a save", PlayerPrefs.GetString(GameStatus.SaveGameKey));
		main.GameManager.GameProgressManager.SetVariable(VariableEnum.Atto1_BusArrived, true, false);
		var level = Game.LoadAct(main);
		Game.NoExceptions();
		// Less than 2 s elapsed, and the title stays inactive, so the title cutscene was skipped.
		Assert.True(Time.time < 2);
		Assert.False(main.GameManager.LevelManager.CutScenesManager.CutScene_LevelTitle.gameObject.activeSelf);
		Assert.Equal(zone1, level.CurSection.CurZone);
		// Start_ZoneIndex 1 starts in the added zone, and the bus flag stays true.
		Assert.True(main.GameManager.GameProgressManager.GetVariable(VariableEnum.Atto1_BusArrived).Values[0].BoolValue);
	}

	[Fact]
	public void InTheEditorTheOpenActSceneIsReusedAtStartAndTheLoadCommandSwitchesToAnotherAct()
	{
		var main = Game.Boot(m =>
		{
			Player.IsEditor = true;
			m.GameConfig.DebugConfig.BypassMainMenuOnStart = true;
			// Atto2 is opened during boot with the editor flag on and the menu bypassed, and the
			// level manager starts from it as index 1.
			SceneManager.LoadScene("Atto2", LoadSceneMode.Additive);
		});
		for (int i = 0; i < 1200 && !Game.ZoneStarted(main); i++) Player.Frame();
		var level = main.GameManager.LevelManager.CurLevel;
		// Two scenes: the main one and Atto2, with nothing extra loaded.
		Assert.Equal(2, SceneManager.sceneCount);
		Assert.Equal(1, level.Index);
		Assert.NotEqual(GuiComponent.StatusEnum.Active, main.MainMenuManager.Status);
		// The Level_Load command with argument 0 switches to act 0.
		Play(Timelines.Clip(0, 0.1, level.CurSection.CurZone, "Level_Load", 0));
		// level still points at the old act, so the loop waits until Unity reports that object
		// destroyed and the new zone has started.
		for (int i = 0; i < 1200 && (level != null || !Game.ZoneStarted(main)); i++) Player.Frame();
		Game.NoExceptions();
		Assert.Equal(0, main.GameManager.LevelManager.CurLevel.Index);
		Assert.Equal(2, SceneManager.sceneCount);
		// Atto2 is replaced rather than joined: there are still two scenes, with Atto1 active.
		Assert.Equal("Atto1", SceneManager.GetActiveScene().name);
	}
}
