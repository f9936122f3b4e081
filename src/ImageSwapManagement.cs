/*
 * Crossfades between two stacked images. SetImage loads the sprite into the idle image, sets it
 * transparent and sets the shown one opaque. Update then moves alpha by one unit per second, so a
 * fade takes about one second, or roughly 60 frames at 60 fps. When the fade finishes, only the
 * target stays enabled and becomes current.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSwapManagement : MonoBehaviour {
    public UnityEngine.UI.Image Img0, Img1;

    private int curImgIndex;
    private Sprite prevSprite;
    private int transitioningToIndex = -1;

    public void SetImage(Sprite sprite) {
        Img0.enabled = true;
        Img1.enabled = true;
        // curImgIndex changes only when a fade finishes, so calling again mid-fade reloads the
        // same idle image and snaps both alphas back to their start.
        if (curImgIndex == 0) {
            Img1.sprite = sprite;
            Img1.color = new Color(1, 1, 1, 0);
            Img0.color = new Color(1, 1, 1, 1);
            transitioningToIndex = 1;
        } else {
            Img0.sprite = sprite;
            Img0.color = new Color(1, 1, 1, 0);
            Img1.color = new Color(1, 1, 1, 1);
            transitioningToIndex = 0;
        }
        
    }

    private void Update() {
        if (transitioningToIndex > -1) {
            Img0.color = new Color(Img0.color.r, Img0.color.g, Img0.color.b, Img0.color.a + (transitioningToIndex == 0 ? 1f : -1f) * Time.deltaTime);
            Img1.color = new Color(Img1.color.r, Img1.color.g, Img1.color.b, Img1.color.a + (transitioningToIndex == 1 ? 1f : -1f) * Time.deltaTime);
            // The fade is done once the target is fully opaque and the other image is fully
            // transparent.
            if ((transitioningToIndex == 0 && Img0.color.a >= 1 && Img1.color.a <= 0) ||
                (transitioningToIndex == 1 && Img0.color.a <= 0 && Img1.color.a >= 1)) {

                Img0.enabled = transitioningToIndex == 0;
                Img1.enabled = transitioningToIndex == 1;

                curImgIndex = transitioningToIndex;
                transitioningToIndex = -1;
            }
        }
    }
}
