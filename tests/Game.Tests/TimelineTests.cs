/*
 * Covers the timeline event track and the transform-blender track, progress arrangements,
 * clickable anchors and the demo director manager. Dispatcher makes a CommandsDispatching with its
 * own PlayableDirector; the Timelines helpers build tracks of clips that call named methods with
 * arguments; Ev reaches back into a built clip to change how or when its event fires. Each test
 * plays the director, runs simulated seconds and reads progress variables through Num as counters
 * or checks transforms and components.
 */
using System.Linq;
using Dalsato.TimelineEzEvents;
using Dalsato.TimelineTransformBlender;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;
using V = GameProgressManagement.VariableEnum;
using Vector3StartEnd = Dalsato.TimelineTransformBlender.TimelineTransformBlenderHelper.Vector3StartEnd;
using Op = GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum;

public class TimelineTests
{
	/// <summary>A dispatcher with its own director, as a scene's timeline object holds them (unscaled time: the menu keeps the game paused).</summary>
	public static CommandsDispatching Dispatcher(string name = "Timeline")
	{
		var cd = MainScene.Obj(name, null, typeof(CommandsDispatching), typeof(PlayableDirector)).GetComponent<CommandsDispatching>();
		// The director is wired in directly and does not play on awake, so a test builds its
		// tracks before calling Play.
		cd.Director = cd.GetComponent<PlayableDirector>();
		cd.Director.playOnAwake = false;
		cd.Director.timeUpdateMode = DirectorUpdateMode.UnscaledGameTime;
		return cd;
	}

	public static float Num(V v) => Main.Instance.GameManager.GameProgressManager.GetVariable(v).Values[0].FloatValue;
	/// <summary>
	/// Returns the first event of the given clip on the first output track, so a test can change
	/// its invocation mode or method slots after the timeline is built.
	/// </summary>
	static EzEvent Ev(TimelineAsset t, int clip) => ((TimelineEzEventsClip)t.GetOutputTracks().First().GetClips().ElementAt(clip).asset).behaviourTemplate.EventsContainer.Events[0];
	/// <summary>
	/// A clip that adds 1 to v while its time range is entered.
	/// </summary>
	static (double, double, Component, string, object[]) Add(Component cd, double start, double duration, V v) => Timelines.Clip(start, duration, cd, "GameProgress_SetVariableOperation_Number", v, Op.ADD, 1f, false);

