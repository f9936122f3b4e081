using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Allows an Overlay Rect Transform to be updated with a parent canvas set to Constant Pixel Size.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class OverlayRectAspectRatioFixer : MonoBehaviour
{
    Canvas canvas;
    RectTransform canvasRectTransform;
    RectTransform rect;

    public Camera Cam;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        canvasRectTransform = canvas.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Only a ScreenSpaceOverlay canvas is resized. The negative sizeDelta shrinks the rect by the
    /// share of the screen outside the camera viewport, for example half its width when
    /// Cam.rect.width is 0.5.
    /// </summary>
    void Update()
    {
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            rect.sizeDelta = new Vector2(canvasRectTransform.rect.width * -(1 - Cam.rect.width), canvasRectTransform.rect.height * -(1 - Cam.rect.height));
        }
    }
}
