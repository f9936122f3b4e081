/*
 * Drives a ground-bound 2D character whose rigidbody is moved by position, not by forces. Each
 * physics step FixedUpdate chooses an animation state, casts a ray down from the capsule to find
 * ground, faces the wanted direction and then moves. Moving either snaps the body onto the ground
 * or lets it fall under built-up gravity. At the end of the step the wanted direction is cleared
 * and the move type goes back to Walk, so input or AI must set them again every step. Init marks
 * the character as an Npc when it is linked to a zone and registers it with the characters manager
 * before running the Entity setup.
 */
using UnityEngine;
using static StateMachineBase;


public class Character : Entity
{
    public EntityManagement_Characters.CharactersNameEnum NameFromEnum;
    [System.NonSerialized]
    public CharacterTypeEnum CharacterType;

	[SerializeField]
	LayerMask groundedLayerMask;

	CapsuleCollider2D capsuleCollider;

	ContactFilter2D contactFilter;

	RaycastHit2D foundHit;
	Collider2D groundCollider;

	/// <summary>
	/// Has five slots, filled by the filtered raycast, but only the first entry is ever read.
	/// </summary>
	RaycastHit2D[] hitBuffer;

	/// <summary>
	/// Added to half the scaled capsule height to give the ray length. For example, a capsule 2
	/// high at scale 1 casts 1.1 from its centre, reaching 0.1 below its base.
	/// </summary>
	public float groundedRaycastDistance = 0.1f;

	Vector2 raycastPosition;

	/// <summary>
	/// Fall displacement built up while airborne and zeroed on landing; handleMovement passes it to
	/// TranslateRb as a per-step offset.
	/// </summary>
	Vector2 gravity = new Vector2();

	Vector2 groundNormal = new Vector2();

	/// <summary>
	/// Rotation from world up to the last ground normal found; it keeps its old value while
	/// airborne and tilts walking along slopes.
	/// </summary>
	Quaternion groundQuaternion;


    [System.NonSerialized]
    public Zone LinkedToZone;



    private int _rendererLayerOrder;
    Renderer skeletonRenderer;


    public enum CharacterTypeEnum
    {
        Main = 0,
        Npc = 1
    }

	public Character()
    {

    }

    public override void Init(object obj = null)
    {
        // The guard must come before the manager registration, because base.Init only sets
        // Initialized at its end and a second call would otherwise register twice.
        if (Initialized)
            return;

        LinkedToZone = obj as Zone;
        // Any argument that is not a Zone, including null, makes the character Main.
        CharacterType = (LinkedToZone != null) ? CharacterTypeEnum.Npc : CharacterTypeEnum.Main;

        Main.Instance.GameManager.EntityManager.Characters.AddPopUpManager(this);

        base.Init(obj);
        capsuleCollider = GetComponent<CapsuleCollider2D>();
        // Only non-trigger colliders on groundedLayerMask count as ground.
        contactFilter.layerMask = groundedLayerMask;
        contactFilter.useLayerMask = true;
        contactFilter.useTriggers = false;
        hitBuffer = new RaycastHit2D[5];
    }

	override public void FixedUpdate()
	{
        base.FixedUpdate();

        if (statesMachine.enabled)
        {
            handleStates();
        }

        // The collider is a trigger when collisions are off or the character is attached; the
        // ground check is then skipped and IsGrounded and gravity keep their last values.
        if (!mainCollider.isTrigger)
        {
            handleGroundCollision();
        }

        handleRotation();

        handleMovement();

        // Clearing here makes movement last only for steps in which the direction is set again.
        DirectControlWantedDir = null;
        MoveType = MoveTypeEnum.Walk;

    }

    /// <summary>
    /// Init runs after scale and parent are applied so its stored original transform and bounds
    /// reflect them, and before the facing, which needs the skeleton Init finds; the type passed in
    /// then overrides the one Init derived from the zone.
    /// </summary>
    static public Character Spawn(Character prefab, CharacterTypeEnum charType, string name, Transform parent, UnityEngine.Object obj, Vector2? pos=null, Vector2? rot=null, Vector2? scale=null)
    {
        Character chr = Instantiate(prefab);
        chr.gameObject.SetActive(true);
        if (scale != null)
        {
            chr.SetLocalScale(scale.Value);
        }
        if (parent != null)
            chr.SetParent(parent);
        chr.Init(obj);
        if (rot != null)
            chr.SetRotation(rot.Value);
        chr.CharacterType = charType;
        chr.name = name;
        if (pos != null )
            chr.SetRbPosition(pos.Value);

        return chr;
    }

