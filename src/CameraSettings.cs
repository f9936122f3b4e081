/*
 * Inspector-set camera values that CameraGame copies into its live settings.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour {

#region Data

    #region InspectorData
    public PolygonCollider2D Confines;
    public Color BackgroundColor;
    public float Zoom = 14;
    public float MinZoom = 4;
    public Vector2 ScreenXY = new Vector2(0.5f, 0.9f);
    public float DefaultBlendTime = 2;
    #endregion InspectorData

    #region InGameData
    #endregion InGameData
    #endregion Data

    #region MonoBehaviourMethods
    ///////////////////////////////////////////
    /// INIT
    /// 
    public void Init()
    {
        // Making the confines collider a trigger keeps it from blocking physics; Confines must be
        // assigned.
        Confines.isTrigger = true;
    }
    #endregion MonoBehaviourMethods

    #region OtherMethods
    #endregion OtherMethods
}
