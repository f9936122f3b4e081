/*
 * Each frame, sets the object's scale to its Awake scale times a factor that Helpers computes from
 * the game camera and this transform, multiplied by ConstantSize.
 */
using UnityEngine;

public class TransformConstantScaleOnCamera : MonoBehaviour
{
    private Vector3 originalScale;
    
    public float ConstantSize = 0.1f;
    private float scaleForConstantSize = 1;

    void Awake()
    {
        originalScale = transform.localScale;
    }

    void OnEnable()
    {
        // Update reads Main.Instance, so it runs here only once that instance exists.
        if (Main.Instance != null)
        {
            Update();
        }
    }

    void Update()
    {
        // With ConstantSize at zero or below, the last factor is kept, and it starts at 1.
        if (ConstantSize > 0)
        {
            scaleForConstantSize = Helpers.GetCameraConstantScaleSize(Main.Instance.CameraManager.GameCamera.CameraObj,
                transform) * ConstantSize;
        }

        transform.localScale = originalScale * scaleForConstantSize;
    }
}
