/*
 * Wraps a Cinemachine virtual camera. It holds the wanted priority and blend time set by
 * CameraGame's static methods, the CameraSettings found on the camera or its children, and cached
 * access to its virtual camera and framing transposer.
 */
using UnityEngine;
using Cinemachine;

[RequireComponent(typeof(Cinemachine.CinemachineVirtualCamera))]
public class GameVirtualCamera : MonoBehaviour
{

    #region Data
    #region InspectorData
    #endregion InspectorData

    #region InGameData
    private bool initialized = false;
    [System.NonSerialized]
    private CameraSettings[] settings = null;

    [System.NonSerialized]
    public int WantedPriority = 0;

    [System.NonSerialized]
    public float WantedBlendTime = 0;


    #endregion InGameData
    #endregion Data

    public void Init()
    {
        // The camera starts out inactive until VirtualCamera_UpdateLiveCamera gives it a higher
        // priority.
        VirtualCamera.Priority = -1;

        acquireSettings();

        initialized = true;
    }

    
    private void acquireSettings()
    {
        // Includes inactive children and this object itself.
        settings = GetComponentsInChildren<CameraSettings>(true);
    }

    private CinemachineFramingTransposer _framingTransposer;
    public CinemachineFramingTransposer FramingTransposer
    {
        get
        {
            if (_framingTransposer == null)
            {
                // Looked up once and cached; a null result is looked up again on the next access.
                _framingTransposer = VirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
            }
            return _framingTransposer;
        }
    }

    private CinemachineVirtualCamera _virtualCamera;
    public CinemachineVirtualCamera VirtualCamera
    {
        get
        {
            if (_virtualCamera == null)
            {
                _virtualCamera = GetComponent<CinemachineVirtualCamera>();
            }
            return _virtualCamera;
        }
    }

    /// <summary>
    /// Index 0 is the first settings found, and an index past the end returns null. Before Init,
    /// the settings are gathered again on every call.
    /// </summary>
    public CameraSettings GetSettings(int index = 0)
    {
        if (!initialized)
        {
            acquireSettings();
        }
        if (index < settings.Length)
        {
            return settings[index];
        }
        else
        {
            return null;
        }
    }


}
