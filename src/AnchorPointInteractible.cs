/*
 * Makes an anchor respond to interaction. A UI button press, or a call from a subclass such as a
 * trigger, ends in ExecuteInteraction, which lets the condition events veto and, if none refuses,
 * runs the one-shot listeners, the interaction events and the particle effect. In Click mode a
 * press plays the spring animation and fires the click events. It then either interacts at once or
 * sends the current main character walking to the anchor, interacting when the AI sequence reports
 * arrival. The two disable flags are kept in step with the button and canvas group, and
 * InteractOnce makes the first successful interaction the last.
 */
using static GameManagement;
using System;
using UnityEngine;
using Dalsato.TimelineEzEvents;
using static GuiManagement;
using UnityEngine.UI;

[RequireComponent(typeof(Animation))]
public class AnchorPointInteractible : AnchorPoint
{
    public enum InteractInputEnum
    {
        None,
        Click,
        Other
    }

    /// <summary>
    /// Filled in Awake from the Animation component that the RequireComponent attribute guarantees;
    /// the click handler plays the spring clip on it.
    /// </summary>
    private Animation anmController;

    /// <summary>
    /// Button per l'interazione con questo componente (gestisce Click solo per ora).
    /// </summary>
    public Button Btn_Interact;

    public bool HideOnInteract;

    public ParticleSystem OnInteraction_ParticleSystem;

    public InteractInputEnum InteractInputMode = InteractInputEnum.None;

    public enum InteractCharacterModeEnum
    {
        NoProximity,
        NeedCharacterProximity
    }
    public InteractCharacterModeEnum InteractCharacterMode = InteractCharacterModeEnum.NoProximity;

    public bool InteractCharacterProximityIgnoreBounds = false;

    protected UnityEngine.Object lastInteractedObject;

    public bool InteractOnce = false;
    /// <summary>
    /// Set by the first successful ExecuteInteraction and never cleared here, so with InteractOnce
    /// it blocks all later attempts.
    /// </summary>
    protected bool interactedOnce = false;

    /// <summary>
    /// Quando viene premuto il Button.
    /// </summary>
    public TimelineEzEventsContainer Events_ClickCondition,
                                     Events_InteractCondition;

    /// <summary>
    /// Quando questo componente viene premuto dal Button oppure quando un Entity entra nel trigger.
    /// </summary>
    public TimelineEzEventsContainer Events_OnClick,
                                     Events_OnInteract;

    /// <summary>
    /// Holds listeners added through AddListener_Interact; the whole list is dropped after one
    /// successful interaction, so each subscription fires at most once.
    /// </summary>
    protected EventHandler eventHandler_interact;

    protected override void Awake()
    {
        base.Awake();

        anmController = GetComponent<Animation>();
        // The four containers are initialised in Awake, before Init or any click can invoke them.
        Events_ClickCondition.Init();
        Events_InteractCondition.Init();
        Events_OnClick.Init();
        Events_OnInteract.Init();
    }

    public override void Init()
    {
        base.Init();

        // The button is wired in every mode, since onClickInteractBtn acts only in Click mode and
        // AnchorPoint_SetInteractInput may switch to it later; it is registered once per Init call.
        Main.Instance.GuiManager.RegisterButtonPress(Btn_Interact, onClickInteractBtn);
    }


    public override bool IsInputDisabled
    {
        get
        {
            return base.IsInputDisabled;
        }
        set
        {
            // The button is interactable only when neither flag is set. The incoming value stands
            // for the flag being changed and the other flag is read as currently stored, because
            // the base setter runs last.
            if (Btn_Interact != null)
                GuiManagement.SetInteractible(Btn_Interact, !value && !IsDisabled);

            if (canvasGroup != null)
                canvasGroup.blocksRaycasts = !(value || IsDisabled);

            base.IsInputDisabled = value;
        }
    }

