/*
 * Tests for characters in a loaded act. They cover how characters are registered and set up, how
 * the main character is switched, placing and attaching, global state and reset, how Spine
 * animations are chosen, pop-ups, and effects tied to states. Each test builds act 0 through Load,
 * and the builder lambda stores the objects it creates in the test's locals. The test then
 * advances frames with Player and asserts on the results. Most tests end with Game.NoExceptions so
 * that an error logged during those frames also fails the test.
 */
using System;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Spine;
using StandIn;
using UnityEngine;
using Xunit;
using static EntityManagement_Characters;

public class CharacterTests
{
	/// <summary>Boots with act 0 built as the example does plus what the test adds to its zone, then loads it.</summary>
	static Main Load(Action<Zone> build)
	{
		// The builder runs inside the scene registration, so it only executes during Game.LoadAct.
		// Locals it assigns stay null until Load has returned.
		var main = Game.Boot(m => Player.RegisterScene(m.GameConfig.SceneConfiguration.LevelsConfig.Atti[0].SceneName, () => build(ActScene.Build(0).GetComponentInChildren<Zone>())));
		Game.LoadAct(main);
		return main;
	}

	static Character Npc(Zone zone, CharactersNameEnum name, float x)
	{
		// The character is parented to the zone and put at height 0 with the requested x. Tests
		// rely on this, for example Silvia at 3 or 4.
		var ch = ActScene.Character(name, zone.transform);
		ch.transform.position = new Vector3(x, 0, 0);
		return ch;
	}

	/// <summary>
	/// This reads track 0 only. Spine's GetCurrent returns null when that track is empty, so
	/// calling this on a character with no animation playing throws.
	/// </summary>
	static string Anim(Entity e) => e.SkeletonAnim.AnimationState.GetCurrent(0).Animation.Name;