    void handleGroundCollision()
    {
        // Stored in Entity fields that TranslateRb reads to place the capsule base on the ground.
        colliderOffsetWorldScaled = capsuleCollider.offset * transform.lossyScale;
        colliderExtentWorldScaled = capsuleCollider.size * transform.lossyScale * 0.5f;
        raycastPosition = rb.position + colliderOffsetWorldScaled;
        float rcDist = groundedRaycastDistance + colliderExtentWorldScaled.y;
        int hitCount = Physics2D.Raycast(raycastPosition, Vector2.down, contactFilter, hitBuffer, rcDist );
        foundHit = (hitCount > 0) ? hitBuffer[0] : new RaycastHit2D();
        groundCollider = foundHit.collider;
        groundNormal = Vector2.zero;
        int counter = 0;

        if (foundHit.collider != null)
        {
            groundNormal += foundHit.normal;
            groundHitPosition = foundHit.point;
            counter++;
        }

        if (counter > 0)
        {
            groundNormal.Normalize();
            groundQuaternion = Quaternion.FromToRotation(Vector3.up, groundNormal);
		}

        // A hit's normal is a unit vector, so the normal stays zero only when nothing was hit;
        // IsGrounded therefore means the ray found a collider.
        if (Mathf.Approximately(groundNormal.x, 0) && Mathf.Approximately(groundNormal.y, 0))
        {
            IsGrounded = false;
        }
        else
        {
            IsGrounded = true;
        }

        if (!IsGrounded)
        {
            // Builds up linearly each airborne step. With gravity -9.81 and a 0.02 s step,
            // gravity.y drops by about 0.039 per step, and the fall speeds up because the total is
            // applied every step.
            gravity.y += Time.fixedDeltaTime * Physics.gravity.y * 0.2f;
        }
        else
        {
            gravity.x = gravity.y = 0;
        }

        // Resets every slot so no stale hit from this cast remains in the buffer.
        for (int i = 0; i < hitBuffer.Length; i++)
        {
            hitBuffer[i] = new RaycastHit2D();
        }

    }


    void handleStates()
    {
        // Idle is kept while airborne, when no direction is requested, or for a move type with no
        // case such as None.
        StatesEnum newState = StatesEnum.Character_Idle;

        if (_directControlWantedDir != null && IsGrounded)
		{
            switch (_moveType)
			{
                case MoveTypeEnum.Walk: newState = StatesEnum.Character_Move; break;
                case MoveTypeEnum.SlowWalk: newState = StatesEnum.Character_SlowWalk; break;
                case MoveTypeEnum.Run: newState = StatesEnum.Character_Run; break;
            }
		}

        SetCurState(newState);
    }
    void handleMovement()
	{
        Vector2 wantedDirVelocity = IsGrounded ? Vector2.zero : gravity;

        if (_directControlWantedDir != null )
		{
           // The requested direction is turned onto the slope and scaled by MoveSpeed, which
           // depends on MoveType. It is added as a per-step displacement, not scaled by time:
           // direction (1,0) at speed 2 on flat ground gives (2,0).
           wantedDirVelocity += (groundQuaternion*_directControlWantedDir.Value * MoveSpeed).ToVector2();
		}

        TranslateRb(wantedDirVelocity);
	}
  

    public override void SetRotation(Vector2 rot)
    {
        // Only mirrors the skeleton: a negative x faces left, while zero or a positive x faces
        // right.
        SkeletonAnim.Skeleton.FlipX = (rot.x < 0);
    }

    public override Vector2? DirectControlWantedDir
    {
        get => base.DirectControlWantedDir;
        set => base.DirectControlWantedDir = value;
    }

    public void AI_SetWalkableArea( AiWalkableArea area )
    {
		if (aiController)
		{
            (aiController as AICharacter).SetWalkableArea(area);
        }
    }

    /// <summary>
    /// Each entered state plays the animation from its state config at the given speed factor.
    /// </summary>
    override protected void stateEntered(StateMachineBase.StateEventsEnum evt, StatesEnum st, float speedFactor)
    {
        base.stateEntered(evt, st, speedFactor);

        StateConfig cfg = GetStateConfig(st);

        animationController.PlayStateAnim(cfg, speedFactor);
    }
}
