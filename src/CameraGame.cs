/*
 * Drives the main game camera through Cinemachine. It keeps one set of live settings (confines,
 * background colour, zoom, screen framing, blend time) and applies them to the virtual camera the
 * brain activates. The static priority methods write wanted priorities and blend times on the
 * registered GameVirtualCameras. VirtualCamera_UpdateLiveCamera turns these into real priorities
 * and live settings; the brain then activates the winner, and that activation applies the settings
 * again. Following the main character goes through VirtualCameraFollowBlending. Each frame the
 * zoom is applied with an optional multiplier, and a fixed aspect ratio is kept by letterboxing or
 * pillarboxing the viewport.
 */
using UnityEngine;
using Cinemachine;
using System;

public class CameraGame : MonoBehaviour
{

#region Data

	#region InspectorData
    /// <summary>
    /// Copy of a CameraSettings' values that the camera actually uses. BlendTime is not taken from
    /// the source; VirtualCamera_SetLiveCameraSettings sets it.
    /// </summary>
    [Serializable]
    public class LiveCameraSettings
    {
        public PolygonCollider2D Confines;
        public Color BackgroundColor;
        public float Zoom;
        public float MinZoom;
        public Vector2 ScreenXY;
        public float BlendTime;

        public LiveCameraSettings(CameraSettings cameraSettings)
        {
            // Settings with no confines of their own borrow the confines of the current zone's
            // camera settings, so those must exist when this runs.
            Confines = (cameraSettings.Confines!=null) ? cameraSettings.Confines : Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.ZoneCameraSettings.Confines;
            // GetComponentInParent also checks the settings' own object. When the settings sit on
            // or under a GameVirtualCamera, their object is moved one level up the hierarchy.
            if (cameraSettings.GetComponentInParent<GameVirtualCamera>() != null)
            {
                cameraSettings.transform.parent = cameraSettings.transform.parent.parent;
            }
            BackgroundColor = cameraSettings.BackgroundColor;
            Zoom = cameraSettings.Zoom;
            MinZoom = cameraSettings.MinZoom;
            ScreenXY = cameraSettings.ScreenXY;            
        }
    }


    /// <summary>
    /// Set by Init from this object's Camera component and not saved with the scene.
    /// </summary>
    [NonSerialized]
    public Camera CameraObj;


    /// <summary>
    /// Tag that marks default virtual cameras. The static priority methods give tagged cameras
    /// priority 0 as a fallback instead of -1.
    /// </summary>
    public const string Tag_VirtualCameraDefault = "VCamDefault";
    
    private FadeCamera fadeCamera;
    private CinemachineBrain cinemachineBrain;
    
    public GameVirtualCamera VirtualCamera_Default;

    public VirtualCameraFollowBlending VirtualCameraFollowBlender;
    /// <summary>
    /// Target width-to-height ratio forced on the camera. Update redoes the viewport when
    /// camera.aspect differs from it or the screen size changes.
    /// </summary>
    private const float fixedAspectRatio = 1.7777778f;
    
    public CameraEffectsManagement cameraEffectsManager; 
    #endregion InspectorData

    #region InGameData
    /// <summary>
    /// Camera that requests marked Current go to. It starts as VirtualCamera_Default and is
    /// replaced on each brain activation.
    /// </summary>
    private GameVirtualCamera curVirtualCamera;
    /// <summary>
    /// Transposer of the last activated camera, which Update reads every frame to apply zoom. It
    /// stays null until the brain first activates a camera.
    /// </summary>
    private CinemachineFramingTransposer curFramingTransposer;
    
    /// <summary>
    /// Live settings for the current camera. Update and TeleportToFollowPosition read Zoom and
    /// MinZoom from it.
    /// </summary>
    public LiveCameraSettings CurCamSettings;

