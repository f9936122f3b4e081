/*
 * Adjusts the response menu's first button to the number of responses on offer. SetResponseButtons
 * stores the count before the base class builds the buttons, so the per-button override can read
 * it. With a single response, the button text is left-aligned and the inline pcImage portrait is
 * shown in the layout. With several, the text is centered, pcImage is hidden, the central portrait
 * shows the same sprite, and the button is stretched wide.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;

public class DialogueSystemCustomizedMenuPanel : PixelCrushers.DialogueSystem.Wrappers.StandardUIMenuPanel {

    private int totalResponses;

    public Image Img_CentralPortrait;
    public GameObject HorizontalSpacer_Left, HorizontalSpacer_Right;

    protected override void SetResponseButtons(Response[] responses, Transform target) {
        // Stored before the base call so that SetResponseButton sees this menu's count and not the
        // one from the previous menu.
        totalResponses = responses.Length;
        base.SetResponseButtons(responses, target);
    }

    protected override void SetResponseButton(StandardUIResponseButton button, Response response, Transform target, int buttonNumber) {
        base.SetResponseButton(button, response, target, buttonNumber);
        //Apply the graphic
        var curLayout = button.GetComponent<LayoutElement>();
        // Only the first button changes its layout; the other buttons keep the base styling.
        if (buttonNumber == 0) {
            if (pcImage != null) { 
                //Enable or not the portrait image
                button.label.uiText.alignment = totalResponses == 1 ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;

                pcImage.GetComponent<LayoutElement>().ignoreLayout = totalResponses != 1;
                pcImage.enabled = totalResponses == 1;

                Img_CentralPortrait.sprite = pcImage.sprite;
                // Toggles the portrait's parent container, so the central portrait is hidden for a
                // single response and shown for two or more.
                Img_CentralPortrait.transform.parent.gameObject.SetActive(totalResponses == 1 ? false : true);
            }
                
            if (curLayout != null) {
                //Enable or not the ignore layout
                curLayout.preferredWidth = totalResponses > 1 ? 99999 : 0;
            } 
        }
    }

    public override void HideResponses() {
        base.HideResponses();
    }

    public override void HideImmediate() {
        base.HideImmediate();
    }
}
