/*
 * Drives the colour of the Img_Fade image: SetBgColor changes its RGB and, when asked, its alpha,
 * while SetAlpha changes only the alpha. The image is disabled whenever alpha is at or below 0.01,
 * both in SetAlpha and again every LateUpdate, so alpha set elsewhere also shows or hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraEffectsManagement : MonoBehaviour
{
    public RawImage Img_Fade;

    public Color curColor { get; private set; }

    private void Awake()
    {
        init();
    }

    private void init()
    {
    }

    public void SetBgColor(Color color, bool modifyAlpha = false)
    {
        curColor = color;
        if (Img_Fade != null)
        {
            if (modifyAlpha)
            {
                Img_Fade.color = new Color(color.r, color.g, color.b, color.a);
            }
            else
            {
                Img_Fade.color = new Color(color.r, color.g, color.b, Img_Fade.color.a);
            }
        }
    }

    public void SetAlpha(float a)
    {
        if (Img_Fade != null)
        {
            Img_Fade.color = new Color(Img_Fade.color.r, Img_Fade.color.g, Img_Fade.color.b, a);
            Img_Fade.enabled = Img_Fade.color.a > 0.01f;
        }
    }

    public float GetAlpha()
    {
        if (Img_Fade != null)
        {
            return Img_Fade.color.a;
        }

        // Without an image the alpha reads as 0.
        return 0;
    }

    public void SetLift(float val)
    {
    }

    private void LateUpdate()
    {
        if (Img_Fade != null)
        {
            Img_Fade.enabled = Img_Fade.color.a > 0.01f;
        }
    }
}