	[Fact]
	public void ClipEventsFireOnEnterOnceEachFrameLateWhenSkippedAndAgainAfterALoop()
	{
		Game.Boot();
		var cd = Dispatcher();
		var flag = new GameObject("Flag");
		var t = Timelines.EzEventsTimeline(cd.Director, Add(cd, 0, 0.5, V.Atto1_BusArrived), Add(cd, 0.5, 0.5, V.Atto1_PosterWatched), Add(cd, 1.205, 0.005, V.Atto1_AtrioTalkedToBullies),
			Timelines.Clip(1.5, 0.5, cd, "GameProgress_SetVariable_Number", V.TotalZoneTravels, 1f, false), Timelines.Clip(2, 0.5, cd, "GameObject_SetActiveStatus", flag, false));
		// Switching this clip to EachFrame makes it fire on every frame of its 0.5 seconds, about
		// 30 times, hence the 29 to 31 range.
		Ev(t, 1).OnClipInvocationTime = EzEvent.OnClipInvocationTimeEnum.EachFrame;
		var cond = Ev(t, 3).MethodConfigurations;
		// Slot 0 gets a check on a variable that is false, and slot 2 gets a set to 2; the final
		// value of 2 shows the false check sent the call to slot 2.
		cond[0] = Timelines.Event(cd, "GameProgress_IsVariable_Bool", new object[] { V.Atto1_BagnoFogliSpezzati }).MethodConfigurations[1];
		cond[2] = Timelines.Event(cd, "GameProgress_SetVariable_Number", new object[] { V.TotalZoneTravels, 2f, false }).MethodConfigurations[1];
		cd.Director.extrapolationMode = DirectorWrapMode.Loop;
		cd.Director.Play();
		// The clip at 1.205 lasts only 0.005 seconds, shorter than a frame, so it can be stepped
		// over; it is still expected to fire exactly once, one frame late.
		Player.RunSeconds(2.4f);
		Assert.Equal(1, Num(V.Atto1_BusArrived));
		Assert.InRange(Num(V.Atto1_PosterWatched), 29, 31);
		Assert.Equal(1, Num(V.Atto1_AtrioTalkedToBullies));
		Assert.Equal(2, Num(V.TotalZoneTravels));
		Assert.False(flag.activeSelf);
		// The timeline ends at 2.5, so with looping, 2.7 seconds wraps back to the start and the
		// bus clip fires a second time, while the short clip has not yet been reached again.
		Player.RunSeconds(0.3f);
		Assert.Equal(2, Num(V.Atto1_BusArrived));
		Assert.Equal(1, Num(V.Atto1_AtrioTalkedToBullies));
		cd.Director.Stop();
		// Clearing the track binding stops every event on it, so playing again leaves the counter
		// at 2.
		cd.Director.SetGenericBinding(t.GetOutputTrack(0), null);
		cd.Director.Play();
		Player.RunSeconds(0.3f);
		Assert.Equal(2, Num(V.Atto1_BusArrived));
		Game.NoExceptions();
	}

	[Fact]
	public void TimeJumpsFireTheClipLandedOnOnceAndNotTheClipsJumpedOver()
	{
		Game.Boot();
		var cd = Dispatcher();
		var t = Timelines.EzEventsTimeline(cd.Director, Timelines.Clip(0, 0.2, cd, "Timeline_GotoTime", 2.0, false), Add(cd, 1, 0.5, V.Atto1_PosterWatched),
			Add(cd, 2, 0.5, V.Atto1_BusArrived), Add(cd, 3, 1, V.Atto1_AtrioTalkedToBullies), Add(Main.Instance.GameManager.GameProgressManager, 0, 4, V.TotalZoneTravels));
		// Output track 1 is muted, so anything bound there fires nothing during the test.
		t.GetOutputTrack(1).muted = true;
		((TimelineEzEventsClip)t.GetOutputTrack(0).GetClips().ElementAt(2).asset).behaviourTemplate.EventsContainer.ClipTimeSnap = true;
		// Jumping from 0 to 2.0 lands inside the bus clip, which fires once, and skips the poster
		// clip at 1.
		cd.Director.Play();
		Player.RunSeconds(0.2f);
		Assert.InRange(cd.Director.time, 2, 2.3);
		// A second jump to 3.25 lands inside the 3 to 4 clip, which fires once.
		TimelineEzEventsHelper.TimelineGoToTime(cd.Director, 3.25, false);
		Player.RunSeconds(0.3f);
		Assert.Equal(0, Num(V.Atto1_PosterWatched));
		Assert.Equal(1, Num(V.Atto1_BusArrived));
		Assert.Equal(1, Num(V.Atto1_AtrioTalkedToBullies));
		Game.NoExceptions();
	}

	internal static TimelineTransformBlender Blender(Component target)
	{
		var b = new TimelineTransformBlender();
		// Binds the blender's exposed "target" reference to the component's transform.
		b.ObjectExposedReferenceManager.Set(0, "target", -1, -1, 0, -1, target.transform);
		return b;
	}

	static Vector3StartEnd Vec(Vector3 start, Vector3 end) => new Vector3StartEnd(start, end, Vector3.zero, true, true, false, false);

