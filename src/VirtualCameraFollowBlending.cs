/*
 * Makes a virtual camera follow a dummy transform instead of the real target, so a change of
 * target can be blended. On each switch the dummy starts where the camera was looking, becomes a
 * child of the new target and is lerped toward it over the blend time. The camera's noise is muted
 * on the switch and faded back in.
 */
using Cinemachine;
using UnityEngine;

public class VirtualCameraFollowBlending : MonoBehaviour
{
    CinemachineVirtualCamera virtualCamera;
    public Transform DummyTarget;
    Transform officialTarget;
    Transform oldTarget;

    /// <summary>
    /// Noise component of the current camera; it is muted on each switch and eased back to full
    /// gain in Update.
    /// </summary>
    CinemachineBasicMultiChannelPerlin curVcamNoiseComponent;

    /// <summary>
    /// Negative until a follow target is set; Update only blends while it is positive.
    /// </summary>
    float lerpDuration = -1f;
    float startTime = -1f;

    public void DoReset()
    {
        // Detaches the dummy from the last target by putting it back under this object.
        DummyTarget.transform.parent = this.transform;
    }

    void Update()
    {
        if (officialTarget != null && lerpDuration > 0)
        {
            // Each frame moves the dummy a fraction elapsed/lerpDuration of the remaining gap, so
            // a 1 s blend closes half the gap at 0.5 s. After the window the dummy stops moving on
            // its own but stays a child of the target.
            if (Time.time - startTime <= lerpDuration)
            {
                float currentTime = Time.time - startTime;
                float timeFactor = currentTime / lerpDuration;
                DummyTarget.transform.position = Vector3.Lerp(DummyTarget.transform.position, officialTarget.transform.position, timeFactor);
            }
        }


        if (curVcamNoiseComponent != null && curVcamNoiseComponent.m_AmplitudeGain < 1)
        {
            // Eases gain toward 1 by a fraction deltaTime of the remaining gap each frame.
            curVcamNoiseComponent.m_AmplitudeGain = Mathf.Lerp(curVcamNoiseComponent.m_AmplitudeGain, 1, Time.deltaTime);
        }
    }

    public void TeleportToTarget()
    {
        // officialTarget must already have been set by SetFollowTarget.
        DummyTarget.transform.position = officialTarget.transform.position;
    }

    public void SetFollowTarget(CinemachineVirtualCamera vCam, Transform newTarget, float camBaseDamp, float blendTime = 0)
    {
        if (vCam != null)
        {
            Debug.Log("SetFollowTarget: " + newTarget + "  blend: " + blendTime);
            curVcamNoiseComponent = vCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            CinemachineVirtualCamera prevVCam = virtualCamera;
            virtualCamera = vCam;
            // Repeating the same target on the same camera only refreshes the noise component.
            if (newTarget != officialTarget || vCam != prevVCam)
            {
                officialTarget = newTarget;
                
                lerpDuration = blendTime;

                CinemachineFramingTransposer framingTransposerComponent = vCam.GetCinemachineComponent<CinemachineFramingTransposer>();

                // A camera's noise component, where it has one, is muted so that shake does not add
                // to the switch.
                if (curVcamNoiseComponent != null)
                    curVcamNoiseComponent.m_AmplitudeGain = 0;

                // The blend starts where the camera currently looks. That is its old Follow target
                // or, with none, the world point at the transposer's screen position and camera
                // distance, with the viewport y flipped.
                DummyTarget.transform.position = (vCam.Follow != null) ?
                                                    vCam.Follow.position :
                                                    Main.Instance.CameraManager.GameCamera.CameraObj.ViewportToWorldPoint(new Vector3(framingTransposerComponent.m_ScreenX, 1 - framingTransposerComponent.m_ScreenY, framingTransposerComponent.m_CameraDistance));

                if (lerpDuration <= 0)
                {
                    DummyTarget.transform.position = officialTarget.transform.position;
                }

                // worldPositionStays keeps the dummy in place while it starts moving with the
                // target, so only the remaining gap is blended.
                DummyTarget.SetParent(officialTarget, true);
                vCam.Follow = DummyTarget;
                startTime = Time.time;
            }
        }
    }
}
