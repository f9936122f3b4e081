/*
 * Reveals text one letter at a time on either a legacy UI Text or a TextMesh Pro text on the same
 * object, with the legacy one taking precedence. The full text goes through OriginalText, which
 * shows it at once, and CurLetterPos then cuts it back: a substring for legacy Text,
 * maxVisibleCharacters for TextMesh Pro. In Auto mode, after Play, Update advances one letter per
 * charDelay on the scaled or unscaled clock; in Manual mode the caller sets CurLetterPos or
 * SetNormalizedTime. An optional PositionHelper moves to the latest revealed letter, and finished
 * listeners fire once when the TextMesh Pro reveal reaches the end.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// creates a typewriter effect for UI Text
/// </summary>
public class TypeWriter : MonoBehaviour {

    public enum TimeModeEnum {
        Scaled,
        UnScaled
    }

    public enum UpdateModeEnum {
        Auto,
        Manual,
    }

    public TimeModeEnum TimeMode;
    public UpdateModeEnum UpdateMode;

    private UnityEngine.UI.Text uiTextComponent;
    private TMP_Text textMeshProTextComponent;

    private float nextLetterTime;
    public float charDelay = 0.03f;

    private int _curLetterPos;

    private bool isPlaying;

    [Multiline] [SerializeField]
    private string _originalText;

    TextGenerator cachedTextGenerator;

    RectTransform rectTransform;
    public Transform PositionHelper;

    public string DialogueConversationName;
    public int DialogueConversationEntryId;
    TMP_TextInfo textMeshProTextInfo;

    #region Unity Functions

    // Use this for initialization
    void Awake()
    {
        uiTextComponent = GetComponent<UnityEngine.UI.Text>();
        textMeshProTextComponent = GetComponent<TMP_Text>();
        CurLetterPos = 0;

        if (uiTextComponent != null) {
            cachedTextGenerator = uiTextComponent.cachedTextGenerator;
        }

        rectTransform = GetComponent<RectTransform>();
    }


    // Use this for initialization
    void Start()
    {
        initText();
    }

    /// <summary>
    /// Listeners are cleared after they fire once, so they must be added again for the next reveal.
    /// </summary>
    System.EventHandler eventHandler_finished;
    public void AddListener_Finished(EventHandler callback)
    {
        eventHandler_finished += callback;
    }

    void initText()
    {
        if (!string.IsNullOrEmpty(DialogueConversationName)) {
            OriginalText = Main.Instance.GuiManager.Dialogue_GetConversationText(DialogueConversationName, DialogueConversationEntryId);
        }
        else {
            // Reassigning runs the setter, which filters the serialized text and pushes it to the
            // text component.
            OriginalText = OriginalText;
        }
    }

    public void Play(TimeModeEnum timeMode = TimeModeEnum.Scaled)
    {
        TimeMode = timeMode;
        uiTextComponent = GetComponent<UnityEngine.UI.Text>();
        // initText shows the whole text, so CurLetterPos is reset after it to hide the text again
        // before playing.
        initText();
        CurLetterPos = 0;
        isPlaying = true;
    }

    public void Clear(string blankText = "")
    {
        // Resets the source text as well, so later letter reveals show blankText rather than the
        // old text.
        OriginalText = blankText;
        SetImmediateText(blankText);
        CurLetterPos = 0;
    }    

    public void SetImmediateText(string text)
    {
        if (uiTextComponent != null) {
            uiTextComponent.text = text;
        }
        else if (textMeshProTextComponent != null) {
            textMeshProTextComponent.SetText(text, true);
            // The cached text info supplies the character count and the positions that
            // CurLetterPos uses for TextMesh Pro.
            textMeshProTextInfo = textMeshProTextComponent.GetTextInfo(text);
        }
    }

    public void Stop()
    {
        isPlaying = false;
    }

    void OnDisable()
    {
        Stop();
    }

    public void SetNormalizedTime(float normTime)
    {
        // For a 40-character text, 0.5 reveals 20 letters.
        CurLetterPos = Mathf.RoundToInt(OriginalText.Length * normTime);
    }

    public int CurLetterPos
    {
        get
        {
            return _curLetterPos;
        }
        set
        {
            _curLetterPos = value;

            if (uiTextComponent != null) {
                // value must lie between 0 and OriginalText.Length for Substring.
                uiTextComponent.text = OriginalText.Substring(0, value);

                if (PositionHelper != null) {
                    // Reads the cursor position of the last generated character to place the
                    // helper.
                    UICharInfo[] characters = cachedTextGenerator.GetCharactersArray();
                    if (characters.Length > 0) {
                        Vector3 cursorPos = characters[characters.Length - 1].cursorPos;
                        PositionHelper.transform.position = Helpers.UiTextCharGetWorldPosition(rectTransform, cachedTextGenerator, cursorPos);
                    }
                }
            }
            else {
                // The visible count is set from the unclamped value. The clamp below only picks a
                // valid index for the finish check and the helper.
                textMeshProTextComponent.maxVisibleCharacters = value;
                if (textMeshProTextInfo != null && textMeshProTextInfo.characterCount > 0) {
                    // With 12 characters, a value of 12 indexes character 11 and raises the
                    // finished event.
                    if (value >= textMeshProTextInfo.characterCount) {
                        value = textMeshProTextInfo.characterCount - 1;
                        if (eventHandler_finished != null) {
                            eventHandler_finished.Invoke(this, null);
                            eventHandler_finished = null;
                        }
                    }

                    if (PositionHelper != null) {
                        TMP_CharacterInfo characterInfo = textMeshProTextInfo.characterInfo[value];
                        Vector3 currentCharPosition = characterInfo.topLeft;
                        // The helper uses the letter's left edge at the top of its line, converted
                        // from local to world space.
                        currentCharPosition.y = textMeshProTextInfo.lineInfo[characterInfo.lineNumber].lineExtents.max.y;

                        PositionHelper.transform.position = rectTransform.TransformPoint(currentCharPosition);
                    }
                }
            }
        }
    }

    public string OriginalText
    {
        get
        {
            return _originalText;
        }
        set
        {
            // The text is filtered by RemoveIllegalCharacters and then shown in full immediately.
            _originalText = value.RemoveIllegalCharacters();
            SetImmediateText(_originalText);
        }
    }

    float getTime()
    {
        return TimeMode == TimeModeEnum.Scaled ? Time.time : Time.unscaledTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (UpdateMode == UpdateModeEnum.Auto && isPlaying && _curLetterPos < OriginalText.Length) {
            // nextLetterTime counts from the current time, so a long frame still reveals only one
            // letter.
            if (getTime() >= nextLetterTime) {
                CurLetterPos += 1;
                nextLetterTime = getTime() + charDelay;
            }
        }

    }

    #endregion
}
