/*
 * Presets the base subtitle panel's remembered original font color and stores a background color
 * for the panel.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class DialogueSystemCustomizedSubtitlePanel : PixelCrushers.DialogueSystem.Wrappers.StandardUISubtitlePanel {

    protected Color bgColor;

    public void SetOriginalFontColor(Color color) {
        haveSavedOriginalColor = true;
        originalColor = color;
    }

    public void SetBgColor(Color color) {
        bgColor = color;
    }
}
