/*
 * Each test boots the main scene with a looping THEME music and a pooled STEP effect added to its
 * audio database. It then plays sounds through the level title cut-scene's audio commands, through
 * a sound configuration's Play, or by calling the audio manager directly. Player advances frames
 * and seconds. The checks read volumes and track times, and which container an object sits under:
 * the playing one or the storage one. Idle sounds are expected to be inactive in storage. Playing
 * ones sit in the playing container and, for effects, in the sound-effect manager's
 * PlayingAudioList.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class AudioTests
{
	/// <summary>The main scene with a looping theme and a short step effect (two instances) added to its audio database.</summary>
	static Main Boot()
	{
		// The entries are added in the boot callback, and the start test finds THEME and two STEP
		// copies already in storage.
		return Game.Boot(main =>
		{
			var data = ((AudioDatabase)MainScene.Get(main.AudioManager, "audioCommonDatabase")).ConfigurationsData;
			// Arrays have a fixed size, so Append builds a new array and the field is assigned
			// again. THEME's clip is 10 s long, enough for the seeks and fades below.
			data.Musics = data.Musics.Append(new AudioConfigurationData.CMusic { Name = "THEME", Clip = Player.MakeAudioClip("Theme", 10) }).ToArray();
			// STEP's clip lasts 0.5 s, which is why the effect tests wait 0.6 s for it to end.
			// NumberOfInstances 2 puts two copies in the pool.
			data.SoundEffects = data.SoundEffects.Append(new AudioConfigurationData.CSoundEffects { Name = "STEP", Clip = Player.MakeAudioClip("Step", 0.5f), NumberOfInstances = 2 }).ToArray();
		});
	}

	static Transform Container(Main main, string manager, bool playing)
	{
		// manager is the name of a field on the audio manager, read through MainScene.Get. playing
		// picks the container for active sounds; otherwise it picks the storage container.
		var m = (AudioManagement.ManagementBase)MainScene.Get(main.AudioManager, manager);
		return playing ? m.PlayingContainer : m.StorageContainer;
	}

	/// <summary>
	/// A music keeps the same object between plays, so a test can hold this source across a stop
	/// and a replay.
	/// </summary>
	static AudioSource Source(Main main, string name) => main.AudioManager.GetMusic(name).GetComponent<AudioSource>();

	/// <summary>
	/// The level title cut-scene serves only as a dispatcher for audio commands; the unknown-name
	/// test uses it before any act is loaded.
	/// </summary>
	static CommandsDispatching Commands(Main main) => main.GameManager.LevelManager.CutScenesManager.CutScene_LevelTitle;

	[Fact]
	public void StartStoresOneMusicPerNameAndAPoolOfEffectsInactive()
	{
		var main = Boot();
		Game.NoExceptions();
		var musics = Container(main, "musicManager", false);
		// Each music name appears once, and each effect appears as many times as its instance
		// count. This includes two PHONE_INCOMING_ALERT copies from the database the scene already
		// had.
		Assert.Equal(new[] { "ATTO1_RYTHMGAME_MUSIC", "ATTO2_RYTHMGAME_MUSIC", "ATTO3_RYTHMGAME_MUSIC", "THEME" }, Names(musics));
		Assert.Equal(new[] { "PHONE_INCOMING_ALERT", "PHONE_INCOMING_ALERT", "STEP", "STEP" }, Names(Container(main, "soundFxManager", false)));
		foreach (Transform t in musics) Assert.False(t.gameObject.activeSelf);
		Assert.Equal(0, Container(main, "musicManager", true).childCount);
	}

	/// <summary>
	/// Names are sorted so the tests compare which children are stored, not the order they were
	/// created in.
	/// </summary>
	static string[] Names(Transform container)
	{
		var names = new string[container.childCount];
		for (int i = 0; i < names.Length; i++) names[i] = container.GetChild(i).name;
		System.Array.Sort(names);
		return names;
	}

	[Fact]
	public void PlayMusicCommandFadesInFromStartTimeAndStopFadesItBackToStorage()
	{
		var main = Boot();
		Game.LoadAct(main);
		// The track starts 2 s in and fades in over 1 s to 0.8. At 0.4 s the volume is about 0.8 ×
		// 0.4 = 0.32; after 1 s the track time is 2 + 1 = 3.
		Commands(main).Audio_PlayMusic("THEME", 2f, true, false, 1f, 0.8f);
		var source = Source(main, "THEME");
		Assert.Equal(Container(main, "musicManager", true), source.transform.parent);
		Player.RunSeconds(0.4f);
		Assert.InRange(source.volume, 0.3f, 0.5f);
		Player.RunSeconds(0.6f);
		Assert.True(source.isPlaying && source.loop);
		Assert.InRange(source.volume, 0.8f, 0.85f);
		Assert.InRange(source.time, 2.9f, 3.1f);
		// Volume and master volume multiply, 0.6 × 0.5 = 0.3, and the result applies at once
		// without a frame.
		Commands(main).Audio_MusicSetVolume("THEME", 0.6f);
		Commands(main).Audio_MusicSetMasterVolume("THEME", 0.5f);
		Assert.Equal(0.3f, source.volume, 4);
		// A 1 s stop fade ends with the source stopped, deactivated and moved back to storage.
		Commands(main).Audio_StopMusic("THEME", 1f);
		Player.RunSeconds(1f);
		Game.NoExceptions();
		Assert.False(source.isPlaying);
		Assert.False(source.gameObject.activeSelf);
		Assert.Equal(Container(main, "musicManager", false), source.transform.parent);
	}

	[Fact]
	public void RestartReplaysAPlayingTrackAndAFadedOutTrackPlaysAgainAtItsVolume()
	{
		var main = Boot();
		Game.LoadAct(main);
		Commands(main).Audio_PlayMusic("THEME", false, 0, 0.6f);
		Player.RunSeconds(2f);
		var source = Source(main, "THEME");
		// Playing again without restart leaves the running track near 2 s. With restart it jumps
		// back to 0.
		Commands(main).Audio_PlayMusic("THEME", false, 0, 0.6f);
		Assert.InRange(source.time, 1.9f, 2.1f);
		Commands(main).Audio_PlayMusic("THEME", true, 0, 0.6f);
		Assert.Equal(0f, source.time);
		Assert.True(source.isPlaying);
		// The fade-out with true deactivates the object when it ends, so the replay below starts a
		// stopped track.
		Commands(main).Audio_MusicFadeOut("THEME", 0.5f, true);
		Player.RunSeconds(1f);
		Assert.False(source.gameObject.activeSelf);
		// The master volume set while the track is stored is kept: the direct PlayMusic then plays
		// at 0.6 × 0.5 = 0.3.
		Commands(main).Audio_MusicSetMasterVolume("THEME", 0.5f);
		main.AudioManager.PlayMusic("THEME", 0, false, true);
		Player.Frame();
		Game.NoExceptions();
		Assert.True(source.isPlaying);
		Assert.Equal(0.3f, source.volume, 3);
		Commands(main).Audio_MusicSetVolume("THEME", 1f);
		Commands(main).Audio_MusicFadeIn("THEME", 1f);
		Player.RunSeconds(1f);
		Assert.True(source.isPlaying);
		Assert.InRange(source.volume, 0.28f, 0.3f);
	}

	[Fact]
	public void UnknownMusicIsLoggedAndAnUnknownEffectPlaysNothing()
	{
		var main = Boot();
		// Game.Log captures the log of the call. A missing music is only logged, and nothing joins
		// the playing container.
		string log = Game.Log(() => Commands(main).Audio_PlayMusic("NOPE", false, 0, 1));
		Commands(main).Audio_PlaySoundFx("NOPE", 0, 1);
		// Fading a null effect in or out must pass without any exception.
		main.AudioManager.SoundFxFadeOut(null, 1);
		main.AudioManager.SoundFxFadeIn(null, 1);
		Game.NoExceptions();
		Assert.Empty(main.AudioManager.GetSoundFxManager().PlayingAudioList);
		Assert.Contains("Music: NOPE not found", log);
		Assert.Equal(0, Container(main, "musicManager", true).childCount);
	}

	/// <summary>
	/// Builds one STEP sound. A target with follow set makes the effect play under that transform,
	/// which the deactivated-host test relies on.
	/// </summary>
	static EventEffectConfiguration.EffectExecutor.SoundConfiguration Step(Transform target = null, bool follow = false, bool loop = false)
	{
		return new EventEffectConfiguration.EffectExecutor.SoundConfiguration { Loop = loop, Sounds = new[] { new EventEffectConfiguration.EffectExecutor.SoundConfiguration.SoundParams { SfxName = "STEP", Target = target, FollowTarget = follow } } };
	}

	[Fact]
	public void EffectPlaysAtTheEntityAndGoesBackToThePoolWhenDone()
	{
		var main = Boot();
		Game.LoadAct(main);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		// With no target in the configuration, the effect plays at the transform passed to Play,
		// here Antonio's.
		Step().Play(antonio.transform);
		var ao = (AudioObjSoundEffect)main.AudioManager.GetSoundFxManager().PlayingAudioList[0];
		Assert.Equal(antonio.transform.position, ao.transform.position);
		Assert.True(ao.IsPlaying());
		Assert.Equal(Container(main, "soundFxManager", true), ao.transform.parent);
		// 0.6 s is past the 0.5 s clip, so the finished effect is deactivated, put back in storage
		// and dropped from the playing list.
		Player.RunSeconds(0.6f);
		Game.NoExceptions();
		Assert.False(ao.gameObject.activeSelf);
		Assert.Equal(Container(main, "soundFxManager", false), ao.transform.parent);
		Assert.Empty(main.AudioManager.GetSoundFxManager().PlayingAudioList);
	}

	[Fact]
	public void EffectCommandFadesTheEffectInToItsVolume()
	{
		var main = Boot();
		Game.LoadAct(main);
		// The effect fades in over 0.4 s to 0.8. Halfway, at 0.2 s, the volume is near 0.4; at 0.4
		// s it has reached 0.8.
		Commands(main).Audio_PlaySoundFx("STEP", 0.4f, 0.8f);
		var source = main.AudioManager.GetSoundFxManager().PlayingAudioList[0].GetComponent<AudioSource>();
		Player.RunSeconds(0.2f);
		Assert.InRange(source.volume, 0.3f, 0.6f);
		Player.RunSeconds(0.2f);
		Game.NoExceptions();
		Assert.InRange(source.volume, 0.8f, 0.85f);
	}

	[Fact]
	public void EffectOnADeactivatedHostIsStoppedAndPooled()
	{
		var main = Boot();
		Game.LoadAct(main);
		var host = new GameObject("Host").transform;
		// The effect loops and follows the host, so it is parented under the host and
		// GetComponentInChildren finds it.
		Step(host, true, true).Play(null);
		var ao = host.GetComponentInChildren<AudioObjSoundEffect>();
		Player.RunSeconds(1f);
		Assert.True(ao.IsPlaying());
		// Two frames after the host is deactivated, the effect is back in storage, and the next
		// STEP play hands out that same object.
		host.gameObject.SetActive(false);
		Player.Frame(2);
		Game.NoExceptions();
		Assert.Equal(Container(main, "soundFxManager", false), ao.transform.parent);
		Assert.Empty(main.AudioManager.GetSoundFxManager().PlayingAudioList);
		Assert.Same(ao, main.AudioManager.PlaySoundFx("STEP"));
	}

	[Fact]
	public void SceneEffectPlaysWhenEnabledAndObeysTheEffectCommands()
	{
		var main = Boot();
		var level = Game.LoadAct(main);
		var go = MainScene.Obj("Radio", level.transform);
		go.SetActive(false);
		var source = go.AddComponent<AudioSource>();
		source.clip = Player.MakeAudioClip("Radio", 2);
		source.volume = 0.5f;
		// The component is added while the object is inactive, so enabling it afterwards starts
		// the source at the 0.5 volume set on it.
		go.AddComponent<AudioObjSoundEffectSelf>();
		go.SetActive(true);
		Assert.True(source.isPlaying);
		Assert.Equal(0.5f, source.volume);
		// A 0.5 s stop fade deactivates the object; turning it on again restores its own 0.5
		// volume.
		Commands(main).Audio_StopSoundFx(go, 0.5f);
		Player.RunSeconds(0.6f);
		Assert.False(go.activeSelf);
		go.SetActive(true);
		Assert.Equal(0.5f, source.volume);
		Commands(main).Audio_SetSoundFxVolume(go, 0.25f);
		Assert.Equal(0.25f, source.volume);
		Commands(main).Audio_SoundFxFadeOut(go, 1f);
		Player.RunSeconds(0.5f);
		Assert.True(source.isPlaying);
		Assert.Equal(0f, source.volume);
		// A zero-time stop completes within two frames. A scene effect stays under the level
		// instead of moving to the sound-effect storage.
		Commands(main).Audio_StopSoundFx(go, 0);
		Player.Frame(2);
		Assert.False(source.isPlaying);
		Assert.False(go.activeSelf);
		Assert.Equal(level.transform, go.transform.parent);
		// The 2 s radio clip is not set to loop, so after 2.1 s it ends, the object turns off, and
		// it never appears in the playing list.
		go.SetActive(true);
		Player.RunSeconds(2.1f);
		Game.NoExceptions();
		Assert.False(go.activeSelf);
		Assert.Empty(main.AudioManager.GetSoundFxManager().PlayingAudioList);
	}

	[Fact]
	public void MenuPausesTimeAndAudioAndTheListenerFollowsTheCharacter()
	{
		var main = Boot();
		// The listener sits on the audio manager. At boot it is at the game camera, and once an
		// act runs it follows the main character.
		var listener = main.AudioManager.GetComponent<AudioListener>().transform;
		Assert.Equal(main.CameraManager.GameCamera.transform.position, listener.position);
		Game.LoadAct(main);
		Commands(main).Audio_PlayMusic("THEME", false, 0, 1);
		Player.Frame(2);
		Assert.Equal(main.GameManager.EntityManager.Characters.CurrentMainCharacter.transform.position, listener.position);
		var source = Source(main, "THEME");
		// Opening the in-game menu sets the time scale to 0 and pauses the listener. The track
		// still counts as playing, but its time stays fixed for a full second.
		Player.Click(main.MainMenuManager.Btn_InGameMainMenu.gameObject);
		Player.Frame();
		float time = source.time;
		Player.RunSeconds(1f);
		Assert.True(AudioListener.pause);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(time, source.time);
		Assert.True(source.isPlaying);
		// Resume restores time and audio and shows the in-game overlay again; the track then
		// advances nearly a second.
		Player.Click(main.MainMenuManager.Panel_MainMenu.Panel_Pages[0].GetComponent<GuiPanel_MainMenu_Root>().Btn_GameResume.gameObject);
		Player.RunSeconds(1f);
		Game.NoExceptions();
		Assert.False(AudioListener.pause);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(main.GuiManager.InGameOverlayGUI.gameObject.activeSelf);
		Assert.True(source.time > time + 0.9f);
	}

	[Fact]
	public void QuittingTheActStopsEveryEffectAndMusic()
	{
		var main = Boot();
		var level = Game.LoadAct(main);
		Commands(main).Audio_PlayMusic("THEME", false, 0, 1);
		// Three looping STEP effects follow the level, one more than the two configured instances.
		for (int i = 0; i < 3; i++) Step(level.transform, true, true).Play(null);
		Player.Click(main.MainMenuManager.Btn_InGameMainMenu.gameObject);
		Player.Frame();
		Player.Click(main.MainMenuManager.Panel_MainMenu.Panel_Pages[0].GetComponent<GuiPanel_MainMenu_Root>().Btn_QuitAct.gameObject);
		Player.Frame();
		// Quitting takes the menu button, the quit button and the confirmation yes, with frames
		// run in between so each panel can open.
		Player.Click(main.GuiManager.Panel_Confirmation.BtnYes.gameObject);
		Player.Frame(3);
		Assert.True(main.GameManager.LevelManager.CurLevel == null);
		Game.NoExceptions();
		// All three STEP objects are found in storage after the level is gone; the null check
		// drops any destroyed component before counting.
		Assert.Equal(3, Container(main, "soundFxManager", false).GetComponentsInChildren<AudioObjSoundEffect>(true).Count(e => e != null && e.name == "STEP"));
		Assert.Empty(main.AudioManager.GetSoundFxManager().PlayingAudioList);
		// The theme is stopped and returned to storage as well.
		Assert.False(Source(main, "THEME").isPlaying);
		Assert.Equal(Container(main, "musicManager", false), Source(main, "THEME").transform.parent);
	}
}