	/// <summary>A transform-blender track with one clip holding the blenders.</summary>
	static void BlenderTrack(TimelineAsset t, double start, double duration, params TimelineTransformBlender[] blenders)
	{
		var clip = t.CreateTrack<TimelineTransformBlenderTrack>().CreateDefaultClip();
		clip.start = start;
		clip.duration = duration;
		((TimelineTransformBlenderClip)clip.asset).behaviourTemplate.BlendersContainer = new TimelineTransformBlenderContainer { Blenders = blenders };
	}

	[Fact]
	public void BlenderClipsTweenTransformColourAlphaVolumeAndSwitchActivationAndDisabling()
	{
		Game.Boot();
		var cd = Dispatcher();
		var mover = new GameObject("Mover").transform;
		var painted = MainScene.Obj("Painted", null, typeof(SpriteRenderer), typeof(CanvasGroup), typeof(AudioSource), typeof(AudioObjSoundEffect));
		var audio = painted.GetComponent<AudioObjSoundEffect>();
		MainScene.Set(audio, "source", painted.GetComponent<AudioSource>());
		var toggled = new GameObject("Toggled");
		var anchor = MainScene.Obj("Anchor", null, typeof(AnchorPoint)).GetComponent<AnchorPoint>();
		var move = Blender(mover);
		move.tweenPositionEnable = move.tweenScaleEnable = move.tweenRotationEnable = true;
		move.StartEndPosition = Vec(Vector3.zero, new Vector3(10, 4, 0));
		move.StartEndScale = Vec(Vector3.one, new Vector3(3, 3, 1));
		move.tweenRotationMode = TimelineTransformBlender.TransformOperatingModeEnum.FixedValue;
		move.StartEndRotationAngles = new Vector3StartEnd(new Vector3(0, 0, 10), Vector3.zero, Vector3.zero, false, false, true, false);
		var paint = Blender(painted.transform);
		paint.tweenColorEnable = paint.tweenAlphaEnable = paint.tweenAudioEnable = true;
		paint.endColor = Color.red;
		paint.endAlpha = paint.endAudioVolume = 0;
		var off = Blender(toggled.transform);
		off.tweenActivationEnable = true;
		var disable = Blender(anchor);
		disable.tweenDisablingEnable = disable.isDisabled = true;
		var t = Timelines.EzEventsTimeline(cd.Director);
		BlenderTrack(t, 0, 1, move, paint, off, disable);
		cd.Director.Play();
		// Halfway through the 1 second clip, position (0,0,0) to (10,4,0) gives (5,2), and scale 1
		// to 3 gives 2.
		Player.RunSeconds(0.5f);
		Assert.Equal(5, mover.localPosition.x, 0);
		Assert.Equal(2, mover.localPosition.y, 0);
		Assert.Equal(2, mover.localScale.x, 1);
		// In FixedValue mode, rotation holds the start value of 10 degrees around z throughout the
		// clip, even after the clip ends.
		Assert.Equal(10, mover.localEulerAngles.z, 1);
		Assert.Equal(0.5f, painted.GetComponent<CanvasGroup>().alpha, 1);
		// Alpha, green and volume each go from 1 to 0, red having no green, so all read 0.5 at the
		// midpoint.
		Assert.Equal(0.5f, painted.GetComponent<SpriteRenderer>().color.g, 1);
		Assert.Equal(0.5f, painted.GetComponent<AudioSource>().volume, 1);
		// An activation blender with isActivated left false deactivates its target, and the
		// disabling blender marks the anchor disabled.
		Assert.False(toggled.activeSelf);
		Assert.True(anchor.IsDisabled);
		Player.RunSeconds(0.6f);
		Assert.Equal(new Vector3(10, 4, 0), mover.localPosition);
		Assert.Equal(10, mover.localEulerAngles.z, 1);
		Game.NoExceptions();
	}