    /// <summary>
    /// Screen size at the last viewport update, compared in Update to detect a resize.
    /// </summary>
    private int curScreenWidth;
    private int curScreenHeight;
    #endregion InGameData
#endregion Data

#region MonoBehaviourMethods
    ///////////////////////////////////////////
    /// INIT
    /// 
    public void Init()
    {
        //MAIN CAMERA
        CameraObj = GetComponent<Camera>();
        fadeCamera = GetComponent<FadeCamera>();
        cinemachineBrain = GetComponent<CinemachineBrain>();
        // The brain raises this event when a virtual camera goes live, which is how activated
        // cameras get their settings applied.
        cinemachineBrain.m_CameraActivatedEvent.AddListener(onVirtualCameraActivated);
        cameraEffectsManager = GetComponent<CameraEffectsManagement>();
        if (fadeCamera != null)
        {
            fadeCamera.Init();
        }

        // The camera follows the main character when it changes and snaps when it teleports.
        Main.Instance.GameManager.EntityManager.Characters.AddListener_CurMainCharacterChanged(onMainCharacterChanged);
        Main.Instance.GameManager.EntityManager.Characters.AddListener_CurMainCharacterTeleported(onMainCharacterTeleported);

        // Until the brain reports an activation, requests for the current camera go to the default
        // camera.
        curVirtualCamera = VirtualCamera_Default;
    }

    ///////////////////////////////////////////
    /// START
    /// 
    void Start()
    {
        // Does nothing while CameraObj is unset, so it relies on Init having run first.
        updateCamerasAspectRatio();
    }

    ///////////////////////////////////////////
    /// RESET
    /// 
    public void DoReset()
    {
        // Puts the follow blender's dummy target back under the blender and drops any pending fade
        // callback.
        VirtualCameraFollowBlender.DoReset();
        fadeCamera.DoReset();
    }
#endregion MonoBehaviourMethods
    
#region OtherMethods
    
    /// <summary>
    /// The activated camera becomes current and its transposer is cached for Update's zoom. Passing
    /// the camera on makes its own CameraSettings, if it has any, the live settings with its wanted
    /// blend time. Every Cinemachine camera that goes live is expected to carry a
    /// GameVirtualCamera.
    /// </summary>
    private void onVirtualCameraActivated(ICinemachineCamera cur, ICinemachineCamera prev)
    {
        curVirtualCamera = cur.VirtualCameraGameObject.GetComponent<GameVirtualCamera>();
        curFramingTransposer = curVirtualCamera.FramingTransposer;
        CurVirtualCamera_UseSettings(curVirtualCamera);
    }

    public void VirtualCamera_SetLiveCameraSettings(CameraSettings cameraSettings, float blendTime = 0)
    {
        // Null settings leave the previous live settings in place, so a camera without its own
        // CameraSettings keeps whatever was live before.
        if (cameraSettings != null)
        {
            CurCamSettings = new LiveCameraSettings(cameraSettings);
            // A blend time of 0 later makes CurVirtualCamera_UseSettings snap instead of blend.
            CurCamSettings.BlendTime = blendTime;
        }
    }

    /// <summary>
    /// The camera is resolved from the enum. A null collider leaves the current confines unchanged.
    /// </summary>
    public void VirtualCamera_SetConfines(VirtualCameraTypeEnum camType, PolygonCollider2D polygonCollider)
    {
        virtualCamera_SetConfines(VirtualCamera_Get(camType), polygonCollider);
    }

    public void VirtualCamera_SetConfines(GameVirtualCamera virtualCamera, PolygonCollider2D polygonCollider)
    {
        virtualCamera_SetConfines(virtualCamera, polygonCollider);
    }
    

    /// <summary>
    /// None and Current both resolve to the current camera in VirtualCamera_Get.
    /// </summary>
    public enum VirtualCameraTypeEnum
    {
        None,
        Current,
        Default
    }

