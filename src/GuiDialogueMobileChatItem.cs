/*
 * Drives one chat bubble: SetText shows an optional picture, selects a template, cleans and
 * assigns the text, then rebuilds the layout. PlayShowAnim fires an Animator trigger; the animated
 * path stamps a start time, and Update fires the finish listeners once AnimDuration has passed,
 * then clears them.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiDialogueMobileChatItem : MonoBehaviour {
    public TMPro.TMP_Text Text;
    public TemplateConfiguration[] Templates;
    public Image Img;

    public float AnimDuration = 2f;
    private float animStartedAtTime;
    private System.EventHandler eventHandler_AnimFinished;

    private int _curTemplateIndex;
    /// <summary>
    /// The setter activates only the background at the chosen index and applies that template's
    /// text color; an index outside the array deactivates every background and leaves the color
    /// unchanged.
    /// </summary>
    private int CurTemplateIndex { 
        get { return _curTemplateIndex; }
        set {
            for(int i=0; i < Templates.Length; ++i) {
                Templates[i].IsActive(i == value);
                if (i == value) {
                    Text.color = Templates[i].Color_Text;
                }
            }
            _curTemplateIndex = value;
        }
    }

    public void PlayShowAnim(bool skipTransition)
    {
        if (skipTransition) {
            ((Animator)GetComponent(typeof(Animator))).SetTrigger("Visible");
        } else {
            ((Animator)GetComponent(typeof(Animator))).SetTrigger("Show");
            // Only the animated show stamps a start time; the "Visible" path never starts the
            // timer.
            animStartedAtTime = Time.time;
        }
    }

    public void AddListener_AnimFinished(System.EventHandler callBack) {
        eventHandler_AnimFinished += callBack;
    }

    private void Update() {
        // A value of -1 marks the timer as idle. For example, a start at 10.0 with AnimDuration 2
        // fires on the first frame at or after 12.0.
        if (animStartedAtTime > -1f && Time.time - animStartedAtTime >= AnimDuration) {
            if (eventHandler_AnimFinished != null) {
                eventHandler_AnimFinished(this, null);
                // Listeners are cleared after they fire, so each registration runs for one
                // animation only.
                eventHandler_AnimFinished = null;
            }
            animStartedAtTime = -1f;
        }
    }

    public void SetText(int templateIndex, string text, Sprite sprite = null) {
        //Assign message img
        Img.sprite = sprite;
        Img.gameObject.SetActive(sprite != null);

        //Assing messageText
        CurTemplateIndex = templateIndex;
        Text.text = text.RemoveIllegalCharacters();

        // Forces the bubble's size to match the new text right away, so the container that scrolls
        // it can use that size in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    [System.Serializable]
    public struct TemplateConfiguration {
        public Image Img_Background;
        public Color Color_Text;

        public void IsActive(bool active) {
            Img_Background.gameObject.SetActive(active);
        }
    }
}
