/*
 * One area of a section. Init, called by Section.Init, deactivates the zone, initializes its
 * progress arrangement, anchor points, planes, camera settings and walkable areas, and subscribes
 * to input-constraint updates. DoStart places and configures the entities listed in
 * EntitiesConfig, activates the zone, applies its camera settings, fires its activation events,
 * increments the zone-travel counter and marks the zone started. Each anchor point not flagged to
 * ignore it is disabled while the AnchorPoints constraint is applied.
 */
using UnityEngine;
using System;
using Cinemachine;

public class Zone : CommandsDispatching
{
    public GameProgressManagement.ProgressArrangementManagement ProgressArrangementManager;

    //LINKAGES
    private Section     linkedSection;

    //COMPONENTS & FUNCTIONALITIES
    [NonSerialized]
    public AnchorPoint[]                    AnchorPoints;

    public Transform                        ZonePlanesContainer;
    private ZonePlane[]                     zonePlanes;
    private AiWalkableArea[]                aiWalkableAreas;

    public AnchorPoint                      DefaultStartPoint;

    public EntitiesSetup                    EntitiesConfig;

    public Dalsato.TimelineEzEvents.TimelineEzEventsContainer
                                            EzEvents_OnActivation;
    
    public CameraSettings                   ZoneCameraSettings;


    //ACCESSORIES:
    public ZoneLightsManagement             LightsManager;


    [NonSerialized]
    public bool IsStarted;


    protected override void Awake()
    {
        base.Awake();

        EzEvents_OnActivation.Init();

        if(LightsManager != null) LightsManager.Init();
    }

    /// <summary>
    /// The zone stays inactive after this until DoStart activates it.
    /// </summary>
    public void Init(Section section)
    {
        linkedSection = section;
        gameObject.SetActive(false);


        ProgressArrangementManager.Init();


        //ANCHOR POINTS:
        AnchorPoints = GetComponentsInChildren<AnchorPoint>(true);
        foreach(AnchorPoint anchor in AnchorPoints)
        {
            anchor.Init();
        }

        //ZONE PLANES:
        zonePlanes = GetComponentsInChildren<ZonePlane>(true);
        foreach(ZonePlane plane in zonePlanes)
        {
            plane.Init(this);
        }

        //CAMERA SETTINGS
        ZoneCameraSettings.Init();


        //AI WALKABLE AREAS
        aiWalkableAreas = GetComponentsInChildren<AiWalkableArea>(true);
        foreach(AiWalkableArea waa in aiWalkableAreas)
        {
            waa.Init();
        }


        //EVENTS:        
        Main.Instance.InputManager.AddListener_InputConstraintUpdated(onInputBlockUpdated);
    }

    /// <summary>
    /// Entities are placed before the zone is activated, and the zone-travel counter is incremented
    /// on every call.
    /// </summary>
    public void DoStart()
    {
        //ENTITIES:
        entitiesStart();

        //GENERICS:
        gameObject.SetActive(true);

        //CAMERA:
        applyCameraSettingsToDefaultCamera();


        //EZEVENTS:
        EzEvents_OnActivation.InvokeEvents();


        //TRIGGER PROGRESS:
        GameProgressManagement.GameStatus.ProgressVariable val = Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.TotalZoneTravels);
        val.Values[0].FloatValue++;