    /// <summary>
    /// A camera that carries its own settings stores them as the live settings, with its wanted
    /// blend time; otherwise, or with no argument, the stored live settings apply. CurCamSettings
    /// must already be set, because it is read without a null check.
    /// </summary>
    public void CurVirtualCamera_UseSettings(GameVirtualCamera passedVirtualCamera = null)
    {

        GameVirtualCamera vCamToApply = (passedVirtualCamera != null) ? passedVirtualCamera : curVirtualCamera;

        CameraSettings camSettings = null;
        if (passedVirtualCamera != null)
        {
            camSettings = passedVirtualCamera.GetSettings();
            VirtualCamera_SetLiveCameraSettings(camSettings, passedVirtualCamera.WantedBlendTime);
        }
        LiveCameraSettings curSettings = CurCamSettings;

        virtualCamera_SetConfines(vCamToApply, curSettings.Confines);
        CameraObj.backgroundColor = curSettings.BackgroundColor;
        // Any leftover zoom multiplier is dropped, so the new zoom starts unscaled.
        _modifier_ZoomMultiplier = 1;

        // This is the transposer cached at the last activation.
        if (curFramingTransposer != null)
        {
            curFramingTransposer.m_ScreenX = curSettings.ScreenXY.x;
            curFramingTransposer.m_ScreenY = curSettings.ScreenXY.y;
        }

        // A blend time of 0 snaps the camera onto its follow target at the new zoom. Otherwise
        // only the zoom is set and the brain's blend carries the move.
        if (curSettings.BlendTime == 0)
        {
            TeleportToFollowPosition(vCamToApply);
        }
        else
        {
            if (curFramingTransposer != null)
            {
                curFramingTransposer.m_CameraDistance = curSettings.Zoom;
            }
        }
    }

    public GameVirtualCamera VirtualCamera_Get(VirtualCameraTypeEnum camType)
    {
        switch (camType)
        {
            case VirtualCameraTypeEnum.None:
                return curVirtualCamera;
            case VirtualCameraTypeEnum.Current:
                return curVirtualCamera;
            case VirtualCameraTypeEnum.Default:
                return VirtualCamera_Default;
        }

        // Values outside the enum also fall back to the current camera.
        return curVirtualCamera;
    }

    /// <summary>
    /// Jumps a camera to its target without damping. Does nothing when the camera has no Follow
    /// target or no framing transposer.
    /// </summary>
    public void TeleportToFollowPosition(GameVirtualCamera vCam, bool teleportFollowBlender = false)
    {
        if (vCam.VirtualCamera.Follow != null)
        {
            CinemachineFramingTransposer framingTransposerComponent = vCam.FramingTransposer;
            if (framingTransposerComponent != null)
            {
                // The z part of the delta is the change of camera distance, not of position: with
                // a distance of 20 and a live zoom of 14, z is 6.
                Vector3 vcamDelta = vCam.VirtualCamera.Follow.position - vCam.transform.position;
                vcamDelta.z = framingTransposerComponent.m_CameraDistance - CurCamSettings.Zoom;
                framingTransposerComponent.m_CameraDistance = CurCamSettings.Zoom;
                // OnTargetObjectWarped tells Cinemachine the target jumped by this delta, so
                // damping does not smooth the jump. Clearing PreviousStateIsValid makes the next
                // update start fresh.
                vCam.VirtualCamera.OnTargetObjectWarped(vCam.VirtualCamera.Follow, vcamDelta);
                vCam.VirtualCamera.PreviousStateIsValid = false;
                Debug.Log("CAMERA " + vCam + " TELEPORT DELTA: " + vcamDelta);
                // With teleportFollowBlender set, the blender's dummy target also jumps onto the
                // real target.
                if (teleportFollowBlender)
                {
                    VirtualCameraFollowBlender.TeleportToTarget();
                }
            }
        }
    }

    public void VirtualCamera_SetFollowObject(GameVirtualCamera vCam, Transform followTransform, float blendTime = 0)
    {
        // The transposer's X damping is passed to the blender. Without a transposer an error is
        // logged, but the follow target is still set, with damping 0.
        CinemachineFramingTransposer framingTransposerComponent = vCam.FramingTransposer;
        if (framingTransposerComponent == null)
        {
            Debug.LogError("No VirtualCamera FramingTransposer attached");
        }
        VirtualCameraFollowBlender.SetFollowTarget(vCam.VirtualCamera, followTransform, (framingTransposerComponent) ? framingTransposerComponent.m_XDamping : 0, blendTime);
    }