    public override bool IsDisabled
    {
        get
        {
            return base.IsDisabled;
        }
        set
        {
            // Mirrors the IsInputDisabled setter with the roles swapped; for example, disabling
            // while input is already disabled leaves the button off and raycasts blocked.
            if (Btn_Interact != null)
                GuiManagement.SetInteractible(Btn_Interact, !value && !IsInputDisabled);

            if (canvasGroup != null)
                canvasGroup.blocksRaycasts = !(value || IsInputDisabled);

            base.IsDisabled = value;
        }
    }


    public void AddListener_Interact(EventHandler callBack)
    {
        eventHandler_interact += callBack;
    }


    /// <summary>
    /// Gives code the same path as a button press, including the Click-mode check, so it does
    /// nothing in other modes.
    /// </summary>
    public void ClickInteractButton()
    {
        onClickInteractBtn();
    }

    protected virtual void onClickInteractBtn()
    {
        if (InteractInputMode != InteractInputEnum.Click)
            return;

        anmController.Play("Transition_Anchor_ClickSpring");

        // Click events fire before the proximity branch, so they run even when the walk below is
        // never started.
        Events_OnClick.InvokeEvents();

        switch (InteractCharacterMode)
        {
            case InteractCharacterModeEnum.NoProximity:
                ExecuteInteraction(null);
                break;

            case InteractCharacterModeEnum.NeedCharacterProximity:
                // The character's running AI sequence is replaced only if it allows interruption
                // by a walk; otherwise the press ends here without an interaction.
                AISequence seqCurrent = Main.Instance.GameManager.AiManager.GetSequence(Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter);

                if (seqCurrent == null || seqCurrent.IsInterruptableBy(AISequence.AiSequenceTypeEnum.GoToDestination, false))
                {
                    if (seqCurrent != null)
                    {
                        Main.Instance.GameManager.AiManager.AbortSequence(seqCurrent);
                    }

                    AISequence newSeq = Main.Instance.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, this, InteractCharacterProximityIgnoreBounds, Entity.MoveTypeEnum.Walk);
                    newSeq.AddActor(AISequence.AiActorCategoryEnum.A, Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter);
                    // Arrival calls onReachedProximity, which passes the reported target object on
                    // to ExecuteInteraction.
                    newSeq.Execute(onReachedProximity);
                }
                break;
        }
    }

    protected virtual void onReachedProximity(object sender, EnventArgs_TargetObject args)
    {
        ExecuteInteraction(args?.TargetObject);
    }

    public virtual bool ExecuteInteraction(UnityEngine.Object obj)
    {
        // A one-shot anchor refuses every interaction after its first.
        if (InteractOnce && interactedOnce)
            return false;

        bool result = true;

        // Every condition listener runs. A result equal to the bool false vetoes, any other result
        // is ignored, and an empty list leaves the result true.
        var conditions = Events_InteractCondition.InvokeEvents();

        foreach (var condition in conditions)
        {
            if (condition is bool && !((bool)condition))
            {
                result = false;
                break;
            }
        }

        if (result)
        {
            // The handler list is cleared right after it is invoked, so listeners must subscribe
            // again for the next interaction.
            eventHandler_interact?.Invoke(this, null);
            eventHandler_interact = null;

            interactedOnce = true;
            lastInteractedObject = obj;

            Events_OnInteract.InvokeEvents();

            if (OnInteraction_ParticleSystem != null)
            {
                OnInteraction_ParticleSystem.Play();
            }
        }

        // The anchor hides only when the interaction ran.
        if (result && HideOnInteract)
        {
            gameObject.SetActive(false);
        }

        return result;
    }

    public void ExecuteCutScene(UnityEngine.Object cutscene)
    {
        // The argument must be a GameObject carrying a CutSceneBase; the cut scene is run under
        // the current level's index.
        CutSceneBase cs = (cutscene as GameObject).GetComponent<CutSceneBase>();

        Main.Instance.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(Main.Instance.GameManager.LevelManager.CurLevel.Index, cs);
    }
}