	[Fact]
	public void LoadedActRegistersAndInitialisesItsCharacters()
	{
		// These locals are filled by the builder lambda during loading and read after Load
		// returns.
		Character silvia = null, clara = null, pietro = null, prefab = null;
		var main = Load(zone =>
		{
			silvia = Npc(zone, CharactersNameEnum.Silvia, 3);
			// Johnny is created under the prefabs holder rather than the zone, so he is not part
			// of the act. He is only used as the source for Character.Spawn below.
			prefab = ActScene.Character(CharactersNameEnum.Johnny, MainScene.Prefabs);
			// No AI on either; Clara's skeleton and the mesh drawing it sit on a child, Pietro has a mesh and no skeleton.
			var parts = new[] { typeof(Character), typeof(CapsuleCollider2D), typeof(Rigidbody2D), typeof(StateMachineCharacter), typeof(AnimController) };
			clara = MainScene.Obj("Clara", zone.transform, parts).GetComponent<Character>();
			// The skeleton is placed on a child named "Body". The assertion on MainMeshRenderer
			// checks that the character finds the renderer there and not on its own object.
			ActScene.Skeleton(MainScene.Obj("Body", clara.transform), "Idle");
			pietro = MainScene.Obj("Pietro", zone.transform, parts.Append(typeof(MeshRenderer)).ToArray()).GetComponent<Character>();
			pietro.GetComponent<MeshRenderer>().material = Player.MakeMaterial("Mesh", false);
			// Pietro gets exactly one state, whose idle group maps Anm_Idle to "Idle". This is
			// enough for him to reach Character_Idle even though he has no skeleton.
			var idle = new AnimController.AnimStateMachineGroup { Group = AnimController.AnimStateMachineGroupEnum.AnmGrp_Idle, AnimEntries = new[] { new AnimController.AnimStateMachineGroup.AnimEntry { State = AnimController.AnimStateMachineEnum.Anm_Idle, AnimName = "Idle" } } };
			pietro.GetComponent<StateMachineCharacter>().StatesConfig = new[] { new StateConfig { StateType = StateMachineBase.StatesEnum.Character_Idle, AnimConfiguration = new AnimController.AnimationsConfiguration { AnimStatesMachineGroups = new[] { idle } } } };
		});
		var chars = main.GameManager.EntityManager.Characters;
		var antonio = chars.CurrentMainCharacter;
		Player.Frame(5);
		Game.NoExceptions();
		Assert.True(clara.Initialized && pietro.Initialized);
		Assert.Same(clara.SkeletonAnim.GetComponent<MeshRenderer>(), clara.MainMeshRenderer);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Idle, pietro.CurState);
		// The spawned Johnny is given a position of (1, 0) and a direction of (-1, 0). The FlipX
		// assertion expects a leftward direction to flip the skeleton.
		var johnny = Character.Spawn(prefab, Character.CharacterTypeEnum.Npc, "Johnny", silvia.transform.parent, silvia.LinkedToZone, new Vector2(1, 0), new Vector2(-1, 0));
		Assert.True(johnny.Initialized && johnny.SkeletonAnim.Skeleton.FlipX);
		// Clara is destroyed and one frame is run. The following lookups must still succeed and no
		// exception may be logged, which shows the registry copes with a character removed at
		// runtime.
		UnityEngine.Object.Destroy(clara.gameObject);
		Player.Frame();
		Game.NoExceptions();
		Assert.Same(silvia, chars.GetCharacter(CharactersNameEnum.Silvia));
		Assert.Same(antonio, chars.GetCharacter(CharactersNameEnum.CURRENT));
		Assert.Equal(Character.CharacterTypeEnum.Main, antonio.CharacterType);
		Assert.Equal(Character.CharacterTypeEnum.Npc, silvia.CharacterType);
		Assert.Same(silvia.GetComponentInParent<Zone>(), silvia.LinkedToZone);
		// The main character and an NPC added by the test must end up with the same defaults.
		// These are: a pop-up manager directly under the character with its icon hidden, a state
		// machine linked back to the character, Idle state and animation, no AI command, 0.5 by
		// 1.8 bounds and a move speed of 0.05.
		foreach (var ch in new[] { antonio, silvia })
		{
			Assert.True(ch.Initialized);
			var popUps = ch.GetComponentInChildren<EntityPopUpManagement>(true);
			Assert.Same(ch.transform, popUps.transform.parent);
			Assert.False(popUps.GetComponentInChildren<PopUpIcon>(true).gameObject.activeSelf);
			Assert.Same(ch, ch.GetComponent<StateMachineBase>().LinkedEntity);
			Assert.Equal(StateMachineBase.StatesEnum.Character_Idle, ch.CurState);
			Assert.Equal("Idle", Anim(ch));
			Assert.Null(ch.GetCurrentAiCommand());
			Assert.Equal(0.5f, ch.Bounds.Width, 3);
			Assert.Equal(1.8f, ch.Bounds.Height, 3);
			// Because the minimum and maximum are equal, InRange here requires exactly 0.05f.
			Assert.InRange(ch.MoveSpeed, 0.05f, 0.05f);
		}
	}

	[Fact]
	public void SetMainCharacterHidesThePreviousAndTheCameraAndDialoguePlayerFollow()
	{
		Character silvia = null;
		var main = Load(zone => silvia = Npc(zone, CharactersNameEnum.Silvia, 4));
		var chars = main.GameManager.EntityManager.Characters;
		var antonio = chars.CurrentMainCharacter;
		var actors = DialogueManager.MasterDatabase.actors;
		// A dialogue actor named Silvia is added so that the player flag has somewhere to move
		// when she becomes the main character.
		actors.Add(new Actor { id = 9, Name = "Silvia" });
		Assert.True(actors.First(a => a.Name == "Antonio").IsPlayer);
		chars.SetMainCharacter(CharactersNameEnum.Silvia, true);
		Player.Frame(5);
		Game.NoExceptions();
		Assert.Same(silvia, chars.CurrentMainCharacter);
		Assert.False(antonio.gameObject.activeSelf);
		// The new main character is expected to draw at layer order 1.
		Assert.Equal(1, silvia.RendererLayerOrderID);
		Assert.False(actors.First(a => a.Name == "Antonio").IsPlayer);
		Assert.True(actors.First(a => a.Name == "Silvia").IsPlayer);
		// Silvia is at 4; the camera stops where its view (17.8 half wide) meets the zone's confines at 20.
		Assert.Equal(2.2f, main.CameraManager.GameCamera.CameraObj.transform.position.x, 1);
		// Right-arrow input now moves Silvia rather than the hidden Antonio. Ten frames are
		// expected to carry her more than 0.2 past x = 4.
		Player.PressKey(KeyCode.RightArrow);
		Player.Frame(10);
		Assert.True(silvia.transform.position.x > 4.2f);
	}

	[Fact]
	public void EntityIsPlacedOnTheGroundTeleportedParentedAttachedAndDetached()
	{
		Character silvia = null;
		var main = Load(zone => silvia = Npc(zone, CharactersNameEnum.Silvia, 3));
		var chars = main.GameManager.EntityManager.Characters;
		var antonio = chars.CurrentMainCharacter;
		var level = main.GameManager.LevelManager.CurLevel;
		int teleports = 0;
		// This counts teleport events raised for the current main character.
		chars.AddListener_CurMainCharacterTeleported((s, e) => teleports++);
		// The requested y of 3 is dropped and Antonio lands on the ground at (6, 0, 0). The
		// teleport listener fires once.
		antonio.SetPosition(new Vector2(6, 3));
		Assert.Equal(new Vector3(6, 0, 0), antonio.transform.position);
		Assert.Equal(1, teleports);
		Player.Frame(5);
		// At the zone's confines, as Antonio at 6 is past 2.2.
		Assert.Equal(2.2f, main.CameraManager.GameCamera.CameraObj.transform.position.x, 1);
		// With false as the second argument, Silvia keeps y = 3 instead of being put on the
		// ground. The teleport count stays at 1.
		silvia.SetPosition(new Vector2(2, 3), false);
		Assert.Equal(new Vector3(2, 3, 0), silvia.transform.position);
		Assert.Equal(1, teleports);
		silvia.SetPosition(new Vector2(3, 0));
		// Antonio was at x = 6 and Silvia is at 3. After parenting, his world x is 3, so these
		// flags place him on the parent instead of keeping his position.
		antonio.SetParent(silvia.transform, true, true);
		Assert.Same(silvia.transform, antonio.transform.parent);
		Assert.Equal(3f, antonio.transform.position.x, 3);
		antonio.SetParent(level.transform);
		silvia.SkeletonAnim.Skeleton.FlipX = true;
		// Attaching turns off Antonio's state machine and AI, makes his collider a trigger and
		// copies the parent's FlipX. After three frames the flip keeps following Silvia.
		antonio.AttachTo(silvia.transform, true, false, true);
		Assert.Same(silvia.transform, antonio.transform.parent);
		Assert.True(antonio.SkeletonAnim.Skeleton.FlipX);
		Assert.False(antonio.GetComponent<StateMachineBase>().enabled);
		Assert.False(antonio.GetComponent<AIbase>().enabled);
		Assert.True(antonio.GetComponent<Collider2D>().isTrigger);
		silvia.SkeletonAnim.Skeleton.FlipX = false;
		Player.Frame(3);
		Assert.False(antonio.SkeletonAnim.Skeleton.FlipX);
		// Detaching reparents Antonio to the level and clears IsAttachedTo.
		antonio.Detach(level.transform);
		Assert.Same(level.transform, antonio.transform.parent);
		Assert.Null(antonio.IsAttachedTo);
		Game.NoExceptions();
	}

	[Fact]
	public void GlobalStateSwitchesMachineAiAndCollisionsAndResetRestoresThem()
	{
		var main = Load(zone => { });
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		// The machine and AI are switched off and the collider becomes a trigger, yet the forced
		// Run state and its "Run" animation are applied at once. They remain for five frames
		// because nothing drives the state any more.
		antonio.SetGlobalState(false, true, false, StateMachineBase.StatesEnum.Character_Run);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Run, antonio.CurState);
		Assert.Equal("Run", Anim(antonio));
		Assert.False(antonio.GetComponent<StateMachineBase>().enabled);
		Assert.False(antonio.GetComponent<AIbase>().enabled);
		Assert.True(antonio.GetComponent<Collider2D>().isTrigger);
		Player.Frame(5);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Run, antonio.CurState);
		// Tint and alpha are written to the skeleton's colour, here red at alpha 0.5, and the
		// layer order is written to the main mesh renderer's sortingOrder.
		antonio.CurTintColor = Color.red;
		antonio.CurAlpha = 0.5f;
		antonio.RendererLayerOrderID = 3;
		var skeleton = antonio.SkeletonAnim.Skeleton;
		Assert.Equal((1f, 0f, 0f, 0.5f), (skeleton.r, skeleton.g, skeleton.b, skeleton.a));
		Assert.Equal(0.5f, antonio.CurAlpha);
		Assert.Equal(3, antonio.MainMeshRenderer.sortingOrder);
		// DoReset re-enables the machine and AI, clears the trigger, returns the character to Idle
		// and sets the skeleton colour back to white. Alpha is not checked.
		antonio.DoReset();
		Player.Frame(2);
		Game.NoExceptions();
		Assert.True(antonio.GetComponent<StateMachineBase>().enabled);
		Assert.True(antonio.GetComponent<AIbase>().enabled);
		Assert.False(antonio.GetComponent<Collider2D>().isTrigger);
		Assert.Equal(StateMachineBase.StatesEnum.Character_Idle, antonio.CurState);
		Assert.Equal((1f, 1f, 1f), (skeleton.r, skeleton.g, skeleton.b));
	}

	[Fact]
	public void StatesPlayTheirSpineAnimationBySuperStateRandomOrGroupCycleWithPropsAndSkins()
	{
		Character silvia = null, clara = null;
		var main = Load(zone =>
		{
			silvia = Npc(zone, CharactersNameEnum.Silvia, 3);
			clara = Npc(zone, CharactersNameEnum.Clara, 5);
			foreach (var ch in new[] { silvia, clara })
				foreach (var name in new[] { "IdleShowing", "Walk2", "Run2" }) ch.GetComponent<Spine.Unity.SkeletonAnimation>().skeletonDataAsset.GetSkeletonData(false).Animations.Add(new Spine.Animation(name, 1f));
			var skeleton = silvia.GetComponent<Spine.Unity.SkeletonAnimation>();
			var data = skeleton.skeletonDataAsset.GetSkeletonData(false);
			// A "hand" slot is added, along with a default skin that holds a "mic" attachment for
			// it, and an empty "Summer" skin. Initialize(true) rebuilds the skeleton so that
			// FindSlot("hand") can see the new slot.
			data.Slots.Add(new SlotData("hand"));
			data.DefaultSkin = new Skin("default");
			data.DefaultSkin.SetAttachment("hand", "mic", new Attachment("mic"));
			data.Skins.Add(new Skin("Summer"));
			skeleton.Initialize(true);
			var idle = silvia.GetComponent<StateMachineBase>().StatesConfig[0].AnimConfiguration.AnimStatesMachineGroups[0];
			// The second idle entry carries the CustomData "Showing". After a forced re-entry of
			// Idle, it is expected to play only while the super state is "Showing".
			idle.AnimEntries = new[] { idle.AnimEntries[0], new AnimController.AnimStateMachineGroup.AnimEntry { State = AnimController.AnimStateMachineEnum.Anm_Idle, AnimName = "IdleShowing", CustomData = "Showing", Looped = true } };
			foreach (var ch in new[] { silvia, clara })
			{
				var states = ch.GetComponent<StateMachineBase>().StatesConfig;
				// The test treats index 1 as the move state, with a random choice between Walk and
				// Walk2, and index 2 as the run state, cycling Run and Run2 through a group shared
				// by all characters.
				Entries(states[1], AnimController.AnimStateMachineGroup.AnimSelectionModeEnum.Random, "Walk", "Walk2");
				Entries(states[2], AnimController.AnimStateMachineGroup.AnimSelectionModeEnum.GlobalGroupCycle, "Run", "Run2");
			}
			var extra = silvia.GetComponent<StateMachineBase>().ExtraStatesManager;
			// The "Showing" super state enables the "Mic" prop, which puts the "mic" attachment
			// into the hand slot. "Default" enables no props, so the hand is left empty.
			extra.SuperStates = new[] { new StateMachineBase.ExtraStatesManagement.SuperStateConfiguration { Name = "Default", EnabledProps = new string[0] }, new StateMachineBase.ExtraStatesManagement.SuperStateConfiguration { Name = "Showing", EnabledProps = new[] { "Mic" } } };
			extra.PropConfigs = new[] { new StateMachineBase.ExtraStatesManagement.PropConfiguration { Name = "Mic", Configs = new[] { new StateMachineBase.ExtraStatesManagement.PropConfiguration.SlotConfiguration { SlotName = "hand", Attachment = "mic" } } } };
		});
		var hand = silvia.SkeletonAnim.Skeleton.FindSlot("hand");
		silvia.SetSuperState("Showing");
		Assert.Equal("Showing", silvia.GetCurSuperState());
		Assert.Equal("mic", hand.Attachment.Name);
		// Passing true re-enters Idle even though it is already the current state, so the entry is
		// chosen again under the new super state.
		silvia.SetCurState(StateMachineBase.StatesEnum.Character_Idle, true);
		Assert.Equal("IdleShowing", Anim(silvia));
		silvia.SetSuperState("Default");
		Assert.Null(hand.Attachment);
		silvia.SetCurState(StateMachineBase.StatesEnum.Character_Idle, true);
		Assert.Equal("Idle", Anim(silvia));
		silvia.SetCurState(StateMachineBase.StatesEnum.Character_Run);
		// The run cycle is shared, so two characters entering Run one after the other are expected
		// to get different entries.
		clara.SetCurState(StateMachineBase.StatesEnum.Character_Run);
		Assert.NotEqual(Anim(silvia), Anim(clara));
		var walks = new System.Collections.Generic.HashSet<string>();
		// Forty forced re-entries give the random mode the chance to pick both walk animations.
		// The assertion requires exactly those two, sorted.
		for (int i = 0; i < 40; i++)
		{
			silvia.SetCurState(StateMachineBase.StatesEnum.Character_Move, true);
			walks.Add(Anim(silvia));
		}
		Assert.Equal(new[] { "Walk", "Walk2" }, walks.OrderBy(w => w));
		silvia.SetCurSkin("Summer", true);
		Assert.Equal("Summer", silvia.CurSkin);
		Game.NoExceptions();
	}

	[Fact]
	public void PopUpIconAndBarkShowOverTheCharacterAndHideAfterTheirLifeOrOnClick()
	{
		var main = Load(zone => { });
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		var icon = antonio.GetComponentInChildren<PopUpIcon>(true);
		var bark = antonio.GetComponentInChildren<PopUpBark>(true);
		// The icon at index 1 is expected to show on the next frame and to have hidden itself
		// after 2.5 seconds.
		antonio.SetPopupIcon(1, 1);
		Player.Frame();
		Assert.True(icon.gameObject.activeSelf);
		Assert.Same(icon.SourceSpriteIcons[1], icon.CurSpriteRenderer.sprite);
		Player.RunSeconds(2.5f);
		Assert.False(icon.gameObject.activeSelf);
		int clicked = 0;
		// The key "GAME/WORDS/YES" is expected to show as "Yes". The bark is still visible after 5
		// seconds, and clicking it calls the handler once and hides it within 1.5 seconds.
		antonio.SetBark("GAME/WORDS/YES", 0, 0, true, true, (s, e) => clicked++);
		Player.RunSeconds(5);
		Assert.True(bark.gameObject.activeSelf);
		Assert.Equal("Yes", bark.Label.text);
		Assert.True(Player.Click(bark.gameObject));
		Player.RunSeconds(1.5f);
		Assert.Equal(1, clicked);
		Assert.False(bark.gameObject.activeSelf);
		Game.NoExceptions();
	}

	[Fact]
	public void EffectsPlayOnStateEnterOrInsideTheAnimationTimeRangeAndStopOnExitOrDisable()
	{
		ParticleSystem walkDust = null, idleSparkle = null, stride = null;
		var main = Load(zone =>
		{
			var antonio = zone.GetComponentInParent<Level>().GetComponentInChildren<Character>();
			walkDust = MainScene.Obj("WalkDust", antonio.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			idleSparkle = MainScene.Obj("IdleSparkle", antonio.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			stride = MainScene.Obj("Stride", antonio.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			// A Walk animation lasting 2 seconds allows the stride check below to turn
			// AnimationTime into a normalised time by dividing by 2.
			antonio.GetComponent<Spine.Unity.SkeletonAnimation>().Skeleton.Data.FindAnimation("Walk").duration = 2;
			var step = new EventEffectConfiguration.EffectExecutor.SoundConfiguration { Loop = true, Random = true, Sounds = new[] { new EventEffectConfiguration.EffectExecutor.SoundConfiguration.SoundParams { SfxName = "PHONE_INCOMING_ALERT" } } };
			// There are three triggers. Entering Move starts the dust and a looping step sound.
			// Idle at normalised 0.25 to 0.75 runs the sparkle. The Anm_Move animation at 0.5 to
			// 0.9 runs the stride.
			antonio.FxManager.EffectsConfig = new[]
			{
				new EventEffectConfiguration { EffectTriggerType = EventEffectConfiguration.EffectTriggerTypeEnum.StateEnter, State = StateMachineBase.StatesEnum.Character_Move, EffectExecutions = new[] { new EventEffectConfiguration.EffectExecutor { ParticleSystems = new[] { walkDust }, SoundConfigs = new[] { step } } } },
				new EventEffectConfiguration { EffectTriggerType = EventEffectConfiguration.EffectTriggerTypeEnum.AnimTimeRange, State = StateMachineBase.StatesEnum.Character_Idle, SpineAnim = "Idle", AnimTimeStart = 0.25f, AnimTimeEnd = 0.75f, EffectExecutions = new[] { new EventEffectConfiguration.EffectExecutor { ParticleSystems = new[] { idleSparkle }, SoundConfigs = new EventEffectConfiguration.EffectExecutor.SoundConfiguration[0] } } },
				new EventEffectConfiguration { EffectTriggerType = EventEffectConfiguration.EffectTriggerTypeEnum.AnimTimeRange, State = StateMachineBase.StatesEnum.Character_Move, Anim = AnimController.AnimStateMachineEnum.Anm_Move, AnimTimeStart = 0.5f, AnimTimeEnd = 0.9f, EffectExecutions = new[] { new EventEffectConfiguration.EffectExecutor { ParticleSystems = new[] { stride }, SoundConfigs = new EventEffectConfiguration.EffectExecutor.SoundConfiguration[0] } } },
			};
		});
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		// The step sound counts as playing when any playing AudioSource has a clip named
		// "PhoneIncomingAlert".
		Func<bool> stepSounding = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip.name == "PhoneIncomingAlert");
		var sparkled = new System.Collections.Generic.List<bool>();
		// Sixty idle frames must show the sparkle both on and off, which proves it follows the
		// time window and does not stay on.
		for (int i = 0; i < 60; i++) { Player.Frame(); sparkled.Add(idleSparkle.isPlaying); }
		Assert.Contains(true, sparkled);
		Assert.Contains(false, sparkled);
		UnityEngine.Random.InitState(24917099); // its first Random.value is 1, as Unity's can be: the random pick must stay in range
		Player.PressKey(KeyCode.RightArrow);
		Player.Frame(5);
		Assert.True(walkDust.isPlaying);
		Assert.True(stepSounding());
		Assert.False(idleSparkle.isPlaying);
		var strides = new System.Collections.Generic.List<float>();
		// The stride is sampled only while it plays. Its normalised times must begin near 0.5 and
		// end near 0.9, within the tolerances of the next two assertions.
		for (int i = 0; i < 150; i++) { Player.Frame(); if (stride.isPlaying) strides.Add(antonio.SkeletonAnim.AnimationState.GetCurrent(0).AnimationTime / 2); }
		Assert.InRange(strides.Min(), 0.5f, 0.55f);
		Assert.InRange(strides.Max(), 0.85f, 0.92f);
		// While walking, the current animation time equals Anm_Move's time.
		Assert.Equal(antonio.GetCurrentAnimCurrentTime(), antonio.GetAnimCurrentTime(AnimController.AnimStateMachineEnum.Anm_Move));
		// While walking, the idle animation has no time of its own.
		Assert.Equal((-1f, -1f), (antonio.GetAnimCurrentTime(AnimController.AnimStateMachineEnum.Anm_Idle), antonio.GetAnimCurrentNormalizedTime(AnimController.AnimStateMachineEnum.Anm_Idle)));
		// Releasing the key leaves Move, and leaving Move stops the dust and the step sound.
		Player.ReleaseKey(KeyCode.RightArrow);
		Player.Frame(3);
		Assert.False(walkDust.isPlaying);
		Assert.False(stepSounding());
		Player.PressKey(KeyCode.RightArrow);
		Player.Frame(5);
		// Deactivating the character stops the effects at once, without waiting for a frame.
		antonio.gameObject.SetActive(false);
		Assert.False(walkDust.isPlaying);
		Assert.False(stepSounding());
		Game.NoExceptions();
	}

	/// <summary>
	/// Replaces the first group of a state with one looped entry per name, using the chosen
	/// selection mode. Every entry reuses the group's original first State, so the
	/// state-to-animation mapping is unchanged.
	/// </summary>
	static void Entries(StateConfig state, AnimController.AnimStateMachineGroup.AnimSelectionModeEnum mode, params string[] names)
	{
		var group = state.AnimConfiguration.AnimStatesMachineGroups[0];
		group.AnimSelectionMode = mode;
		group.AnimEntries = names.Select(n => new AnimController.AnimStateMachineGroup.AnimEntry { State = group.AnimEntries[0].State, AnimName = n, Looped = true }).ToArray();
	}
}