    public void VirtualCamera_SetFollowObject(VirtualCameraTypeEnum camType, Transform followTransform, float blendTime = 0)
    {
        VirtualCamera_SetFollowObject(VirtualCamera_Get(camType), followTransform, blendTime);
    }

    private void virtualCamera_SetConfines(GameVirtualCamera vCam, PolygonCollider2D confines2D)
    {
        // The confiner is looked up on every call. A camera without one, or a null shape, keeps
        // its existing bounds.
        CinemachineConfiner confiner = vCam.VirtualCamera.VirtualCameraGameObject.GetComponent<CinemachineConfiner>();
        if (confiner != null && confines2D != null)
        {
            confiner.m_BoundingShape2D = confines2D;
            // The confiner caches data built from the old shape; invalidating the cache makes it
            // rebuild from the new one.
            confiner.InvalidatePathCache();
        }
    }
    
    private void onMainCharacterChanged(object sender, EntityManagement_Characters.EventArgs_MainCharChanged e)
    {
        VirtualCamera_SetFollowObject(VirtualCameraTypeEnum.Current, Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.transform, e.BlendTime);
        // A blend time of zero or less snaps the camera once the follow target has changed.
        if (e.BlendTime <= 0)
        {
            TeleportToFollowPosition(VirtualCamera_Get(VirtualCameraTypeEnum.Current));
        }
    }

    private void onMainCharacterTeleported(object sender, EntityManagement_Characters.EventArgs_MainCharChanged e)
    {
        // teleportFollowBlender stays false, so only the camera jumps and the dummy target is not
        // moved here.
        TeleportToFollowPosition(VirtualCamera_Get(VirtualCameraTypeEnum.Current));
    }

    public void SetCinemachineBlendTimeWithOtherCameras(float time)
    {
        //im not sure why, but i have to disable and re-enable the brain or it won't work setting this value
        cinemachineBrain.enabled = false;
        // The brain uses this default blend when switching between virtual cameras.
        // VirtualCamera_UpdateLiveCamera sets it to the live camera's wanted blend time.
        cinemachineBrain.m_DefaultBlend.m_Time = time;
        cinemachineBrain.enabled = true;
    }


    /// 
    /// MODIFIERS
    /// 
    ///

    private float _modifier_ZoomMultiplier = 1;
    /// <summary>
    /// Scales the live zoom for one physics step only. FixedUpdate resets it to 1, so a caller must
    /// set it again each step; CurVirtualCamera_UseSettings also resets it.
    /// </summary>
    public float Modifier_ZoomMultiplier
    {
        get
        {
            return _modifier_ZoomMultiplier;
        }

        set
        {
            _modifier_ZoomMultiplier = value;
        }
    }

    private void Update()
    {
        if (curFramingTransposer != null)
        {
            // A multiplier of 1 uses Zoom unchanged; any other result is clamped between MinZoom
            // and 100. With Zoom 14, MinZoom 4 and a multiplier of 0.2, the 2.8 is raised to 4.
            curFramingTransposer.m_CameraDistance = (_modifier_ZoomMultiplier != 1) ? Mathf.Clamp(CurCamSettings.Zoom * _modifier_ZoomMultiplier, CurCamSettings.MinZoom, 100) : CurCamSettings.Zoom;
        }

        // updateAspectRatio sets camera.aspect to the fixed ratio, so this fires again only when
        // something else changes the aspect or the screen is resized.
        if (CameraObj.aspect != fixedAspectRatio || curScreenWidth != Screen.width || curScreenHeight != Screen.height)
        {
            updateCamerasAspectRatio();
        }
    }

    private void FixedUpdate()
    {
        _modifier_ZoomMultiplier = 1;
    }
    #endregion OtherMethods

