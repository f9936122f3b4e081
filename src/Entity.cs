/*
 * Base component for Spine-animated scene entities. Init gathers the components on the object and
 * its children (collider, rigidbody, skeleton, renderer, animation controller, state machine, AI,
 * popups), records the starting transform, rolls a move speed and measures bounds. Most other
 * members forward to those components, so Init has to run first. State machine events reach the
 * virtual stateEntered, stateExited and stateChanged hooks that subclasses override. Attaching to
 * another transform turns off the state machine, AI and collisions and mirrors the target
 * skeleton's flip; Detach followed by DoReset turns them back on.
 */
using Spine;
using UnityEngine;
using UnityEngine.Playables;
using static StateMachineBase;

public abstract class Entity : MonoBehaviour, IDebugable
{
	protected AnimController animationController;
	public EffectsManagement FxManager;


	protected StateMachineBase statesMachine;

	protected Collider2D mainCollider;
	/// <summary>
	/// Written by a subclass's ground cast; TranslateRb uses its y to snap the body onto the
	/// ground.
	/// </summary>
	protected Vector2 groundHitPosition;
    protected Vector2 colliderOffsetWorldScaled;
	protected Vector2 colliderExtentWorldScaled;

	protected Rigidbody2D rb;

	[System.NonSerialized]
	public Vector2 CurRotation;

	/// <summary>
	/// Null means no movement or facing is requested this step.
	/// </summary>
	protected Vector2? _directControlWantedDir;

	protected AIbase aiController;

	/// <summary>
	/// Set in LateUpdate as previous position minus current position, so it points opposite to the
	/// motion.
	/// </summary>
	[System.NonSerialized]
	public Vector3 CurSpeed;
	[System.NonSerialized]
	public float CurSpeedMagnitude;

	[SerializeField]
	protected float _moveSpeed;

	/// <summary>
	/// Random spread added to MoveSpeedMin in Init.
	/// </summary>
	public float MoveSpeedRnd = 0;
	public bool MoveSpeedAffectAnim;

	public float RunSpeedMultiplier = 2;
	public float SlowWalkSpeedMultiplier = 0.5f;
	public float MoveSpeedMin = 1;

	protected MoveTypeEnum _moveType;

	protected MoveTypeEnum _lockedInputMoveType = MoveTypeEnum.None;


	/// <summary>
	/// Filled from the collider's world-space bounding box, so the sizes include scale and
	/// CenterOffset is a world position.
	/// </summary>
	public class Boundings
	{
		public float Width;
		public float Height;
		public Vector2 CenterOffset;
	}



	public enum MoveTypeEnum
	{
		None = -1,
		Walk,
		SlowWalk,
		Run
	}

	public Boundings Bounds;

	protected EntityPopUpManagement popUpManager;

	public bool UseDefaultTintColor;
	public Color DefaultTintColor = Color.white;
	[System.NonSerialized]
	public Color OriginalTintColor;

	protected bool tintColorSupported;

	protected Vector3 originalLocalPos;
	protected Vector3 originalWorldPos;
	protected Vector3 originalLocalScale;
	protected Vector3 prevPos;

	[System.NonSerialized]
	public Spine.Unity.SkeletonAnimation SkeletonAnim;

	protected Entity()
	{


	}

	public virtual void Awake()
    {

    }

