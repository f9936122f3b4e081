using UnityEngine;

/// <summary>
/// Base of the AI drivers. It holds the entity's current command and walks the entity to a
/// destination through the NavigationSystem on the same GameObject; the arrival is reported to
/// the AI manager, which advances the sequence the entity takes part in.
/// </summary>
[RequireComponent(typeof(NavigationSystem))]
public abstract class AIbase : MonoBehaviour
{
	public class AiCommandDefinition
	{
		public enum AiCommnadEnum
		{
			AI_Empty,
			AI_Character_Idle,
			AI_Character_GotoDestination
		}

		public AiCommnadEnum Command;
		public AISequence.AiActorCategoryEnum ActorType;
		public UnityEngine.Object DestinationObject;
		public bool IgnoreEntityBounds;
		public Entity.MoveTypeEnum MoveType = Entity.MoveTypeEnum.Walk;
	}

	protected Entity linkedEntity;
	protected NavigationSystem navSystem;
	protected float enabledAtTime;

	protected float distanceFromTarget;
	protected Vector2 deltaVectorFromTarget;

	/// <summary>
	/// Null until the first command and again after a command completes or is aborted.
	/// </summary>
	public AiCommandDefinition CurCommand { get; protected set; }

	void Awake()
	{
		navSystem = GetComponent<NavigationSystem>();
	}

	protected virtual void OnEnable()
	{
		enabledAtTime = Time.time;
	}

	public virtual void Init(Entity e)
	{
		linkedEntity = e;
		navSystem = GetComponent<NavigationSystem>();
		navSystem.Init(linkedEntity);
	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// The subclasses run updateAi from here after the base call.
	/// </summary>
	public virtual void FixedUpdate()
	{
	}

	public void SetCommand(AiCommandDefinition.AiCommnadEnum cmd)
	{
		CurCommand = new AiCommandDefinition();
		CurCommand.Command = cmd;
	}

	public virtual void SetCommand(AiCommandDefinition.AiCommnadEnum cmd, AISequence.AiActorCategoryEnum actorType, UnityEngine.Object destinationObj, bool ignoreEntityBounds, Entity.MoveTypeEnum moveType)
	{
		SetCommand(cmd);
		CurCommand.ActorType = actorType;
		CurCommand.DestinationObject = destinationObj;
		CurCommand.IgnoreEntityBounds = ignoreEntityBounds;
		CurCommand.MoveType = moveType;
	}

	public virtual void SetCommand(AiCommandDefinition.AiCommnadEnum cmd, Vector3 destPosition, bool running)
	{
		SetCommand(cmd);
		CurCommand.MoveType = running ? Entity.MoveTypeEnum.Run : Entity.MoveTypeEnum.Walk;
		if (cmd == AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination)
		{
			navSystem.SetParameters(destPosition, 0f, false, null);
		}
	}

	protected virtual void updateAi()
	{
	}

	/// <summary>
	/// Reads the delta that NavigationSystem.UpdateNav refreshed; it is horizontal only.
	/// </summary>
	protected void calculateDistanceAndDeltaVectorFromTarget()
	{
		deltaVectorFromTarget = navSystem.DeltaVectorToTargetXY;
		distanceFromTarget = deltaVectorFromTarget.magnitude;
	}

	/// <summary>
	/// Reached within the destination's tolerance, plus half the entity's width unless bounds are
	/// ignored, plus half a movement step: the entity moves MoveSpeed per fixed step, so a
	/// narrower window could be stepped over and the entity would swing round the point.
	/// </summary>
	protected bool hasEntityReachedDest()
	{
		float tolerance = navSystem.DistanceTolerance + linkedEntity.MoveSpeed * 0.5f;
		if (!navSystem.IgnoreEntityBounds)
		{
			tolerance += linkedEntity.Bounds.Width * 0.5f;
		}
		return distanceFromTarget <= tolerance;
	}

	/// <summary>
	/// Steers the entity along the navigation direction for this step.
	/// </summary>
	protected virtual void travelToDestination()
	{
		linkedEntity.DirectControlWantedDir = navSystem.CurNavDir;
	}

	/// <summary>
	/// Reports the finished command to the AI manager, then clears it so it is not reported again.
	/// </summary>
	protected void commandCompleted()
	{
		Main.Instance.GameManager.AiManager.AIActorCommandCompleted(linkedEntity, CurCommand.ActorType);
		CurCommand = null;
	}

	/// <summary>
	/// Drops the command and the destination, so the entity stops steering.
	/// </summary>
	public virtual void Abort()
	{
		CurCommand = null;
		navSystem.SetParameters(null, 0f, false, null);
	}
}