	[Fact]
	public void OverlappingBlenderClipsCrossFadeWithWeightsAddingUpToOne()
	{
		Game.Boot();
		var cd = Dispatcher();
		var faded = MainScene.Obj("Faded", null, typeof(CanvasGroup));
		var track = Timelines.EzEventsTimeline(cd.Director).CreateTrack<TimelineTransformBlenderTrack>();
		foreach (var (start, alpha) in new[] { (0.0, 0.8f), (0.5, 0.6f) })
		{
			var fade = Blender(faded.transform);
			fade.tweenAlphaEnable = fade.tweenPositionEnable = fade.tweenScaleEnable = fade.tweenRotationEnable = true;
			fade.startAlpha = fade.endAlpha = alpha;
			fade.StartEndPosition = fade.StartEndScale = fade.StartEndRotationAngles = Vec(Vector3.one * alpha * 10, Vector3.one * alpha * 10);
			var clip = track.CreateDefaultClip();
			clip.start = start;
			clip.duration = 1;
			((TimelineTransformBlenderClip)clip.asset).behaviourTemplate.BlendersContainer = new TimelineTransformBlenderContainer { Blenders = new[] { fade } };
		}
		cd.Director.Play();
		// At 0.75, the clips 0 to 1 and 0.5 to 1.5 overlap at their midpoint with equal weights:
		// alpha is 0.5×0.8 + 0.5×0.6 = 0.7, and position, scale and rotation are 0.5×8 + 0.5×6 =
		// 7.
		Player.RunSeconds(0.75f);
		Assert.Equal(0.7f, faded.GetComponent<CanvasGroup>().alpha, 1);
		Assert.Equal(7, faded.transform.localPosition.x, 0);
		Assert.Equal(7, faded.transform.localScale.y, 0);
		Assert.Equal(7, faded.transform.localEulerAngles.x, 0);
		Game.NoExceptions();
	}

	[Fact]
	public void ABlenderTrackDisabledByTheTimelineCommandStopsWriting()
	{
		Game.Boot();
		var cd = Dispatcher();
		var mover = new GameObject("Mover").transform;
		var move = Blender(mover);
		move.tweenPositionEnable = true;
		move.StartEndPosition = Vec(Vector3.zero, new Vector3(10, 0, 0));
		// Track 0's blender writes are switched off at 0.5 and back on at 0.8.
		var t = Timelines.EzEventsTimeline(cd.Director, Timelines.Clip(0.5, 0.1, cd, "Track_TransformBlender_EnableState", 0, false), Timelines.Clip(0.8, 0.1, cd, "Track_TransformBlender_EnableState", 0, true));
		BlenderTrack(t, 0, 1, move);
		cd.Director.Play();
		Player.RunSeconds(0.7f);
		// At 0.7 the position stays frozen at the 5 written at 0.5; by 0.9 writing has resumed
		// near 9.
		Assert.Equal(5, mover.localPosition.x, 0);
		Player.RunSeconds(0.2f);
		Assert.InRange(mover.localPosition.x, 8, 9.5f);
		Game.NoExceptions();
	}

