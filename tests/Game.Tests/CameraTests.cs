/*
 * Checks the game camera and the components that depend on it: viewport bars, following, blends,
 * cutscene priority, zoom areas, zone travel fades, act helpers and canvas helpers. LoadAct
 * registers a builder for act 0's scene, so objects a test adds to the zone exist when the act
 * loads. Tests then move characters, call zone, level and cutscene methods, and advance time with
 * Player. They check viewport rectangles, camera positions, transposer distances, fade colours and
 * component results. Player.ScreenWidth is set by some tests and keeps its value.
 */
using System;
using Cinemachine;
using StandIn;
using UnityEngine;
using Xunit;
using static EntityManagement_Characters;

public class CameraTests
{
	/// <summary>The main scene, with what a test adds to act 0's zone built along with the act scene; the act is then loaded.</summary>
	static Main LoadAct(Action<Zone> build = null)
	{
		// The builder is registered under act 0's scene name, so Game.LoadAct builds the act scene
		// and the test's additions together. build receives the first Zone in the built act.
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () =>
		{
			var zone = ActScene.Build(0).GetComponentInChildren<Zone>();
			if (build != null) build(zone);
		}));
		Game.LoadAct(main);
		return main;
	}

	[Fact]
	public void ViewportStays16By9WithBarsForTheScreenSize()
	{
		var main = Game.Boot();
		var cam = main.CameraManager.GameCamera.CameraObj;
		// Before the screen width changes, the viewport covers the whole screen.
		Assert.Equal(new Rect(0, 0, 1, 1), cam.rect);
		Player.ScreenWidth = 2340;
		Player.Frame();
		// A wider screen is pillarboxed: 0.8205 is the 16:9 width over 2340, and each side bar is
		// (1 − 0.8205) / 2 ≈ 0.0897.
		Assert.Equal(0.0897f, cam.rect.x, 3);
		Assert.Equal(0.8205f, cam.rect.width, 3);
		Player.ScreenWidth = 1440;
		Player.Frame();
		// A narrower screen is letterboxed: the view keeps 0.75 of the height with a 0.125 bar
		// above and below, and the aspect stays 16/9.
		Assert.Equal(new Rect(0, 0.125f, 1, 0.75f), cam.rect);
		Assert.Equal(16f / 9, cam.aspect, 4);
	}

	[Fact]
	public void CameraFollowsTheMainCharacterWithTheZoneSettings()
	{
		Color sky = new Color(0.2f, 0.4f, 0.6f);
		// The zone settings are set while the act is built: background colour, zoom 12, a screen
		// position, and confines from x −20 to 20 and y −10 to 30.
		var main = LoadAct(zone => { zone.ZoneCameraSettings.BackgroundColor = sky; zone.ZoneCameraSettings.Zoom = 12; zone.ZoneCameraSettings.ScreenXY = new Vector2(0.4f, 0.8f); zone.ZoneCameraSettings.Confines.points = new[] { new Vector2(-20, -10), new Vector2(20, -10), new Vector2(20, 30), new Vector2(-20, 30) }; });
		Player.Frame();
		Game.NoExceptions();
		var game = main.CameraManager.GameCamera;
		var vcam = game.VirtualCamera_Default;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		Assert.Equal(main.GameManager.LevelManager.CurLevel.CurSection.CurZone.ZoneCameraSettings.Confines, vcam.GetComponent<CinemachineConfiner>().m_BoundingShape2D);
		Assert.Equal(sky, game.CameraObj.backgroundColor);
		// The zone's zoom becomes the framing transposer's camera distance.
		Assert.Equal(12f, vcam.FramingTransposer.m_CameraDistance);
		// Antonio shows at the zone's screen position (Y from the top), 12 in front of the camera.
		Vector3 shown = game.CameraObj.WorldToViewportPoint(antonio.transform.position);
		// Y 0.8 from the top is 1 − 0.8 = 0.2 in viewport coordinates, at depth 12, the zoom.
		Assert.True(new Vector3(0.4f, 0.2f, 12) == shown, "shown at " + shown);
		// Moving the character by SetPosition makes the default virtual camera log a teleport.
		string log = Game.Log(() => antonio.SetPosition(new Vector2(3, 0)));
		Assert.Contains("CAMERA VCamDefault (GameVirtualCamera) TELEPORT DELTA", log);
		Player.Frame();
		// The view stops at the confines' right edge.
		Assert.Equal(20f, game.CameraObj.ViewportToWorldPoint(new Vector3(1, 0, 12)).x, 3);
	}

	[Fact]
	public void SwitchingCharacterBlendsTheCameraOverTheBlendTime()
	{
		// Silvia stands at x = 2 in the zone. Switching to her with a 1 s blend leaves the camera
		// at her x once the blend is over.
		var main = LoadAct(zone => ActScene.Character(CharactersNameEnum.Silvia, zone.transform).transform.position = new Vector3(2, 0, 0));
		var camera = main.CameraManager.GameCamera.transform;
		float from = camera.position.x;
		main.GameManager.LevelManager.CurLevel.CurSection.CurZone.MainChar_SetCurrent(CharactersNameEnum.Silvia, false, 1f);
		Player.RunSeconds(0.1f);
		Assert.InRange(camera.position.x, from + 1, 1f);
		Player.RunSeconds(1f);
		Game.NoExceptions();
		Assert.Equal(2f, camera.position.x, 2);
	}

	static GameVirtualCamera VirtualCamera(string name, Transform parent)
	{
		// A cutscene camera needs these four components on one object; the test drives it through
		// GameVirtualCamera.
		return MainScene.Obj(name, parent, typeof(CinemachineVirtualCamera), typeof(GameVirtualCamera), typeof(CinemachineFramingTransposer), typeof(CinemachineConfiner)).GetComponent<GameVirtualCamera>();
	}

	static PolygonCollider2D Confines(string name, Transform parent)
	{
		var confines = MainScene.Obj(name, parent, typeof(PolygonCollider2D)).GetComponent<PolygonCollider2D>();
		// A 60 × 40 box centred on the zone origin.
		confines.points = new[] { new Vector2(-30, -20), new Vector2(30, -20), new Vector2(30, 20), new Vector2(-30, 20) };
		return confines;
	}

	[Fact]
	public void CutSceneCameraTakesPriorityWithItsSettingsAndGivesItBack()
	{
		CutSceneBase cs = null;
		PolygonCollider2D other = null;
		var main = LoadAct(zone =>
		{
			cs = MainScene.Obj("CutScene", zone.transform, typeof(CutSceneBase), typeof(UnityEngine.Playables.PlayableDirector)).GetComponent<CutSceneBase>();
			cs.Director = cs.GetComponent<UnityEngine.Playables.PlayableDirector>();
			cs.Director.playOnAwake = false;
			var vcam = VirtualCamera("VCamCutScene", zone.transform);
			vcam.transform.position = new Vector3(10, 5, -20);
			var settings = MainScene.Obj("Settings", vcam.transform, typeof(CameraSettings)).GetComponent<CameraSettings>();
			settings.Zoom = 8;
			settings.BackgroundColor = Color.red;
			settings.Confines = Confines("CutSceneConfines", zone.transform);
			other = Confines("OtherConfines", zone.transform);
			// The cutscene camera sits at (10, 5, −20), with zoom 8, a red background and its own
			// confines, all from the CameraSettings child. Cutscene calls address it as index 0 of
			// VirtualCameras.
			cs.VirtualCameras = new[] { vcam };
		});
		var game = main.CameraManager.GameCamera;
		var brain = game.GetComponent<CinemachineBrain>();
		var cam = cs.VirtualCameras[0];
		var from = game.transform.position;
		// Within one frame, priority switches the brain to the cutscene camera and the background
		// to red, but the position still blends.
		cs.VirtualCamera_CutSceneGivePriority(0, 1.5f);
		Player.Frame();
		Assert.Same(cam.VirtualCamera, brain.ActiveVirtualCamera);
		Assert.Equal(Color.red, game.CameraObj.backgroundColor);
		// The camera blends there over 1.5 s, eased: halfway at 0.75 s.
		Assert.Equal(from, game.transform.position);
		Player.RunSeconds(0.75f);
		// Halfway through the blend, x is the mean of the start x and 10.
		Assert.Equal((from.x + 10) / 2, game.transform.position.x, 2);
		Player.RunSeconds(1f);
		Assert.Equal(new Vector3(10, 5, -20), game.transform.position);
		// Following Antonio, then teleporting to the follow position, puts the camera on him at
		// once with the settings' zoom 8.
		cs.CutScene_VirtualCamera_SetFollowCharacter(0, CharactersNameEnum.Antonio, 2f);
		cs.VirtualCamera_TeleportToFollowPosition(CameraGame.VirtualCameraTypeEnum.Current);
		Player.Frame();
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter.transform.position;
		// The settings' screen position (0.5, 0.9 from the top) puts Antonio 8 below the centre of a view 10 high.
		Assert.True(new Vector3(antonio.x, antonio.y + 8, antonio.z - 8) == game.transform.position, "camera at " + game.transform.position);
		// Confines can be swapped for any object's collider. Turning confines off disables the
		// confiner on both the cutscene and default cameras.
		cs.CutScene_VirtualCamera_SetConfines(0, other.gameObject);
		Assert.Same(other, cam.GetComponent<CinemachineConfiner>().m_BoundingShape2D);
		cs.VirtualCamera_SetConfinesActiveStatus(false);
		Assert.False(cam.GetComponent<CinemachineConfiner>().enabled || game.VirtualCamera_Default.GetComponent<CinemachineConfiner>().enabled);
		// Removing priority gives control back to the default camera, which blends over 0.5 s from
		// distance 8 to its own 14. z moves from antonio.z − 8 to antonio.z − 14, and the cutscene
		// camera's framing is turned off.
		cs.VirtualCamera_CutSceneRemoveAllPriority(0.5f);
		Player.Frame();
		Assert.Same(game.VirtualCamera_Default.VirtualCamera, brain.ActiveVirtualCamera);
		Assert.Equal(antonio.z - 8, game.transform.position.z);
		Player.RunSeconds(0.5f);
		Game.NoExceptions();
		Assert.Equal(antonio.z - 14, game.transform.position.z, 3);
		Assert.Equal(14f, game.VirtualCamera_Default.FramingTransposer.m_CameraDistance);
		Assert.False(cam.FramingTransposer.enabled);
		// Given priority with a blend, the following cutscene camera blends instead of snapping.
		string log = Game.Log(() => { cs.VirtualCamera_CutSceneGivePriority(0, 1f); Player.Frame(); });
		Assert.DoesNotContain("CAMERA VCamCutScene (GameVirtualCamera) TELEPORT", log);
	}

	[Fact]
	public void ZoomAreaScalesTheCameraDistanceWithinItsLimits()
	{
		var main = LoadAct(zone =>
		{
			var go = new GameObject("ZoomArea");
			go.SetActive(false);
			go.transform.SetParent(zone.transform, false);
			// The object is built inactive and enabled only after its collider is set up. The
			// trigger covers x from −4 to 4 and y from 0 to 2.
			var anchor = go.AddComponent<AnchorPoint_CameraModifier>();
			anchor.Zoom_RangeMin = 0.1f;
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(8, 2);
			box.offset = new Vector2(0, 1);
			go.SetActive(true);
		});
		var transposer = main.CameraManager.GameCamera.VirtualCamera_Default.FramingTransposer;
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		Player.Frame(3);
		// Inside the area the distance drops from the default 14: to 7 at the start point and to 4
		// at x = 0.2. At x = 8, outside the box, it returns to 14.
		Assert.Equal(7f, transposer.m_CameraDistance, 3);
		antonio.SetPosition(new Vector2(0.2f, 0));
		Player.Frame(3);
		Assert.Equal(4f, transposer.m_CameraDistance);
		antonio.SetPosition(new Vector2(8, 0));
		Player.Frame(3);
		Game.NoExceptions();
		Assert.Equal(14f, transposer.m_CameraDistance);
	}

	/// <summary>
	/// Movement blocking is read from the input manager's applied constraints.
	/// </summary>
	static bool InputBlocked(Main main) => main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement);

	[Fact]
	public void ZoneTravelFadesOutAndBackInWithItsCallbacksWhileInputIsBlocked()
	{
		var main = LoadAct();
		Player.RunSeconds(1.5f);
		var level = main.GameManager.LevelManager.CurLevel;
		var img = main.CameraManager.GameCamera.cameraEffectsManager.Img_Fade;
		Assert.False(img.enabled);
		int midway = 0, completed = 0;
		// The travel fades out for 0.5 s, calls midway, fades in for 0.5 s, then calls completed.
		// At 0.25 s the fade image is about half opaque, and movement input is blocked meanwhile.
		level.ZoneTravel_Start(main.GameManager.EntityManager.Characters.CurrentMainCharacter, level.CurSection.CurZone, level.CurSection.CurZone, (s, e) => midway++, false, (s, e) => completed++, 0.5f, 0.5f);
		Player.RunSeconds(0.25f);
		Assert.InRange(img.color.a, 0.4f, 0.6f);
		Assert.True(InputBlocked(main));
		Player.RunSeconds(0.3f);
		Assert.Equal(1, midway);
		Assert.Equal(0, completed);
		// By 1.05 s the fade-in is over: alpha is 0 and input is free again.
		Player.RunSeconds(0.5f);
		Game.NoExceptions();
		Assert.Equal(1, completed);
		Assert.Equal(0f, img.color.a);
		Assert.False(InputBlocked(main));
	}

	[Fact]
	public void FadeOfNoDurationEndsAtOnceAndTheOverlayKeepsItsAlphaUnlessAskedAndItsColourThroughFades()
	{
		var main = LoadAct();
		Player.RunSeconds(1.5f);
		var level = main.GameManager.LevelManager.CurLevel;
		var img = main.CameraManager.GameCamera.cameraEffectsManager.Img_Fade;
		int completed = 0;
		// With zero durations for both fades and no midway callback, the travel still completes
		// within three frames.
		level.ZoneTravel_Start(main.GameManager.EntityManager.Characters.CurrentMainCharacter, level.CurSection.CurZone, level.CurSection.CurZone, null, false, (s, e) => completed++, 0, 0);
		Player.Frame(3);
		Assert.Equal(1, completed);
		Assert.False(InputBlocked(main));
		// With false only the colour is taken and the overlay keeps alpha 0. With true, the alpha
		// 0.3 is applied and the image is enabled.
		level.CurSection.CurZone.Camera_SetFadeBgColor(new Color(1, 0, 0, 0.3f), false);
		Assert.Equal(new Color(1, 0, 0, 0), img.color);
		level.CurSection.CurZone.Camera_SetFadeBgColor(new Color(1, 0, 0, 0.3f), true);
		Player.Frame();
		Game.NoExceptions();
		Assert.Equal(new Color(1, 0, 0, 0.3f), img.color);
		Assert.True(img.enabled);
		// A 0.2 s fade-out brings alpha to 1 while keeping the red set above.
		level.CurSection.CurZone.Camera_FadeOut(0.2f, false);
		Player.RunSeconds(0.3f);
		Assert.Equal(new Color(1, 0, 0, 1), img.color);
	}

	[Fact]
	public void ActHelpersKeepScreenSizeJitterScrollAndBlink()
	{
		Transform icon = null, label = null, noisy = null, scroller = null;
		SpriteRenderer light = null;
		CanvasGroup sign = null, badge = null;
		var main = LoadAct(zone =>
		{
			// Both scalers give a scale of 2 at first and 1 once the lens orthographic size is set
			// to 5.
			icon = MainScene.Obj("Icon", zone.transform, typeof(ConstantSizeScaler)).transform;
			label = MainScene.Obj("Label", zone.transform, typeof(TransformConstantScaleOnCamera)).transform;
			noisy = MainScene.Obj("Noisy", zone.transform).transform;
			noisy.localPosition = new Vector3(1, 1, 0);
			// In Auto mode the object moves by itself, staying within 0.02 of (1, 1).
			noisy.gameObject.AddComponent<TransformNoiseManagement>().OperateMode = TransformNoiseManagement.OperateModeEnum.Auto;
			scroller = MainScene.Obj("Clouds", zone.transform, typeof(SpriteRenderer)).transform;
			scroller.GetComponent<SpriteRenderer>().sprite = Player.MakeSprite("Clouds");
			// The sprite scrolls along x: after 0.5 s its x is the start plus 0.5, wrapped modulo
			// 0.64.
			scroller.gameObject.AddComponent<UVScroller>().Direction = new Vector3(1, 0, 0);
			light = MainScene.Obj("Light", zone.transform, typeof(SpriteRenderer), typeof(Blinker)).GetComponent<SpriteRenderer>();
			sign = MainScene.Ui("Sign", zone.transform, typeof(CanvasGroup), typeof(Blinker)).GetComponent<CanvasGroup>();
			// The sign, in Custom mode, is counted by its alpha changes. The light and badge keep
			// the default mode and match the GUI manager's BlinkState every frame.
			sign.GetComponent<Blinker>().Mode = Blinker.ModeEnum.Custom;
			badge = MainScene.Ui("Badge", zone.transform, typeof(CanvasGroup), typeof(Blinker)).GetComponent<CanvasGroup>();
		});
		Player.Frame();
		Assert.Equal(Vector3.one * 2, icon.localScale);
		Assert.Equal(Vector3.one * 2, label.localScale);
		main.CameraManager.GameCamera.VirtualCamera_Default.VirtualCamera.m_Lens.OrthographicSize = 5;
		Player.Frame(2);
		Assert.Equal(Vector3.one, icon.localScale);
		Assert.Equal(Vector3.one, label.localScale);
		Player.RunSeconds(0.2f);
		Assert.NotEqual(new Vector3(1, 1, 0), noisy.localPosition);
		Assert.InRange(noisy.localPosition.x, 0.98f, 1.02f);
		Assert.InRange(noisy.localPosition.y, 0.98f, 1.02f);
		float x = scroller.position.x;
		Player.RunSeconds(0.5f);
		Assert.Equal((x + 0.5f) % 0.64f, scroller.position.x, 2);
		int lightToggles = 0, signToggles = 0;
		// Over sixty frames, the light and the sign must each toggle between two and four times.
		for (int i = 0; i < 60; i++)
		{
			bool on = light.enabled;
			float alpha = sign.alpha;
			Player.Frame();
			Assert.InRange(noisy.localPosition.x, 0.98f, 1.02f);
			Assert.InRange(noisy.localPosition.y, 0.98f, 1.02f);
			Assert.Equal(main.GuiManager.BlinkState, light.enabled);
			Assert.Equal(main.GuiManager.BlinkState ? 1f : 0f, badge.alpha);
			if (on != light.enabled) lightToggles++;
			if (alpha != sign.alpha) signToggles++;
		}
		Game.NoExceptions();
		Assert.InRange(lightToggles, 2, 4);
		Assert.InRange(signToggles, 2, 4);
	}

	[Fact]
	public void CanvasHelpersTakeTheMainCameraAndFitItsViewport()
	{
		var main = Game.Boot();
		var canvas = MainScene.Ui("OverlayCanvas", null, typeof(Canvas), typeof(CanvasScalerWithRect), typeof(CanvasScreenSpaceCameraFix)).GetComponent<Canvas>();
		// The canvas is switched to overlay mode after creation, with the scaler and the camera
		// fix already on it.
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		var overlay = MainScene.Ui("Overlay", canvas.transform, typeof(OverlayRectAspectRatioFixer)).GetComponent<OverlayRectAspectRatioFixer>();
		overlay.Cam = main.CameraManager.GameCamera.CameraObj;
		Player.ScreenWidth = 2560;
		Player.Frame(2);
		Game.NoExceptions();
		// After two frames the canvas has taken the game camera as its world camera, and the
		// scaler renders with that same camera.
		Assert.Same(main.CameraManager.GameCamera.CameraObj, canvas.worldCamera);
		Assert.Same(canvas.worldCamera, canvas.GetComponent<CanvasScalerWithRect>().RenderCamera);
		// The overlay canvas has the screen's size; the pillarboxed viewport is 3/4 of its width.
		Assert.Equal(new Vector2(-640, 0), overlay.GetComponent<RectTransform>().sizeDelta);
	}
}