    #region STATIC
    /// <summary>
    /// A null camera applies the change to the confiner of every registered virtual camera;
    /// otherwise only the given camera's confiner changes.
    /// </summary>
    public static void VirtualCamera_SetConfinesActiveStatus(GameVirtualCamera virtualCamera, bool active)
    {
        //UTILITY METHOD, not efficient at all
        if (virtualCamera == null)
        {
            for (int i = 0; i < CinemachineCore.Instance.VirtualCameraCount; i++)
            {
                CinemachineConfiner confiner = CinemachineCore.Instance.GetVirtualCamera(i).GetComponent<CinemachineConfiner>();
                if (confiner != null)
                {
                    confiner.enabled = active;
                }
            }
        }
        else
        {
            CinemachineConfiner confiner = virtualCamera.GetComponent<CinemachineConfiner>();
            if (confiner != null)
            {
                confiner.enabled = active;
            }
        }
    }

    
    /// <summary>
    /// Only records wants: default-tagged cameras get priority 1 and the blend time, all others -1,
    /// and VirtualCamera_UpdateLiveCamera applies them. Every registered virtual camera must carry
    /// a GameVirtualCamera.
    /// </summary>
    public static void VirtualCamera_GivePriorityToDefault(float blendTime)
    {
        for (int i = 0; i < CinemachineCore.Instance.VirtualCameraCount; i++)
        {
            GameVirtualCamera vCam = CinemachineCore.Instance.GetVirtualCamera(i).GetComponent<GameVirtualCamera>();
            if (vCam.CompareTag(CameraGame.Tag_VirtualCameraDefault))
            {
                vCam.WantedPriority = 1;
                vCam.WantedBlendTime = blendTime;
            }
            else
            {
                vCam.WantedPriority = -1;
            }
        }
    }

    /// <summary>
    /// The chosen camera gets 1 and the blend time, default-tagged cameras 0 so they remain the
    /// next choice, and the rest -1.
    /// </summary>
    public static void VirtualCamera_GivePriorityToCutScene(GameVirtualCamera virtualCamera, float blendTime)
    {
        for (int i = 0; i < CinemachineCore.Instance.VirtualCameraCount; i++)
        {
            GameVirtualCamera vCam = CinemachineCore.Instance.GetVirtualCamera(i).GetComponent<GameVirtualCamera>();
            if (vCam == virtualCamera)
            {
                vCam.WantedPriority = 1;
                vCam.WantedBlendTime = blendTime;
            }
            else
            {
                vCam.WantedPriority = (vCam.CompareTag(CameraGame.Tag_VirtualCameraDefault)) ? 0 : -1;
            }
        }
    }