        IsStarted = true;
    }

    //MAIN
    private void entitiesStart()
    {
        Main.Instance.GameManager.EntityManager.Characters.SetMainCharacter(EntitiesConfig.DefaultMainCharacter);

        foreach(EntitiesSetup.EntityConfiguration entityData in EntitiesConfig.Configs)
        {
            // A character registered under CharName wins; the scene object EntityObj is used only
            // when no such character is found, and entries with neither are skipped.
            Entity entity = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(entityData.CharName);
            if(entity == null && entityData.EntityObj != null) entity = entityData.EntityObj;

            if(entity != null)
            {
                // Read before Detach, so it reflects where the entity sat before this call; index
                // 0 is the nearest Zone ancestor.
                Zone[] parentZones = entity.GetComponentsInParent<Zone>(true);
                entity.Detach(GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform);

                // An explicit parent wins; otherwise the entity is moved under this zone's
                // Characters plane only if it is not already inside this zone.
                if(entityData.OverrideDefaultParent != null)
                {
                    entity.SetParent(entityData.OverrideDefaultParent);
                }
                else if(parentZones.Length == 0 || parentZones[0] != this)
                {
                    entity.SetParent(GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform);
                }


                // None keeps the current order, First moves it to first sibling and any other
                // value to last.
                if(entityData.SetSibling != GameManagement.SiblingPosEnum.None)
                {
                    if(entityData.SetSibling == GameManagement.SiblingPosEnum.First)
                        entity.transform.SetAsFirstSibling();
                    else
                        entity.transform.SetAsLastSibling();
                }

                // The default -1 keeps the entity's current layer order; 0 and above are applied.
                if(entityData.SpineOrderInLayer > -1)
                {
                    entity.RendererLayerOrderID = entityData.SpineOrderInLayer;
                }

                // A null DefaultStartPosition falls back to the zone's DefaultStartPoint, and a
                // zero OverrideDirection passes no direction. Example: (0,0) passes null, (-1,0)
                // is passed on.
                entity.SetPosition(entityData.DefaultStartPosition != null ? entityData.DefaultStartPosition : DefaultStartPoint, entityData.OverrideDirection.magnitude > 0 ? entityData.OverrideDirection : default(Vector2?));
                entity.MainMeshRenderer.enabled = true;
                // InitialActive defaults to false, so entities stay inactive unless the entry
                // enables them.
                entity.gameObject.SetActive(entityData.InitialActive);

                // Empty skin or super-state names leave those unchanged.
                if(!string.IsNullOrEmpty(entityData.DefaultSkin))
                {
                    entity.SetCurSkin(entityData.DefaultSkin, true);
                }
                if(!string.IsNullOrEmpty(entityData.DefaultSuperState))
                {
                    entity.SetSuperState(entityData.DefaultSuperState);
                }
                // Passive entries get state None with all three flags false; others start in
                // Character_Idle with all three true.
                if(entityData.IsPassive)
                {
                    entity.SetGlobalState(false, false, false, StateMachineBase.StatesEnum.None);
                }
                else
                {
                    entity.SetGlobalState(true, true, true, StateMachineBase.StatesEnum.Character_Idle);
                }

                if(!string.IsNullOrEmpty(entityData.DefaultSpineAnim))
                {
                    entity.PlaySpineAnim(0, entityData.DefaultSpineAnim, entityData.DefaultSpineAnimIsLooped);
                }

                if(entityData.SetTintColor)
                {
                    entity.CurTintColor = entityData.DefaultTintColor;
                }

                if(entityData.SetAlpha)
                {
                    entity.CurAlpha = entityData.DefaultAlpha;
                }
                    
            }
        }
    }

    /// <summary>
    /// Enables the default virtual camera's framing transposer and makes this zone's camera
    /// settings the live ones.
    /// </summary>
    private void applyCameraSettingsToDefaultCamera()
    {
        Main.Instance.CameraManager.GameCamera.VirtualCamera_Default.FramingTransposer.enabled = true;
        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetLiveCameraSettings(ZoneCameraSettings);
        Main.Instance.CameraManager.GameCamera.CurVirtualCamera_UseSettings(null);
    }

    //CALLBACKS
    private void onInputBlockUpdated(object sender, EventArgs e)
    {
        // The handler does not check whether this zone is active; anchors with
        // OverrideDisableStates keep whatever input state they have.
        foreach(var anchor in AnchorPoints)
        {
            if(!anchor.OverrideDisableStates) anchor.IsInputDisabled = Main.Instance.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.AnchorPoints);
        }
    }

    //CONFIGURATIONS
    [Serializable]
    public class EntitiesSetup
    {
        public EntityManagement_Characters.CharactersNameEnum DefaultMainCharacter = EntityManagement_Characters.CharactersNameEnum.Antonio;
        public EntityConfiguration[] Configs;

        [Serializable]
        public class EntityConfiguration
        {
            public EntityManagement_Characters.CharactersNameEnum CharName;

            public Entity EntityObj;

            /// <summary>
            /// With the defaults an entry starts inactive and non-passive, keeps its layer order,
            /// and gets full alpha applied, while tint is applied only when SetTintColor is on.
            /// </summary>
            public bool  InitialActive = false;
            public bool  IsPassive     = false;

            public string    DefaultSpineAnim;
            public bool      DefaultSpineAnimIsLooped;

            public int       SpineOrderInLayer = -1;

            public GameManagement.SiblingPosEnum         SetSibling;

            public AnchorPoint        DefaultStartPosition;
            public Vector2            OverrideDirection;
            public Transform          OverrideDefaultParent;

            public string             DefaultSkin;
            public string             DefaultSuperState;

            public bool               SetTintColor;
            public Color              DefaultTintColor = new Color(1,1,1,1);

            public bool               SetAlpha = true;
            public float              DefaultAlpha = 1;
        }
    }

    /// <summary>
    /// Returns the first plane of the given type, or null when none matches.
    /// </summary>
    public ZonePlane GetZonePlane(ZonePlane.PlanesTypeEnum planeType)
    {
        foreach(var zp in zonePlanes)
        {
            if(zp.PlaneType == planeType)
            {
                return zp;
            }
        }

        return null;
    }

    public AiWalkableArea GetWalkableArea(int index)
    {
        if(aiWalkableAreas != null && aiWalkableAreas.Length > 0)
        {
            // Indices past the end clamp to the last area. Example: with 3 areas, index 7 returns
            // area 2; with no areas the method returns null.
            if(index >= aiWalkableAreas.Length) index = aiWalkableAreas.Length - 1;
            return aiWalkableAreas[index];
        }
        return null;
    }
}
