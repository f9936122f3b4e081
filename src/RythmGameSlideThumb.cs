/*
 * One thumbnail in the act page's slide grid; it shows either the slide image or a lock image, and
 * on click passes its slide index to the owning page.
 */
using UnityEngine;
using UnityEngine.UI;
public class RythmGameSlideThumb : MonoBehaviour
{
    public Button Btn;
    public RawImage Img;
    public RawImage Img_Lock;
    public int ActIndex;
    int index;
    bool _locked;

    GuiPanel_MainMenu_PageAtti linkedPageAtti;

    bool isLocked;

    public void Init(GuiPanel_MainMenu_PageAtti pageAtti, int actIndex, int index, Sprite sprite, bool locked)
    {
        linkedPageAtti = pageAtti;
        Img.texture = sprite.texture;
        this.index = index;

        ActIndex = actIndex;

        Img.enabled = !locked;
        Img_Lock.enabled = locked;
        _locked = locked;
        Main.Instance.GuiManager.RegisterButtonPress(Btn, onClick);
    }

    void onClick()
    {
        linkedPageAtti.OnSlideThumbClick(index);
    }

    /// <summary>
    /// Turns the two images on and off opposite each other so exactly one shows, matching the state
    /// Init sets.
    /// </summary>
    public bool Locked
    {
        get
        {
            return _locked;
        }
        set
        {
            Img_Lock.enabled = value;
            Img.enabled = !value;
            _locked = value;
        }
    }
}