    /// <summary>
    /// Picks the camera that wants priority 1, the last one found if several do, and does nothing
    /// if none does.
    /// </summary>
    public static void VirtualCamera_UpdateLiveCamera()
    {
        GameVirtualCamera liveCamera = null;
        for (int i = 0; i < CinemachineCore.Instance.VirtualCameraCount; i++)
        {
            GameVirtualCamera vCam = CinemachineCore.Instance.GetVirtualCamera(i).GetComponent<GameVirtualCamera>();
            if (vCam.WantedPriority == 1)
            {
                liveCamera = vCam;
            }
        }

        if (liveCamera != null)
        {
            CinemachineFramingTransposer framingTransposerComponent = null;
            // Outside play mode only the real priorities are set. Transposers, the brain blend and
            // the live settings change only while playing.
            if (Application.isPlaying)
            {
                framingTransposerComponent = liveCamera.FramingTransposer;
                if (framingTransposerComponent != null)
                {
                    framingTransposerComponent.enabled = true;
                }
                Main.Instance.CameraManager.GameCamera.SetCinemachineBlendTimeWithOtherCameras(liveCamera.WantedBlendTime);
                //////////////////////////////////////////////////////
                /// De momento, las camaras por mapa tienen siempre los ajustes de la zona
                /// Si queremos siempre settings por cada camara tendremos que poner aqui un
                /// dummy camsetting
                /// 
                if (liveCamera.CompareTag(Tag_VirtualCameraDefault))
                {
                    Main.Instance.CameraManager.GameCamera.VirtualCamera_SetLiveCameraSettings(Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.ZoneCameraSettings, liveCamera.WantedBlendTime);
                }
                else
                {
                    Main.Instance.CameraManager.GameCamera.VirtualCamera_SetLiveCameraSettings(liveCamera.GetSettings(), liveCamera.WantedBlendTime);
                }
            }
            // The live camera gets priority 1, default-tagged cameras 0 and the rest -1. The brain
            // activates the highest, and its activation event applies the settings.
            liveCamera.VirtualCamera.Priority = 1;

            for (int i = 0; i < CinemachineCore.Instance.VirtualCameraCount; i++)
            {
                GameVirtualCamera vCam = CinemachineCore.Instance.GetVirtualCamera(i).GetComponent<GameVirtualCamera>();
                if (vCam != liveCamera)
                {
                    if (vCam.CompareTag(Tag_VirtualCameraDefault))
                    {
                        vCam.VirtualCamera.Priority = 0;
                    }
                    else
                    {
                        vCam.VirtualCamera.Priority = -1;
                    }

                    if (Application.isPlaying)
                    {
                        framingTransposerComponent = vCam.FramingTransposer;
                        if (framingTransposerComponent != null)
                        {
                            framingTransposerComponent.enabled = false;
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region FADING
    public void FadeSet(float value)
    {
        fadeCamera.FadeSet(value);
    }
    public void FadeIn(float duration, EventHandler callback)
    {
        fadeCamera.FadeIn(duration, callback);
    }

    public void FadeOut(float duration, EventHandler callback)
    {
        fadeCamera.FadeOut(duration, callback);
    }

    public bool IsFading()
    {
        // True while a fade in or out runs; the direction is cleared when a fade completes.
        return fadeCamera.CurDirection != FadeCamera.DirectionEnum.None;
    }
    #endregion FADING

    #region UTILS
    /// <summary>
    /// Source .https://wiki.unity3d.com/index.php?title=MaintainingAspectWithGUILayout
    /// </summary>
    private void updateCamerasAspectRatio()
    {
        // Stores the screen size for Update's resize check, fits the viewport, then renders once
        // and clears the screen to black.
        if (CameraObj != null)
        {
            curScreenWidth = Screen.width;
            curScreenHeight = Screen.height;

            updateAspectRatio(CameraObj, fixedAspectRatio);

            CameraObj.Render();
            GL.Clear(true, true, Color.black);
        }
    }

    /// <summary>
    /// Fits a full-screen viewport rectangle to the target ratio and returns the resulting aspect,
    /// or 0 for a null camera.
    /// </summary>
    public float updateAspectRatio(Camera camera, float targetAspect)
    {
        if (camera == null)
        {
            return 0;
        }
        float windowaspect = 0;
        float scaleheight = 0;
        Rect rect = camera.rect;

        bool invertHeight = false;
        // set the camera's position and size
        rect = new Rect();
        rect.xMin = 0;
        rect.xMax = 1;
        rect.yMin = 0;
        rect.yMax = 1;

        // determine the game window's current aspect ratio
        windowaspect = (float)Screen.width / (float)Screen.height;

        // current viewport height should be scaled by this amount
        scaleheight = windowaspect / targetAspect;

        // if scaled height is less than current height, add letterbox
        if (scaleheight < 1.0f)
        {
            //default full screen widtth
            rect.height *= scaleheight;
            // invert it for entities where they render in upper-left corner, not lower-left.
            if (invertHeight)
            {
                rect.y = 1.0f - rect.height;
            }
            else
            {
                // Letterbox example: a 1600x1200 screen has ratio 1.333, so scaleheight is 1.333 /
                // 1.778 = 0.75. The viewport becomes 0.75 high and is centred at y 0.125.
                rect.y = (1.0f - rect.height) * 0.5f;
            }
        }
        else // add pillarbox
        {
            if (invertHeight)
            {
                rect.width *= 1.0f / scaleheight;
            }
            else
            {
                float scaleWidthValue = rect.width;
                rect.width *= 1.0f / scaleheight;
                // Pillarbox example: a 2560x1080 screen has ratio 2.370, so scaleheight is 1.333.
                // The width becomes 0.75 and x is (1 - 0.75) / 2 = 0.125.
                rect.x = (scaleWidthValue - rect.width) * 0.5f;
            }
        }
        camera.aspect = targetAspect;
        camera.rect = rect;
        return camera.aspect;
    }
    #endregion
}
