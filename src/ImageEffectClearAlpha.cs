/*
 * Copies each rendered camera image to its destination through the assigned material, in edit mode
 * as well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ImageEffectClearAlpha : MonoBehaviour
{
    public Material mat;
    
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit (source, destination, mat);
    }
}