	[Fact]
	public void ProgressArrangementsApplyTheirSideBlendersAndEventsOnEachChange()
	{
		Transform lamp = null;
		var main = Game.Boot(m =>
		{
			lamp = new GameObject("Lamp").transform;
			var progress = m.GameManager.GameProgressManager;
			var on = Blender(lamp);
			// The TRUE side shows the lamp at (1,2,0) and the FALSE side hides it; the TRUE events
			// add 1 each time that side runs.
			on.tweenPositionEnable = on.tweenActivationEnable = on.isActivated = true;
			on.StartEndPosition = Vec(new Vector3(1, 2, 0), new Vector3(1, 2, 0));
			var off = Blender(lamp);
			off.tweenActivationEnable = true;
			var condition = new GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig { Variable = V.Atto1_BusArrived };
			progress.ProgressArrangementManager.Groups = new[] { new GameProgressManagement.ProgressArrangementManagement.ArrangementGroup
			{
				VariableGroups = new[] { new GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionGroupConfig { Variables = new[] { condition } } },
				TRUE_TransformBlenders = new TimelineTransformBlenderContainer { Blenders = new[] { on } },
				FALSE_TransformBlenders = new TimelineTransformBlenderContainer { Blenders = new[] { off } },
				TRUE_EzEvents = new TimelineEzEventsContainer { TargetGameObject = progress.gameObject, Events = new[] { Timelines.Event(progress, "GameProgress_SetVariableOperation_Number", new object[] { V.Atto1_BagnoFogliSpezzati, Op.ADD, 1f, false }) } },
				FALSE_EzEvents = new TimelineEzEventsContainer { Events = new EzEvent[0] },
			} };
		});
		Game.LoadAct(main);
		Assert.False(lamp.gameObject.activeSelf);
		// Setting the same true value three times runs the TRUE side three times, so the counter
		// reaches 3.
		for (int i = 0; i < 3; i++) main.GameManager.GameProgressManager.SetVariable(V.Atto1_BusArrived, true);
		Assert.True(lamp.gameObject.activeSelf);
		Assert.Equal(new Vector3(1, 2, 0), lamp.localPosition);
		Assert.Equal(3, Num(V.Atto1_BagnoFogliSpezzati));
		main.GameManager.GameProgressManager.SetVariable(V.Atto1_BusArrived, false);
		Assert.False(lamp.gameObject.activeSelf);
		Game.NoExceptions();
	}