	public virtual void Init(object obj=null )
    {
		if (Initialized)
			return;
		
        mainCollider = GetComponent<Collider2D>();
        
        rb = GetComponent<Rigidbody2D>();
        
        InitRendererAndColor();

        animationController = GetComponent<AnimController>();
        if (animationController != null)
			animationController.Init(this);

        statesMachine = GetComponent<StateMachineBase>();
        if (statesMachine)
        {
            statesMachine.Init(this);

            // Routes the state machine's events to the overridable hooks below.
            AddStateMachineListener(StateMachineBase.StateEventsEnum.StateEntered, stateEntered);
            AddStateMachineListener(StateMachineBase.StateEventsEnum.StateExited, stateExited);
            AddStateMachineListener(StateMachineBase.StateEventsEnum.StateChanged, stateChanged);

        }

        aiController = GetComponent<AIbase>();

        popUpManager = GetComponentInChildren<EntityPopUpManagement>(true);

        if (popUpManager != null )
            popUpManager.Init();

        // Captured once, after any scale or parent set before Init, and used by ResetLocalPosition
        // and ResetLocalScale.
        originalLocalPos = transform.localPosition;
        originalWorldPos = transform.position;
        originalLocalScale = transform.localScale;
        prevPos = transform.position;

		// A positive spread adds a value from 0 up to the spread, so a minimum of 1 with a spread
		// of 0.5 gives 1 to 1.5. A spread of 0 gives exactly MoveSpeedMin. The setter stores this
		// as the base speed, before any run or slow-walk multiplier.
		MoveSpeed = MoveSpeedMin + (MoveSpeedRnd > 0 ? Random.value*MoveSpeedRnd : Random.Range(-MoveSpeedRnd, MoveSpeedRnd));

        // FxManager is an inspector field, not looked up. Init, Update, OnDisable and DoReset call
        // it without a null check, so it must be assigned.
        FxManager.Init(this);


        if (aiController)
            aiController.Init(this);

		calculateLocalBounds();

		// Set last, so subclass Init overrides that test it before their own setup still run in
		// full on the first call.
		Initialized = true;
    }

    /// <summary>
    /// Also called lazily by the tint and alpha properties. OriginalTintColor is read back through
    /// the CurTintColor getter, so it holds the material colour, or transparent black when tinting
    /// is unsupported.
    /// </summary>
    public void InitRendererAndColor()
    {
        SkeletonAnim = GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true);
        MainMeshRenderer = GetComponentInChildren<MeshRenderer>(true);
        tintColorSupported = checkFillColorSupported();
        if (UseDefaultTintColor)
            CurTintColor = DefaultTintColor;

