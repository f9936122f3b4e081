/*
 * Three dialogue UIs built on StandardDialogueUI. The shared base stores template indices, the
 * last response offered or chosen, a Busy flag, a record of entries already shown, and
 * subtitle-finished listeners, and otherwise passes calls through. The customized standard UI
 * shows spacers by sub-index and counts choices in a progress variable. The phone chat UI shows
 * each line as a bubble: a subtitle adds an animated bubble, the animation's end clears Busy and
 * shows the continue button, and a click then advances the conversation. A single response is
 * auto-selected, while several appear in the menu panel chosen for the speaker. The video call UI
 * swaps left and right images on command.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;

public class DialogueSystem_CustomizedBase : StandardDialogueUI
{
    /// <summary>
    /// Selects the entry of a subclass's template array; CurTemplateSubIndex selects the variant
    /// within it, such as the response panel or spacer side.
    /// </summary>
    public int CurTemplateIndex;
    public int CurTemplateSubIndex;
    public Button Btn_Continue;
    /// <summary>
    /// A response chosen but not yet sent to the conversation; ConversationContinue consumes it.
    /// </summary>
    protected Response lastResponseChosen = null;
    protected Response[] lastResponses;
    protected bool _busy;
    /// <summary>
    /// Entries shown live, kept so that reopening the UI can replay the last few.
    /// </summary>
    protected List<DialogueEntry> dialogueEntriesRecords = new List<DialogueEntry>();
    protected System.EventHandler eventHandler_subTitleFinished;

    public override void Awake() {
        base.Awake();
    }

    public override void Open() {
        // The template is applied before base.Open so the panels are set up before the UI opens.
        ApplyDialogueTemplate(CurTemplateIndex, CurTemplateSubIndex, false);
        base.Open();
        lastResponseChosen = null;
    }

    public virtual void ApplyDialogueTemplate(int templateIndex, int subIndex, bool animateTransition) {
        CurTemplateIndex = templateIndex;
        CurTemplateSubIndex = subIndex;
    }

    public virtual void Clear() {
         
    }

    public override void Close() {
        base.Close();
    }

    /// <summary>
    /// Logs every command; subclasses call this first, then handle the command names they know.
    /// </summary>
    public virtual void SendCommand(string cmd, double param) {
        Debug.LogWarning(name + " - Received command: " + cmd + " param: " + param);
    }

    public virtual void AddListener_SubTitleFinished(System.EventHandler callback) {
        eventHandler_subTitleFinished += callback;
    }

    public virtual void OnContinueButtonClicked() { }

    public override void OnClick(object data) {
        base.OnClick(data);
    }

    public virtual void OnSelectedAnswerClicked(object data) { }

    public virtual void ConversationContinue() { }

    public override void ShowSubtitle(Subtitle subtitle) {
        base.ShowSubtitle(subtitle);
    }

    public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout) {
        base.ShowResponses(subtitle, responses, timeout);
    }

    public virtual bool Busy {
        get { return _busy; }
        protected set { _busy = value; }
    }

    protected override void SetSubtitle(Subtitle subtitle, bool value) {
        base.SetSubtitle(subtitle, value);
    }

    public override void HideSubtitle(Subtitle subtitle) {
        base.HideSubtitle(subtitle);
    }

    public override void HideResponses() {
        base.HideResponses();
    }

    public override void OnContinue() {
        base.OnContinue();
    }

    public override void OnContinueConversation() {
        base.OnContinueConversation();
    }
}

public class DialogueSystem_CustomizedStandardDialogueUI : DialogueSystem_CustomizedBase {

    protected Response[] curResponses;

    public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout) {
        var curMenuPanel = conversationUIElements.defaultMenuPanel as DialogueSystemCustomizedMenuPanel;
        // Sub-index 1 shows the right spacer, 2 shows the left one, and any other value hides
        // both. The cast means the default menu panel must be a DialogueSystemCustomizedMenuPanel.
        curMenuPanel.HorizontalSpacer_Right.SetActive(CurTemplateSubIndex == 1);
        curMenuPanel.HorizontalSpacer_Left.SetActive(CurTemplateSubIndex == 2);

        curResponses = responses;

        base.ShowResponses(subtitle, responses, timeout);
    }

    public override void OnClick(object data) {
        // Counts only real choices, with more than one response. Example: a destination entry id
        // of 0 or 1 subtracts 1 from the variable's first value, and any higher id adds 1.
        if (curResponses != null && curResponses.Length > 1) {
            Response response = data as Response;
            Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.CurLevelResponsesPercentage).Values[0].FloatValue +=
                (response.destinationEntry.id < 2 ? -1 : 1);
        }

        base.OnClick(data);
    }
}

public class DialogueSystem_PhoneChatDialogueUI : DialogueSystem_CustomizedBase {

    public GuiDialogueMobileChatItem MobileChatItemPrefab;
    public GuiDialogueMobileMsgEditor MobileMessageEditor;
    public RectTransform MobilePhone;
    public DialoguePositionsTemplate[] MobileTemplates;
    public ScrollRect MobileScrollRect;
    public Transform MobileMessagesContainer;
    public int ResumeLastMessagesOnOpen = 0;
    public TMPro.TMP_Text Text_ConversantName;
    public RawImage Img_ConversantPortrait;

    /*
     * Message notification 
     */
    [System.Serializable]
    public class MessageNotificationConfiguration {
        public GameObject Root;
        public string Sound_IncomingAlert;
        public TMPro.TextMeshProUGUI Label_Sender;
        public TMPro.TextMeshProUGUI Label_HowMany;
    }
    public MessageNotificationConfiguration[] MessageNotificationsConfigs;

    private DialogueEntry lastInstantiatedDialogueEntry;
    private Conversation currentConversation;
    private Actor Conversation_MainActor, Conversation_MainConversant;
    private bool speakerIsMainActor;

    public override void Awake() {
        // The menu panel starts unset; ApplyDialogueTemplate assigns one from MobileTemplates when
        // the template or sub-index changes.
        conversationUIElements.defaultMenuPanel = null;
        base.Awake();
        //Disable all notification (we consider the output chat case because the conversant have to write a message after each player's repsonse)
        messagesNotification(false, 0, string.Empty, 0);
    }

    public override void Open() {
        base.Open();

        // The conversation to show is taken from the GUI manager, which must have recorded it
        // before Open.
        currentConversation = Main.Instance.GuiManager.LastConversationOpen;
  
        ((Animator)MobilePhone.GetComponent(typeof(Animator))).SetTrigger(MobileTemplates[CurTemplateIndex].Anim_Open);

        // Keeps the continue button hidden until a live bubble finishes its show animation.
        Busy = true;

        Conversation_MainActor = DialogueManager.MasterDatabase.GetActor(currentConversation.ActorID);
        Conversation_MainConversant = DialogueManager.MasterDatabase.GetActor(currentConversation.ConversantID);

        Img_ConversantPortrait.texture = Conversation_MainConversant.portrait;
        Text_ConversantName.text = PixelCrushers.DialogueSystem.CharacterInfo.GetLocalizedDisplayNameInDatabase(Conversation_MainConversant.Name);

        // Runs after the actors are resolved, because getChatItemTemplate compares against
        // Conversation_MainActor.
        handlePreviousMessages();
    }

    public override void SendCommand(string cmd, double param) {
        base.SendCommand(cmd, param);

        switch (cmd) {
            // The command's parameter is displayed as the number of pending messages.
            case "Show_MsgNotification":
                messagesNotification(true, 0, "Marco", param);
                break;
            case "Hide_MsgNotification":
                messagesNotification(false, 0, "Marco", param);
                break;
        }
    }

    /// <summary>
    /// Plays the alert sound only when showing; hiding just deactivates the root.
    /// </summary>
    private void messagesNotification(bool status, int index, string actorName, double howMany) {
        var curConfig = MessageNotificationsConfigs[index];
        if (status) {
            curConfig.Root.SetActive(true);
            curConfig.Label_Sender.text = actorName;
            curConfig.Label_HowMany.text = howMany.ToString();
            Main.Instance.AudioManager.PlaySoundFx(curConfig.Sound_IncomingAlert);
        } else {
            curConfig.Root.SetActive(false);
        }
    }

    private void handlePreviousMessages() {
        //Hanlde to DialogueEntry Dynamic list
        ResumeLastMessagesOnOpen = Mathf.Clamp(ResumeLastMessagesOnOpen, 0, dialogueEntriesRecords.Count);

        if (ResumeLastMessagesOnOpen > 0 && dialogueEntriesRecords.Count > 0) {
            for (int i=dialogueEntriesRecords.Count - ResumeLastMessagesOnOpen; i >= 0 && i < dialogueEntriesRecords.Count; ++i) {
                // Replayed items are not recorded again and skip the animation.
                instantiateChatItem(getChatItemTemplate(dialogueEntriesRecords[i].ActorID), dialogueEntriesRecords[i], false);
            }
        }

        //Handle files DialogueEntry
        int filesCount = 0;
        // Every entry of the conversation flagged with the history tag is added as a bubble on
        // each open.
        foreach (DialogueEntry curEntry in currentConversation.dialogueEntries) {
            if (Field.LookupBool(curEntry.fields, GuiManagement.Tag_DialogueEntry_OnHistory)) {
                instantiateChatItem(getChatItemTemplate(curEntry.ActorID), curEntry, false);
                filesCount++;
            }
        }
    }

    public override void ApplyDialogueTemplate(int templateIndex, int subIndex, bool animateTransition) {
        // The old indices are saved before the base call overwrites them, so the change can be
        // detected.
        int curTemplateIndex = CurTemplateIndex;
        int curSubIndex = CurTemplateSubIndex;
        base.ApplyDialogueTemplate(templateIndex, subIndex, animateTransition);
        // Panels are rebuilt only when the template or sub-index actually changes.
        if (templateIndex != curTemplateIndex || subIndex != curSubIndex) {
            //Switch to another template or sub state of template
            conversationUIElements.defaultMenuPanel = MobileTemplates[templateIndex].ResponsePanels[Mathf.Clamp(subIndex, 0, MobileTemplates[templateIndex].ResponsePanels.Length - 1)];
            conversationUIElements.Initialize();
            if (animateTransition) {
                ((Animator)MobilePhone.GetComponent(typeof(Animator))).SetTrigger(MobileTemplates[templateIndex].Anim_Transition);
            }
            foreach (var curMenuPanel in conversationUIElements.menuPanels) {
                // Only the newly selected panel stays active.
                curMenuPanel.gameObject.SetActive(curMenuPanel == conversationUIElements.defaultMenuPanel);
            }
            ((Animator)conversationUIElements.defaultMenuPanel.GetComponent(typeof(Animator))).SetTrigger("Show");

            // Re-shows pending choices in the new panel. ShowResponses re-applies the template
            // with the speaker's sub-index, and once that matches the current one the change check
            // ends the recursion.
            if (lastResponses != null && lastResponses.Length > 1) {
                //Reload choice
                ShowResponses(null, lastResponses, 0f);
            }
        }
    }

    public override void Clear() {
        // Reset so that the next entry is not mistaken for a repeat of a destroyed bubble.
        lastInstantiatedDialogueEntry = null;
        for (int i=0; i < MobileMessagesContainer.childCount; ++i) {
            Destroy(MobileMessagesContainer.GetChild(i).gameObject);
        }
    }

    private int getChatItemTemplate(int charID) {
        // Template 0 is for the conversation's main actor, and 1 is for every other speaker.
        return (charID == Conversation_MainActor.id) ?
                                        0 :
                                        1;
    }

    public override void Close() {
        base.Close();
        lastResponseChosen = null;
        MobileMessageEditor.IsActive = false;

        ((Animator)MobilePhone.GetComponent(typeof(Animator))).SetTrigger(MobileTemplates[CurTemplateIndex].Anim_Close);
    }

    private void instantiateChatItem(int templateIndex, DialogueEntry dialogueEntry, bool recordItem = true) {
        // Skips an entry just added. For example, after a chosen response is posted as a bubble,
        // the subtitle for that same entry arrives next and is ignored.
        if (lastInstantiatedDialogueEntry != dialogueEntry) {
            //Instantiate prefab
            var chatItem = Instantiate(MobileChatItemPrefab);
            chatItem.transform.SetParent(MobileMessagesContainer, false);

            //Get image if there's-one
            Sprite curImg = null;
            var curField = Main.Instance.GuiManager.Dialogue_GetDialogueEntryField(dialogueEntry, "ImgIndex");
            if(curField != null) {
                // The field is parsed as a float and truncated; any value below 0 means no
                // picture.
                int imgIndex = (int)Helpers.FloatParse(curField.value);
                if (imgIndex > -1) {
                    curImg = Main.Instance.GameManager.LevelManager.CurLevel.TexturesConfig.Misc.Sprites[imgIndex];
                }
            }

            //Set the text
            chatItem.SetText(templateIndex, dialogueEntry.currentDialogueText, curImg);

            //Fire the show animation
            if (recordItem) {
                // Live bubbles animate, are recorded for replay, and clear Busy when their
                // animation ends.
                chatItem.PlayShowAnim(false);
                dialogueEntriesRecords.Add(dialogueEntry);
                chatItem.AddListener_AnimFinished(onChatItemAnimFinished);
            } else {
                // History items appear at once and leave Busy to the first live bubble.
                chatItem.PlayShowAnim(true);
            }

            //Make stuff update in a second
            MobileScrollRect.CalculateLayoutInputVertical();
            LayoutRebuilder.ForceRebuildLayoutImmediate(MobileMessagesContainer.GetComponent<RectTransform>());
            // A normalized position of 0 scrolls to the bottom, where the newest message is.
            MobileScrollRect.verticalNormalizedPosition = 0f;
            lastInstantiatedDialogueEntry = dialogueEntry;
        }
    }

    private void onChatItemAnimFinished(object sender, System.EventArgs e) {
        // Shows the continue button again and tells listeners the subtitle has finished.
        Busy = false;

        //Fire subtitle finished event
        if (eventHandler_subTitleFinished != null) {
            eventHandler_subTitleFinished(this, null);
        }
    }

    public override void OnContinueButtonClicked() {
        // Input is ignored while dialogue time is paused.
        if (DialogueTime.IsPaused) return;
        Busy = true;
        ConversationContinue();
    }

    public override void OnClick(object data) {
        if (DialogueTime.IsPaused) return;
        Busy = true;
        // The base selection is bypassed; the response is only sent to the conversation later, in
        // ConversationContinue.
        OnSelectedAnswerClicked(data);
    }

    public override void OnSelectedAnswerClicked(object data) {
        if (DialogueTime.IsPaused) return;
        Busy = true;

        //Hide response panel
        lastResponseChosen = data as Response;
        HideResponses();

        //Decide if edit message or go ahead
        if (!string.IsNullOrEmpty(lastResponseChosen.formattedText.text) && lastResponseChosen.destinationEntry.ActorID == Conversation_MainActor.id) {
            MobileMessageEditor.IsActive = true;
            MobileMessageEditor.SetText(lastResponseChosen.formattedText.text, lastResponseChosen.destinationEntry.ActorID, onMsgEditorFinished);
        } else {
            onMsgEditorFinished(this, new EventArgs_MsgEditorFinished(lastResponseChosen.destinationEntry.ActorID));

            LayoutRebuilder.ForceRebuildLayoutImmediate(MobileMessagesContainer.GetComponent<RectTransform>());
        }

    }

    private void onMsgEditorFinished(object sender, EventArgs_MsgEditorFinished e) {
        if (lastResponseChosen != null) {
            // The actor id chooses the bubble style; lastResponseChosen stays set so that
            // ConversationContinue can send it.
            instantiateChatItem(getChatItemTemplate(e.ActorID), lastResponseChosen.destinationEntry);
        }
        MobileMessageEditor.IsActive = false;
    }

    public override void ConversationContinue() {
        if (lastResponseChosen != null) {
            // Sends the stored choice to the conversation; with nothing stored, it just continues.
            DialogueManager.conversationView.SelectResponse(new SelectedResponseEventArgs(lastResponseChosen));
            lastResponseChosen = null;
        } else {
            lastResponseChosen = null;
            OnContinueConversation();
        }
    }

    public override void ShowSubtitle(Subtitle subtitle) {
        base.ShowSubtitle(subtitle);

        //Add a new chat item
        lastResponses = null;
        instantiateChatItem(getChatItemTemplate(subtitle.dialogueEntry.ActorID), subtitle.dialogueEntry);
    }

    //Second method to handle the character responses
    public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout) {
        // The subtitle is discarded, so the base menu gets null.
        subtitle = null;
        lastResponses = responses;
        // The first response decides the speaker, so responses must not be empty.
        speakerIsMainActor = responses[0].destinationEntry.ActorID == Conversation_MainActor.id;

        if (responses.Length > 1) {
            // Choices spoken by the main actor use panel 0, and other speakers use panel 1.
            var curTemplateSubIndex = speakerIsMainActor ? 0 : 1;
            ApplyDialogueTemplate(CurTemplateIndex, curTemplateSubIndex, false);

            base.ShowResponses(subtitle, responses, timeout);
        } else {
            //That method will fire the event "SelectedResponseEventArgs" with the first string , like: onClickSubTitle
            conversationUIElements.standardSubtitleControls.UnfocusAll();
            // A single response is handled as if it had been clicked.
            OnSelectedAnswerClicked(responses[0]);
        }
    }

    public override bool Busy {
        get { return _busy; }
        protected set {  
            _busy = value;
            //Decide if display or not the continue button
            Btn_Continue.gameObject.SetActive(!value);
        }
    }

    protected override void SetSubtitle(Subtitle subtitle, bool value) {
        base.SetSubtitle(subtitle, value);
    }

    public override void HideSubtitle(Subtitle subtitle) {
        base.HideSubtitle(subtitle);
    }

    public override void HideResponses() {
        base.HideResponses();
    }

    public override void OnContinue() {
        base.OnContinue();
    }

    public override void OnContinueConversation() {
        base.OnContinueConversation();
    }

    /// <summary>
    /// Carries the speaker id of a finished message, so the bubble style can be chosen.
    /// </summary>
    public class EventArgs_MsgEditorFinished : System.EventArgs {
        public int ActorID;

        public EventArgs_MsgEditorFinished(int actorID) {
            ActorID = actorID;
        }
    }

    /// <summary>
    /// Per template: the Animator trigger names for the phone and its response panels, indexed by
    /// sub-index.
    /// </summary>
    [System.Serializable]
    public struct DialoguePositionsTemplate {
        public string Anim_Open;
        public string Anim_Close;
        public string Anim_Transition;
        public StandardUIMenuPanel[] ResponsePanels;
    }
}

public class DialogueSystem_VideoCallDialogueUI : DialogueSystem_CustomizedBase {

    public ImageSwapManagement ImgSwapper_Left;
    public ImageSwapManagement ImgSwapper_Right;

    public override void SendCommand(string cmd, double param) {
        base.SendCommand(cmd, param);

        switch (cmd) {
            case "SetImgLeft":
                // The parameter is truncated to an index into the current level's misc sprites.
                setImageLeft((int)param);
                break;
            case "SetImgRight":
                setImageRight((int)param);
                break;
        }
    }

    private void setImageLeft(int imgIndex) {
        ImgSwapper_Left.SetImage(acquireImage(imgIndex));
    }

    private void setImageRight(int imgIndex) {
        ImgSwapper_Right.SetImage(acquireImage(imgIndex));
    }

    /// <summary>
    /// An index outside the sprite array throws.
    /// </summary>
    private Sprite acquireImage(int imgIndex) {
        return Main.Instance.GameManager.LevelManager.CurLevel.TexturesConfig.Misc.Sprites[imgIndex];
    }
}
