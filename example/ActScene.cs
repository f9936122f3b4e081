// The engine's part of loading an act scene: a root Level with a Section, a Zone (characters plane, start point, camera settings with confines) and the zone's default main character.
using Spine;
using Spine.Unity;
using StandIn;
using UnityEngine;
using static MainScene;

/// <summary>
/// Builds the scenes registered for each act by MainScene.Build, along with the character and
/// skeleton helpers used there.
/// </summary>
public static class ActScene
{
	/// <summary>
	/// Takes the zero-based act index. The title conversation uses index + 1, so index 0 gives
	/// "GAME/TITLES/ATTO1", the same key that GameConfig and Dialogues make for the first act.
	/// </summary>
	public static Level Build(int index)
	{
		var root = new GameObject("Level");
		// The root stays inactive while the hierarchy is assembled, so no component under it gets
		// Awake or OnEnable before its fields are set. The activation at the end wakes them all in
		// one pass.
		root.SetActive(false);
		var level = root.AddComponent<Level>();
		level.FadeInTime_Override = 1;
		level.TitleConversationName = "GAME/TITLES/ATTO" + (index + 1);
		var section = Obj("Section0", root.transform, typeof(Section)).GetComponent<Section>();
		// The container must exist before the zone is created under it.
		section.ZonesContainer = Obj("Zones", section.transform).transform;
		var zone = Obj("Zone0", section.ZonesContainer, typeof(Zone)).GetComponent<Zone>();
		zone.EntitiesConfig.DefaultMainCharacter = EntityManagement_Characters.CharactersNameEnum.Antonio;
		Obj("CharsPlane", zone.transform, typeof(ZonePlane)).GetComponent<ZonePlane>().PlaneType = ZonePlane.PlanesTypeEnum.Characters;
		var start = Obj("Start", zone.transform, typeof(AnchorPoint)).GetComponent<AnchorPoint>();
		// The start point sits 2 units left of the zone's origin.
		start.transform.localPosition = new Vector3(-2, 0, 0);
		zone.DefaultStartPoint = start;
		var cam = Obj("Cam", zone.transform, typeof(CameraSettings), typeof(PolygonCollider2D)).GetComponent<CameraSettings>();
		var confines = cam.GetComponent<PolygonCollider2D>();
		confines.isTrigger = true;
		// A 40 by 20 rectangle centred on the zone, from (-20, -10) to (20, 10). As a trigger it
		// reports overlaps but produces no collisions.
		confines.points = new[] { new Vector2(-20, -10), new Vector2(20, -10), new Vector2(20, 10), new Vector2(-20, 10) };
		cam.Confines = confines;
		zone.ZoneCameraSettings = cam;
		var floor = Obj("Floor", zone.transform, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
		// The floor is 40 wide, like the confines. Its height of 1 with offset -0.5 spans y -1 to
		// 0, so its top edge is at y 0, where a character's capsule bottom sits (offset 0.9 and
		// height 1.8 span 0 to 1.8).
		floor.size = new Vector2(40, 1);
		floor.offset = new Vector2(0, -0.5f);
		// The character is parented to the level root, not the zone, and its return value is not
		// kept.
		Character(EntityManagement_Characters.CharactersNameEnum.Antonio, level.transform);
		root.SetActive(true);
		return level;
	}

	/// <summary>A character as the act scenes hold one: capsule collider, rigidbody, skeleton, state machine with the four movement states, animation controller and AI.</summary>
	public static Character Character(EntityManagement_Characters.CharactersNameEnum name, Transform parent, System.Type ai = null)
	{
		// All components are added in one call, and AICharacter is used when no ai type is given.
		// A null parent puts the object under MainScene's loading holder while that exists, else
		// at the scene root.
		var character = Obj(name.ToString(), parent, typeof(Character), typeof(CapsuleCollider2D), typeof(Rigidbody2D), typeof(StateMachineCharacter), typeof(AnimController), ai ?? typeof(AICharacter)).GetComponent<Character>();
		character.NameFromEnum = name;
		character.MoveSpeedMin = 0.05f;
		var capsule = character.GetComponent<CapsuleCollider2D>();
		// The capsule is 0.5 wide and 1.8 tall. Offset 0.9 is half the height, so its bottom is at
		// the object's pivot.
		capsule.size = new Vector2(0.5f, 1.8f);
		capsule.offset = new Vector2(0, 0.9f);
		character.GetComponent<Rigidbody2D>().isKinematic = true;
		// Written through reflection. GetMask returns an int, and the cast to LayerMask is needed
		// because FieldInfo.SetValue throws when given an int for a LayerMask field.
		Set(character, "groundedLayerMask", (LayerMask)LayerMask.GetMask("Default"));
		// These names must match the animation names the state configs below refer to, such as
		// "Walk" for Character_Move.
		Skeleton(character.gameObject, "Idle", "Walk", "Run", "SlowWalk");
		var states = character.GetComponent<StateMachineCharacter>();
		// One config per movement state, each pairing a state with one animation group holding one
		// entry.
		states.StatesConfig = new[]
		{
			State(StateMachineBase.StatesEnum.Character_Idle, AnimController.AnimStateMachineGroupEnum.AnmGrp_Idle, AnimController.AnimStateMachineEnum.Anm_Idle, "Idle"),
			State(StateMachineBase.StatesEnum.Character_Move, AnimController.AnimStateMachineGroupEnum.AnmGrp_Move, AnimController.AnimStateMachineEnum.Anm_Move, "Walk"),
			State(StateMachineBase.StatesEnum.Character_Run, AnimController.AnimStateMachineGroupEnum.AnmGrp_Run, AnimController.AnimStateMachineEnum.Anm_Run, "Run"),
			State(StateMachineBase.StatesEnum.Character_SlowWalk, AnimController.AnimStateMachineGroupEnum.AnmGrp_SlowWalk, AnimController.AnimStateMachineEnum.Anm_SlowWalk, "SlowWalk"),
		};
		return character;
	}

	static StateConfig State(StateMachineBase.StatesEnum state, AnimController.AnimStateMachineGroupEnum group, AnimController.AnimStateMachineEnum anim, string animation)
	{
		// AnimConfiguration is created here so its group array can be assigned below.
		var config = new StateConfig { StateType = state, AnimConfiguration = new AnimController.AnimationsConfiguration() };
		// Every entry loops, and CustomData is an empty string.
		var entry = new AnimController.AnimStateMachineGroup.AnimEntry { State = anim, AnimName = animation, CustomData = "", Looped = true };
		config.AnimConfiguration.AnimStatesMachineGroups = new[] { new AnimController.AnimStateMachineGroup { Group = group, AnimEntries = new[] { entry } } };
		return config;
	}

	/// <summary>A Spine skeleton with the named one-second animations, drawn by a mesh whose material has a colour.</summary>
	public static SkeletonAnimation Skeleton(GameObject go, params string[] animations)
	{
		var data = new SkeletonData();
		// One animation per name, each given 1 as its duration; a call with no names yields
		// skeleton data with no animations.
		foreach (var name in animations) data.Animations.Add(new Spine.Animation(name, 1f));
		var skeleton = go.AddComponent<SkeletonAnimation>();
		skeleton.skeletonDataAsset = Player.CreateSkeletonDataAsset(data);
		// Relies on adding SkeletonAnimation having put a MeshRenderer on the object, as
		// spine-unity's renderer requires one.
		go.GetComponent<MeshRenderer>().material = Player.MakeMaterial("Skeleton");
		return skeleton;
	}
}
