/*
 * Keeps a canvas supplied with a camera, in edit mode too. Each frame a canvas without one gets
 * Camera.main, and a CanvasScalerWithRect without a render camera gets the canvas's camera.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CanvasScreenSpaceCameraFix : MonoBehaviour
{
    private Canvas canvas;
    private CanvasScalerWithRect canvasScalerWithRect;

    void OnEnable()
    {
        getComponents();
    }

    private void getComponents()
    {
        canvas = GetComponent<Canvas>();
        canvasScalerWithRect = GetComponent<CanvasScalerWithRect>();
    }

    void Update()
    {
        if (canvas.worldCamera == null)
        {
            canvas.worldCamera = Camera.main;
        }
        if (canvasScalerWithRect != null && canvasScalerWithRect.RenderCamera == null)
        {
            canvasScalerWithRect.RenderCamera = canvas.worldCamera;
        }
    }
}