        OriginalTintColor = CurTintColor;
    }

    public virtual void Start()
    {
        
    }
    protected virtual void OnEnable()
    {
        // Called before Init on first enable, when mainCollider is still null; the bounds then
        // stay zero until Init recomputes them.
        calculateLocalBounds();
        if (statesMachine != null)
            statesMachine.BroadcastCurrentStateEventRefresh();


    }
    protected virtual void OnDisable()
    {
        FxManager.DoReset();
    }

    protected virtual void OnDestroy()
    {
        DoReset();
    }

    /// <summary>
    /// Detach must come before SetGlobalState, which reads _isAttached. Called in this order, it
    /// turns the state machine, AI and collisions back on and forces Idle.
    /// </summary>
    public virtual void DoReset()
    {
        CurTintColor = OriginalTintColor;
		Detach(null);
        FxManager.DoReset();
        SetGlobalState(true, true, true, StateMachineBase.StatesEnum.Character_Idle);
    }


    public void ResetLocalPosition()
    {
        transform.localPosition = originalLocalPos;
    }
    public void ResetLocalScale()
    {
        transform.localScale = originalLocalScale;
    }


    public void AddStateMachineListener(StateMachineBase.StateEventsEnum stEvt, System.Action<StateMachineBase.StateEventsEnum, StateMachineBase.StatesEnum, float> a)
    {
        statesMachine.AddListener(stEvt, a);
    }
    protected virtual void stateChanged(StateMachineBase.StateEventsEnum evt, StateMachineBase.StatesEnum st, float speedFactor)
    {
    }

    protected virtual void stateExited(StateMachineBase.StateEventsEnum evt, StateMachineBase.StatesEnum st, float speedFactor)
    {

    }

    protected virtual void stateEntered(StateMachineBase.StateEventsEnum evt, StateMachineBase.StatesEnum st, float speedFactor)
    {

    }

    public virtual void FixedUpdate()
    {
		// While attached to a skeleton, the flip is copied from it each physics step.
		if (_isAttachedTo != null)
		{
            SkeletonAnim.Skeleton.FlipX = _isAttachedTo.Skeleton.FlipX;
		}
    }

	// Update is called once per frame
	public virtual void Update()
	{
		FxManager.DoUpdate();

		// Debug-build shortcut that lets keypad keys 0 to 3 switch super states by name on one
		// specific entity.
		if (Debug.isDebugBuild && name == "Silvia")
		{
            if (Main.Instance.InputManager.GetKeyboardKey( KeyCode.Keypad0, InputManagement.KeyboardEventTypeEnum.Up))
            {
                this.SetSuperState("Default");
            }
            if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.Keypad1, InputManagement.KeyboardEventTypeEnum.Up))
            {
                this.SetSuperState("Showing");
            }
            if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.Keypad2, InputManagement.KeyboardEventTypeEnum.Up))
            {
                this.SetSuperState("T-Shirt");
            }
            if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.Keypad3, InputManagement.KeyboardEventTypeEnum.Up))
            {
                this.SetSuperState("T-Shirt+microfono");
            }
		}

	}

	public virtual void LateUpdate()
	{
        CurSpeed = prevPos - transform.position;

        // Per-second speed from a per-frame step: moving 0.1 in a 0.02 s frame gives 5.
        CurSpeedMagnitude = CurSpeed.magnitude / Time.deltaTime;
		prevPos = transform.position;
	}

    /// <summary>
    /// The getter scales the stored base speed by MoveType. With a base of 2, Run returns 4 and
    /// SlowWalk returns 1, while Walk and None return 2.
    /// </summary>
    public float MoveSpeed
	{
		get
		{
			switch( MoveType )
			{
				case MoveTypeEnum.SlowWalk: return _moveSpeed * SlowWalkSpeedMultiplier;
				case MoveTypeEnum.Run: return _moveSpeed * RunSpeedMultiplier;
			}
			return _moveSpeed;
        }
		set
		{
			_moveSpeed = value;
        }
    }

    private bool _isGrounded;

    protected bool IsGrounded
    {
        get { return _isGrounded; }
        set { _isGrounded = value; }
    }

    public virtual Vector2? DirectControlWantedDir
    {
        get {return _directControlWantedDir; }
        set { _directControlWantedDir = value; }
    }

    public MoveTypeEnum LockedInputMoveType
    {
        get { return _lockedInputMoveType; }
        set {  _lockedInputMoveType = value; }
    }

    public MoveTypeEnum MoveType
	{
		get
		{
			return _moveType;
        }
		set
		{
			_moveType = value;
        }
	}
	public virtual StatesEnum CurState
	{
		get
		{
			// Returns None when the object has no state machine.
			return statesMachine ? statesMachine.CurState : StatesEnum.None;
		}
	}
	/// <summary>
	/// Being attached overrides the flags: the state machine and AI stay off and the collider stays
	/// a trigger. AI also needs the state machine flag. The state change is forced even when the
	/// machine ends up disabled.
	/// </summary>
	public virtual void SetGlobalState( bool stateMachine, bool ai, bool collisions, StatesEnum setState )
	{
		statesMachine.enabled = (stateMachine && !_isAttached );
		SetCurState(setState, true);
		mainCollider.isTrigger = !(collisions && !_isAttached );
		if (aiController)
			aiController.enabled = ai && stateMachine && !_isAttached;
	}
	/// <summary>
	/// When disabling, the state goes to None (not forced) before the machine is turned off.
	/// </summary>
	public void SetControllerState(bool isEnabled, StatesEnum setState=StatesEnum.None)
    {
        if (isEnabled) {
            SetCurState(setState, true);
        }else
        {
            SetCurState(StatesEnum.None);
		}
        statesMachine.enabled = isEnabled;
    }
	public virtual void SetCurState( StatesEnum state, bool forceStateChange = false, float speedFactor = 1)
	{
		statesMachine.SetCurState(state, forceStateChange, speedFactor);
	}

	public virtual StateConfig GetStateConfig( StatesEnum st )
    {
        return statesMachine.GetStateConfig(st);
    }

	public virtual string GetCurSuperState()
	{
        return statesMachine.ExtraStatesManager.CurSuperState;
	}

	public virtual void SetSuperState(string superStateName)
	{
		string curSuperState = GetCurSuperState();
        // A null or empty name selects super state index 0.
        if ( string.IsNullOrEmpty(superStateName))
        {
			SetSuperState(0);
		}
        else
        {
			statesMachine.ExtraStatesManager.SetCurSuperState( superStateName );
		}
	}

	public virtual void UpdateCurrentAnimation()
	{
		animationController.UpdateCurrentAnimation(GetCurSuperState());


	}

    public virtual void SuperStateRefresh()
    {
        statesMachine.ExtraStatesManager.SuperStateRefresh();
    }

    public virtual void SetSuperState(int superStateIndex)
    {
    statesMachine.ExtraStatesManager.SetCurSuperState( superStateIndex );
    }


    public void AddAnimEventListener(AnimController.AnimEventsEnum anmEvt, System.Action<AnimController.AnimEventsEnum, AnimController.AnimStateMachineEnum> a)
    {
        animationController.AddListener(anmEvt, a);
    }

    protected void handleRotation()
    {
        if (_directControlWantedDir != null)
        {
            SetRotation(_directControlWantedDir.Value);
        }
    }

    public virtual void SetWantedRotation(Vector2 dir, bool immediate=false)
	{
        // In Character this also asks for movement on the next physics step, since that step reads
        // and then clears DirectControlWantedDir.
        DirectControlWantedDir = dir;
        if (immediate)
        {
            SetRotation(dir);
        }
    }

    public virtual void SetPosition( AnchorPoint anchorPoint, Vector2? direction = null)
	{
		SetPosition(anchorPoint.MainPoint.position, true, true );

		// An explicit direction overrides the anchor's own direction; with neither, the facing is
		// left unchanged.
		Vector2? d = (direction == null) ? anchorPoint.GetMainPointDir() : direction;
		if (d != null)
		{
			SetWantedRotation(d.Value, true );
		}

	}

    public virtual void SetPosition(Vector2 position, bool onGround=true, bool raiseTeleportEvent = true)
    {
        Debug.Log("SET POSITION " + name + " -> " + position);

		Vector3 rPos = position;
        // When on-ground placement is requested and a collider exists, the position drops to the
        // first collider hit straight below; with no hit it is used as given. The transform is
        // written directly, not the rigidbody.
        if ( mainCollider != null && onGround )
        {
            RaycastHit2D hit = Physics2D.Raycast(position, Vector3.down);
            if (hit.collider != null)
            {
                rPos = hit.point;
            }
		}

        transform.position = rPos;

        if( raiseTeleportEvent)
        Main.Instance.GameManager.EntityManager.Characters.CharacterHasBeenTeleported(this);
    }
    public virtual void SetRbPosition(Vector2 position)
    {
        // Rigidbody2D.MovePosition takes effect during the next physics update, not immediately.
        rb.MovePosition(position);
    }


    public void AddAnimStateMachineGroupToDict(AnimController.AnimStateMachineGroup animStateMachineGroup)
    {
        animationController.AddAnimStateMachieGroupToDict(animStateMachineGroup);
    }


    public virtual void SetLocalScale( Vector3 localScale )
    {
        transform.localScale = localScale;
    }

	public virtual void SetParent(Transform parent, bool worldPosStay = true, bool alignPosition= false, bool alignOrientation=false)
    {
		// Aligning the position goes through SetPosition, so it is ground-snapped and raises the
		// teleport event before the reparent.
		if ( parent != null && alignPosition )
		{
			SetPosition(parent.position, true);
		}

        transform.SetParent(parent, worldPosStay);

		if ( alignOrientation )
		{
			Character chr = parent.GetComponent<Character>();
			if (chr != null)
            {
				SkeletonAnim.Skeleton.FlipX = chr.SkeletonAnim.Skeleton.FlipX;
			}
		}
    }

    public virtual void PlaySpineAnim( int trackIndex, string animName, bool loop )
	{
		animationController.PlayAnim(trackIndex, animName, false, loop);
	}


    public virtual void Translate(Vector2 v)
    {
        transform.Translate(v);
    }

    public virtual void TranslateRb(Vector2 v)
    {
		// x always adds v.x. When grounded with a solid collider, y is set so the capsule base
		// sits on the ground hit: a hit at y 0 with half height 1 and offset 0.5 gives y 0.5, a
		// centre at 1 and a base at 0. Otherwise y adds v.y.
		Vector2 pos = new Vector2(rb.position.x+v.x, (_isGrounded && !mainCollider.isTrigger) ? groundHitPosition.y + colliderExtentWorldScaled.y - colliderOffsetWorldScaled.y : rb.position.y+v.y );
        SetRbPosition( pos );
    }

    public virtual void SetRotation(Vector2 rotation)
    {

	}


	public virtual bool GetCurrentAnimHasFinished()
	{
		return animationController.GetCurrentAnimHasFinished();
	}

	public virtual AnimController.AnimStateMachineEnum GetCurrentAnimState()
	{
		return animationController.GetCurrentAnimState();
	}
	public virtual Spine.Animation GetCurrentSpineAnim()
    {
		return animationController.GetCurrentSpineAnim();
	}

	public virtual float GetCurrentAnimCurrentTime()
	{
		return animationController.GetCurrentAnimCurrentTime();
	}
	public virtual float GetCurrentAnimCurrentNormalizedTime()
	{
		return animationController.GetCurrentAnimCurrentNormalizedTime();
	}
	public virtual float GetAnimCurrentTime(AnimController.AnimStateMachineEnum anm)
	{
		// Returns -1 when a different animation state is current.
		return animationController.GetCurrentAnimState() == anm ? animationController.GetCurrentAnimCurrentTime() : -1;
	}
	public virtual float GetAnimCurrentNormalizedTime(AnimController.AnimStateMachineEnum anm)
	{
		return animationController.GetCurrentAnimState() == anm ? animationController.GetCurrentAnimCurrentNormalizedTime() : -1;
	}
	public virtual void SetAiCommand( AIbase.AiCommandDefinition.AiCommnadEnum command, AISequence.AiActorCategoryEnum actorType, Object destinationObj, bool ignoreEntityBounds, MoveTypeEnum moveType = MoveTypeEnum.Walk)
    {
        aiController.SetCommand( command, actorType,  destinationObj, ignoreEntityBounds, moveType);
    }

    public virtual AIbase.AiCommandDefinition GetCurrentAiCommand()
    {
        return aiController.CurCommand;
    }

	public virtual void AiCommandAbort()
    {
        aiController.Abort();
    }

    /// <summary>
    /// Reads 0 and ignores writes when there is no mesh renderer.
    /// </summary>
    public int RendererLayerOrderID
    {
        get
        {
			if (MainMeshRenderer != null)
				return MainMeshRenderer.sortingOrder;
			return 0;
        }
        set
        {
			if ( MainMeshRenderer != null )
				MainMeshRenderer.sortingOrder = value;
        }
    }

    void calculateLocalBounds()
    {
		Bounds = new Boundings();
		// Only a capsule collider fills the bounds; any other collider leaves all values zero.
		CapsuleCollider2D cc = mainCollider as CapsuleCollider2D;
		if ( cc != null)
		{
			Bounds.Width = cc.bounds.size.x;
			Bounds.Height = cc.bounds.size.y;
			Bounds.CenterOffset = new Vector2(cc.bounds.center.x, cc.bounds.center.y);
		}
	}

	[System.NonSerialized]
	public bool Initialized;

	public MeshRenderer MainMeshRenderer;

	protected bool checkFillColorSupported()
	{
		// Tinting is supported only when the renderer's material has a _Color property.
		if (MainMeshRenderer != null)
			return MainMeshRenderer.material.HasProperty("_Color");

		return false;
	}

	/// <summary>
	/// The getter reads the material colour, but the setter writes red, green and blue to the
	/// skeleton and leaves alpha alone. Without support, the getter returns transparent black and
	/// the setter does nothing.
	/// </summary>
	public Color CurTintColor
	{
		get
		{
			if ( MainMeshRenderer == null)
            {
				InitRendererAndColor();
            }
			if (tintColorSupported)
				return MainMeshRenderer.material.color;
			return new Color();
		}
		set
		{
            if (MainMeshRenderer == null)
            {
                InitRendererAndColor();
            }
            if (tintColorSupported)
			{
				SkeletonAnim.Skeleton.r = value.r;
				SkeletonAnim.Skeleton.g = value.g;
				SkeletonAnim.Skeleton.b = value.b;
			}
		}
	}

	public float CurAlpha
	{
		get
		{
			if ( MainMeshRenderer == null)
            {
				InitRendererAndColor();
            }
			// Reads and writes the skeleton's alpha; without tint support it reports 1 and ignores
			// writes.
			if (tintColorSupported)
				return SkeletonAnim.Skeleton.a;
			return 1;
		}
		set
		{
            if ( MainMeshRenderer == null)
            {
				InitRendererAndColor();
            }
			if(tintColorSupported)
				SkeletonAnim.Skeleton.a = value;
		}
	}

	public void SetCurSkin(string skinName, bool resetSlots)
    {
        SkeletonAnim.Skeleton.SetSkin(skinName);
        // Putting the slots back to the setup pose makes the new skin's attachments show right
        // away.
        if (resetSlots)
            SkeletonAnim.Skeleton.SetSlotsToSetupPose();
    }

    public string CurSkin
    {
        get
        {
            return SkeletonAnim.Skeleton.Skin.name;
        }
    }

    /// <summary>
    /// The popup and bark methods do nothing when no popup manager was found under the entity.
    /// </summary>
    public virtual void SetPopupIcon(int iconIndex, float lifeDuration = -1, bool restartIfPlaying = true, bool hideOnClick = true, System.EventHandler clickCallback = null, bool showAlso = true)
    {
        if (popUpManager != null)
        {
			popUpManager.SetPopupIcon(iconIndex, lifeDuration, restartIfPlaying, hideOnClick, clickCallback, showAlso);
		}
    }

    public virtual void HidePopupIcons(bool skipAnims)
    {
		if (popUpManager != null)
		{
			popUpManager.HidePopupIcons(skipAnims);
		}
	}

    public virtual void SetBark(string conversationName, int dialogueEntryId, float lifeDuration = -1, bool restartIfPlaying = true, bool hideOnClick = true, System.EventHandler clickCallback = null, bool showAlso = true)
    {
		if (popUpManager != null)
		{
			popUpManager.SetBark(conversationName, dialogueEntryId, lifeDuration, restartIfPlaying, hideOnClick, clickCallback, showAlso);
		}
	}

	public virtual void HideBarks(bool skipAnims)
	{
		if (popUpManager != null)
		{
			popUpManager.HideBark( skipAnims);
		}
	}

	public virtual void Dispose()
	{
	}

	[SerializeField]
	public DEBUG.DebugEntityParameters debugParams;

	public DEBUG.DebugEntityParameters DebugParams
	{
		get { return debugParams; }
		set { debugParams = value; }
	}


	/// <summary>
	/// Can stay null while _isAttached is true, when the target has no SkeletonAnimation; the flip
	/// is then not mirrored each step.
	/// </summary>
	Spine.Unity.SkeletonAnimation _isAttachedTo = null;
	bool _isAttached = false;

    public void AttachTo(Transform target, bool worldPosStay, bool alignPosition , bool alignOrientation)
	{
		Spine.Unity.SkeletonAnimation skeletonAnimation = null;
		// A null target only clears the link: the parent, flip and global state are left
		// unchanged.
		if (target != null)
		{
			skeletonAnimation = target.GetComponent<Spine.Unity.SkeletonAnimation>();

			SetParent(target, worldPosStay, alignPosition, alignOrientation);
            if (alignOrientation && skeletonAnimation != null)
            {
                SkeletonAnim.Skeleton.FlipX = skeletonAnimation.Skeleton.FlipX;
            }
			
			// Turns everything off after the link is set up; Detach then DoReset turns it back on.
			SetGlobalState(false, false, false, StatesEnum.None);
		}
		_isAttachedTo = skeletonAnimation;
		_isAttached = target != null;
	}

	public void Detach(Transform newParent)
	{
		// The entity is reparented only when it is attached. Detach alone does not re-enable the
		// state machine, AI or collisions.
		if (_isAttached)
		{
            SetParent(newParent, true);
        }
		_isAttachedTo = null;
		_isAttached = false;
	}


	public Spine.Unity.SkeletonAnimation IsAttachedTo { get { return _isAttachedTo; } }

}
