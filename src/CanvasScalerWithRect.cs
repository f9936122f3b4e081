using UnityEngine;

/// <summary>
/// Sits on a canvas and names the camera whose view rect the canvas is meant for.
/// CanvasScreenSpaceCameraFix fills RenderCamera with the canvas camera when it is empty.
/// </summary>
[ExecuteInEditMode]
public class CanvasScalerWithRect : MonoBehaviour
{
	public Camera RenderCamera;
}
