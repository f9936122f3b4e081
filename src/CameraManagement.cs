/*
 * Holds the game camera and numbers derived from its aspect ratio. Init sets up the camera before
 * linking its Camera to the aspect settings, and DoUpdate recomputes the numbers whenever the
 * screen size changes.
 */
using UnityEngine;

[System.Serializable]
public class CameraManagement
{
    #region Data //////////////////////////////////////////

    #region InspectorData

            //////////////////////////////////////////
            /// ASPECT RATIO
            /// 
    public class CameraAspectRatioSettings
    {
        /// <summary>
        /// Each value is recomputed by UpdateAspectRatio and stays 0 until the first call.
        /// </summary>
        public float AspectFactor;
        public float AspectHalfDiagonal;
        public float AspectCenterAngle;

        private Camera linkedCamera;

        public CameraAspectRatioSettings(Camera camera)
        {
            linkedCamera = camera;
        }

        public void UpdateAspectRatio()
        {
            // For an aspect of 2: factor 0.5, half diagonal sqrt(0.25 + 1) = 1.118, centre angle
            // 90 - atan(0.5) = 63.4 degrees, the diagonal's angle from the vertical axis.
            AspectFactor = 1/linkedCamera.aspect;
            float halfAspect = 0.5f * linkedCamera.aspect;
            AspectHalfDiagonal = Mathf.Sqrt(0.25f + halfAspect * halfAspect);
            AspectCenterAngle = 90 - Mathf.Atan(0.5f / halfAspect)* Mathf.Rad2Deg;
        }
    }

    public CameraGame GameCamera;

    #endregion InspectorData

    #region InGameData

    [System.NonSerialized]
    public CameraAspectRatioSettings CurAspectRatioSettings;

    #endregion InGameData

    #endregion Data //////////////////////////////////////////

    #region MonoBehaviourMethods
    ///////////////////////////////////////////
    /// INIT
    /// 
    public void Init()
    {
        GameCamera.Init();

        // Repeated Init calls keep the existing settings.
        if (CurAspectRatioSettings == null)
        {
            CurAspectRatioSettings = new CameraAspectRatioSettings(GameCamera.CameraObj);
        }
    }
    ///////////////////////////////////////////////
    /// UPDATE
    /// 
    public void DoUpdate()
    {
        // screenCurrentSize starts at zero, so the first call always computes the numbers. Init
        // must have run first.
        if (Screen.width != screenCurrentSize.x || Screen.height != screenCurrentSize.y)
        {
            UpdateCameraAspectRatio();
        }

        screenCurrentSize.x = Screen.width;
        screenCurrentSize.y = Screen.height;
    }
    #endregion MonoBehaviourMethods


    #region OtherMethods

    //////////////////////////////////////////
    /// ASPECT RATIO
    /// 
    private Vector2 screenCurrentSize;

    public void UpdateCameraAspectRatio()
    {        
        CurAspectRatioSettings.UpdateAspectRatio();
    }
    #endregion
}
