/*
 * Keeps a character out of an area. On a successful interaction it shows a conversation or a bark
 * and holds an input constraint keyed on this game object. It then sends the current main
 * character walking back to Transform_GetBackPos and removes the constraint on arrival.
 */
using UnityEngine;
using static GameManagement;
using System;
using static InputManagement;

public class AnchorPoint_RestrictedArea : AnchorPoint_CollisionTrigger
{
    /// <summary>
    /// Parametri per il backPos di ritorno per impedire la discesa verso il basso del personaggio.
    /// </summary>

    public Transform Transform_GetBackPos;

    public string StartConversationName;

    public float ConversationDuration;
    public bool ConversationHideOnClick;
    public bool ConversationBarkRestartIfPlaying;

    public int DialogueEntryId = 1;
    public bool ConversationIsBark = true;


    public override void Init()
    {
        base.Init();
    }


    protected override void onClickInteractBtn()
    {
        if (InteractInputMode != InteractInputEnum.Click)
            return;

        base.onClickInteractBtn();
    }

    protected override void onReachedProximity(object sender, EnventArgs_TargetObject args)
    {
        base.onReachedProximity(sender, args);
    }

    private void onConversationCompleted(object sender, EventArgs e)
    {
        // Walks the current main character, not the object that triggered, back to the return
        // point; arrival calls onGetBackPosReached.
        AISequence newSeq = Main.Instance.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, Transform_GetBackPos, true, Entity.MoveTypeEnum.Walk);
        newSeq.AddActor(AISequence.AiActorCategoryEnum.A, Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter);
        newSeq.Execute(onGetBackPosReached);
    }

    private void onGetBackPosReached(object sender, EventArgs e)
    {
        // The request is removed under the same game object key it was set with.
        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(gameObject);
    }

    public override bool ExecuteInteraction(UnityEngine.Object obj)
    {
        bool result = base.ExecuteInteraction(obj);

        if (result)
        {
            if (!string.IsNullOrEmpty(StartConversationName))
            {
                // A full conversation holds input until it ends, and the walk back starts only on
                // completion.
                if (!ConversationIsBark)
                {
                    Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(new EventHandler(onConversationCompleted));
                    Main.Instance.GuiManager.Dialogue_StartConversation(StartConversationName, 0, GuiManagement.DialogConversationUiTypeEnum.CharactersTalk, GuiManagement.DialogConversationUiControlType.UserInput);
                    Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(gameObject, new InputConstraints(InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));
                }
                else
                {
                    // A bark needs the triggering object to be an Entity; otherwise nothing more
                    // happens, neither a constraint nor a walk back.
                    Entity entity = obj as Entity;

                    if (entity != null)
                    {
                        entity.SetBark(StartConversationName, DialogueEntryId, ConversationDuration, ConversationBarkRestartIfPlaying, ConversationHideOnClick);
                        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(gameObject, new InputConstraints(InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));

                        // A bark does not wait: the walk back starts at once while the bark shows.
                        onConversationCompleted(this, null);
                    }
                }
            }
            else
            {
                // Without a conversation name the character is sent back at once and no constraint
                // is set here.
                onConversationCompleted(this, null);
            }
        }

        return result;
    }
}
