/*
 * Starts a dialogue conversation when the anchor interaction succeeds, and runs the recap
 * conversation instead when a check variable is true. When the conversation completes, it sets a
 * progress variable and fires its own finish events.
 */
using static GameManagement;
using static GuiManagement;
using Dalsato.TimelineEzEvents;
using System;
using UnityEngine;
using static GameProgressManagement;

public class AnchorPoint_Conversation : AnchorPointInteractible
{
    /// <summary>
    /// Parametri della DialogConversazione.
    /// </summary>
    public string ConversationName;
    public string ConversationRecapName;

    public TimelineEzEventsContainer Events_OnFinishConversation;

    public VariableEnum VariableToSet = VariableEnum.None;
    public VariableEnum VariableCheckForRecap = VariableEnum.None;

    protected override void Awake()
    {
        base.Awake();

        // Initialised alongside the base containers, before any conversation can complete.
        Events_OnFinishConversation.Init();
    }

    public override void Init()
    {
        base.Init();
    }


    protected override void onClickInteractBtn()
    {
        // Same Click-mode check as the base method, which repeats it.
        if (InteractInputMode != InteractInputEnum.Click)
            return;

        base.onClickInteractBtn();
    }

    protected override void onReachedProximity(object sender, EnventArgs_TargetObject args)
    {
        base.onReachedProximity(sender, args);
    }

    public override bool ExecuteInteraction(UnityEngine.Object obj)
    {
        bool result = base.ExecuteInteraction(obj);

        if (result)
        {
            // A listener is added on every successful interaction, before the conversation starts.
            Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(new EventHandler(onConversationCompleted));

            // With no check variable, or with its first value false, the main conversation runs
            // from entry 0; otherwise the recap conversation does.
            if (VariableCheckForRecap == VariableEnum.None || !Main.Instance.GameManager.GameProgressManager.GetVariable(VariableCheckForRecap).Values[0].BoolValue)
            {
                Main.Instance.GuiManager.Dialogue_StartConversation(ConversationName, 0, DialogConversationUiTypeEnum.CharactersTalk, DialogConversationUiControlType.UserInput);
            }
            else
            {
                Main.Instance.GuiManager.Dialogue_StartConversation(ConversationRecapName, 0, DialogConversationUiTypeEnum.CharactersTalk, DialogConversationUiControlType.UserInput);
            }
        }

        return result;
    }

    private void onConversationCompleted(object sender, EventArgs e)
    {
        // None means no progress variable is set when the conversation ends.
        if (VariableToSet != VariableEnum.None)
            Main.Instance.GameManager.GameProgressManager.SetVariable(VariableToSet, true);

        // Finish events run after the variable is written, so they can read the new value.
        Events_OnFinishConversation.InvokeEvents();
    }
}