	[Fact]
	public void AnAnchorClickRunsItsContainersAndItsConditionResultsGateTheInteraction()
	{
		AnchorPointInteractible anchor = null;
		// The act 0 scene is built on load; the anchor is configured while inactive and activated
		// only once every field is set.
		Game.LoadAct(Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () =>
		{
			var zone = ActScene.Build(0).GetComponentInChildren<Zone>();
			var go = MainScene.Obj("Anchor", zone.transform);
			go.SetActive(false);
			anchor = go.AddComponent<AnchorPointInteractible>();
			anchor.InteractInputMode = AnchorPointInteractible.InteractInputEnum.Click;
			anchor.Btn_Interact = MainScene.Button("Btn_Interact", go.transform);
			TimelineEzEventsContainer Container(string method, params object[] args) => new TimelineEzEventsContainer { TargetGameObject = zone.gameObject, Events = new[] { Timelines.Event(zone, method, args) } };
			anchor.Events_InteractCondition = Container("GameProgress_IsVariable_Bool", V.Atto1_PosterWatched);
			anchor.Events_OnClick = Container("GameProgress_SetVariableOperation_Number", V.Atto1_BusArrived, Op.ADD, 1f, false);
			anchor.Events_OnInteract = Container("GameProgress_SetVariableOperation_Number", V.Atto1_AtrioTalkedToBullies, Op.ADD, 1f, false);
			go.SetActive(true);
		})));
		Player.Click(anchor.Btn_Interact.gameObject);
		// The OnClick container runs on every click, while the interaction stays blocked because
		// PosterWatched is false.
		Assert.Equal(1, Num(V.Atto1_BusArrived));
		Assert.Equal(0, Num(V.Atto1_AtrioTalkedToBullies));
		Main.Instance.GameManager.GameProgressManager.SetVariable(V.Atto1_PosterWatched, true, false);
		// The condition container now holds two true checks; with both passing, the interaction
		// runs.
		anchor.Events_InteractCondition.Events = anchor.Events_InteractCondition.Events.Concat(anchor.Events_InteractCondition.Events).ToArray();
		Player.Click(anchor.Btn_Interact.gameObject);
		Assert.Equal(2, Num(V.Atto1_BusArrived));
		Assert.Equal(1, Num(V.Atto1_AtrioTalkedToBullies));
		Game.NoExceptions();
	}

	[Fact]
	public void TheDemoDirectorManagerMovesColoursPausesJumpsEmitsAndLogs()
	{
		Game.Boot();
		var go = new GameObject("Director");
		go.SetActive(false);
		// timeScale is forced to 1 so the director, which stays in its default game-time mode,
		// advances.
		Time.timeScale = 1;
		var director = go.AddComponent<PlayableDirector>();
		director.playOnAwake = false;
		// Playback starts at 0.3, so after 0.5 seconds the director time is 0.8 and the sphere has
		// moved 4×0.8 ≈ 3 along the curve.
		director.initialTime = 0.3;
		var m = go.AddComponent<MyPlayableDirectorManager>();
		m.OutputText = MainScene.Ui("Log", null, typeof(Text)).GetComponent<Text>();
		m.SphereMoveCurve = AnimationCurve.Linear(0, 0, 1, 1);
		var sphere = MainScene.Obj("Sphere", null, typeof(MeshRenderer), typeof(ParticleSystem));
		sphere.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		var skipped = MainScene.Obj("Skipped", null, typeof(ParticleSystem));
		var cube = MainScene.Obj("Cube", null, typeof(MeshRenderer));
		cube.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		var t = Timelines.EzEventsTimeline(director, Timelines.Clip(0, 1, m, "MoveMyObject", null, null, sphere, Vector3.zero, new Vector3(4, 0, 0)),
			Timelines.Clip(1, 1, m, "ColorMyObject", null, null, sphere, Color.black, Color.white), Timelines.Clip(2, 0.1, m, "PauseTimeline", null, 0.5f, true, true),
			Timelines.Clip(2.2, 0.1, m, "GoToTime", 3f, false), Timelines.Clip(2.5, 0.2, m, "StartEmission", skipped), Timelines.Clip(3, 0.2, m, "StartEmission", sphere), Timelines.Clip(3.8, 0.2, m, "ColorMyObject", null, null, cube, Color.red, Color.red));
		Ev(t, 0).OnClipInvocationTime = Ev(t, 1).OnClipInvocationTime = EzEvent.OnClipInvocationTimeEnum.EachFrame;
		// The move clip and the sphere emission clip are gated by CheckMyCondition with IsTrue.
		Ev(t, 0).MethodConfigurations[0] = Ev(t, 5).MethodConfigurations[0] = Timelines.Event(m, "CheckMyCondition", new object[] { MyPlayableDirectorManager.ResultEnum.IsTrue }).MethodConfigurations[1];
		go.SetActive(true);
		Player.RunSeconds(0.5f);
		Assert.Equal(3, sphere.transform.position.x, 0);
		Player.RunSeconds(1f);
		// At director time 1.8, the colour clip from 1 to 2 is 0.8 of the way from black to white.
		Assert.Equal(0.8f, sphere.GetComponent<MeshRenderer>().material.color.g, 1);
		Player.RunSeconds(0.6f);
		// PauseTimeline at 2 holds the director at exactly 2.0 for 0.5 seconds, and it is playing
		// again by the next check.
		Assert.Equal((PlayState.Paused, 2.0), (director.state, director.time));
		Player.RunSeconds(0.6f);
		Assert.Equal(PlayState.Playing, director.state);
		Player.RunSeconds(0.4f);
		// GoToTime at 2.2 jumps to 3, so the emission at 2.5 is skipped and only the sphere emits;
		// the log names the method that was called.
		Assert.True(sphere.GetComponent<ParticleSystem>().isPlaying);
		Assert.False(skipped.GetComponent<ParticleSystem>().isPlaying);
		Assert.Contains("MyPlayableDirectorManager.StartEmission", m.OutputText.text);
		Player.RunSeconds(0.3f);
		Assert.Equal(Color.red, cube.GetComponent<MeshRenderer>().material.color);
		Assert.Equal(1f, sphere.GetComponent<MeshRenderer>().material.color.g, 1);
		Game.NoExceptions();
	}
}
