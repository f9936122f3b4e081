/*
 * Runs a UI panel's open and close lifecycle. Init gathers the child rect transforms and buttons,
 * wires GuiTransitionManagement to the Animation or Animator on the same object, initializes
 * nested non-panel GuiComponents, registers the close button, and finally applies DefaultState
 * through GuiManager without a transition. SetStatus starts an In or Out transition only when the
 * panel is not already in, or heading to, that state. The transition manager then calls
 * transitionInCompleted or transitionOutCompleted, which set CurStatus, fire a one-shot completion
 * callback and release the input constraint that startTransition requested. Init must run before
 * SetStatus or IsInputDisabled, because both depend on fields filled there.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Init reads this component with GetComponent and calls it at once, so the attribute guarantees it
/// is present.
/// </summary>
[RequireComponent(typeof(GuiTransitionManagement))]
[RequireComponent(typeof(CanvasGroup))]
public class GuiPanel : GuiComponent
{
    // Values override the type when not null
    [Serializable]
    public class SoundConfiguration
    {
        public string Override_OnOpen = "GUI_Panel_DefaultOpen";
        public string Override_OnClose = "GUI_Panel_DefaultClose";
    }

    public enum PanelGroupIdEnum
    {
        None = 0,
        A,
        B,
        C,
        ScreenEffect,
    }

    public StatusEnum DefaultState;
    public PanelGroupIdEnum PanelGroupID;
    public bool PauseGameOnOpen;
    public bool BlurGameOnOpen;
    public Button BtnClose;
    public bool InvertStatusIfSame;

    /// <summary>
    /// Filled in Init from this object and all its descendants, inactive ones included, so it also
    /// contains this panel itself.
    /// </summary>
    GuiComponent[] guiComponents;

    GuiTransitionManagement transitionManager;

    // transition
    protected Animation legacyAnmController;
    protected Animator anmController;

    protected RectTransform[] childrenRectTransforms;

    public SoundConfiguration SoundConfig;

    EventHandler eventHandlerTransitionComplete;

    Button[] buttons;

    public override void Init(object[] objs)
    {
        base.Init(objs);
        // Includes inactive children, so rects hidden at Init time are captured too.
        childrenRectTransforms = GetComponentsInChildren<RectTransform>(includeInactive: true);

        // transitions
        legacyAnmController = GetComponent<Animation>();
        anmController = GetComponent<Animator>();
        transitionManager = GetComponent<GuiTransitionManagement>();
        // Passes the two completion handlers as callbacks; the transition manager invokes one of
        // them when a transition ends.
        transitionManager.Init(this, legacyAnmController, anmController, transitionInCompleted, transitionOutCompleted);

        guiComponents = GetComponentsInChildren<GuiComponent>(includeInactive: true);

        foreach (GuiComponent guiComponent in guiComponents)
        {
            // GetComponentsInChildren also returns this panel's own component, so skipping panels
            // also keeps Init from re-entering itself.
            if (guiComponent is GuiPanel) continue; // panels init themselves
            // The double negation means Init is called only when this panel appears among the
            // component's parent panels.
            if (!(guiComponent.GetComponentsInParent<GuiPanel>(includeInactive: true).ToList().IndexOf(this) <= -1))
            {
                guiComponent.Init();
            }
        }

        // init events
        if (BtnClose != null)
        {
            Main.Instance.GuiManager.RegisterButtonPress(BtnClose, new UnityEngine.Events.UnityAction(btnClosePanelClicked));
        }

        // Captured once, so buttons added later are not touched by IsInputDisabled.
        buttons = GetComponentsInChildren<Button>(includeInactive: true);

        // Runs last so the transition manager, buttons and child components are ready before the
        // first status change; skipTransition makes the default state apply without animation.
        Main.Instance.GuiManager.SetPanelStatus(null, this, DefaultState, completionCallback: null, skipTransition: true);
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void SetStatus(Selectable calledFrom, StatusEnum status, EventHandler completionCallback = null, bool skipTransition = false)
    {
        base.SetStatus(calledFrom, status, completionCallback, skipTransition);

        switch (status)
        {
            case StatusEnum.None:
                {
                    break;
                }
            case StatusEnum.Active:
                {
                    // Opening starts only from None or Deactivated, or to reverse a running Out
                    // transition; a panel that is already Active or still opening is not
                    // restarted.
                    if (_curStatus == StatusEnum.None || _curStatus == StatusEnum.Deactivated || GetCurTransitionDirection() == GuiTransitionManagement.TransitionDirectionEnum.Out)
                    {
                        if (completionCallback != null)
                        {
                            // Clearing before adding replaces any earlier pending callback, so
                            // only the latest caller is notified. A null completionCallback leaves
                            // a previously pending callback in place.
                            eventHandlerTransitionComplete = null;
                            eventHandlerTransitionComplete += completionCallback;
                        }
                        startTransition(GuiTransitionManagement.TransitionDirectionEnum.In, skipAnim: skipTransition);
                        if (calledFrom != null)
                        {
                            // Gives focus to the selectable that opened the panel, once the In
                            // transition has begun.
                            calledFrom.Select();
                        }
                    }

                    // Runs even when no transition was started, so the layout is refreshed on
                    // every Active request.
                    LayoutRebuilder.MarkLayoutForRebuild(RectTrans);
                    break;
                }
            case StatusEnum.Deactivated:
                {
                    // Mirrors the Active case: closing starts only from None or Active, or to
                    // reverse a running In transition.
                    if (_curStatus == StatusEnum.None || _curStatus == StatusEnum.Active || GetCurTransitionDirection() == GuiTransitionManagement.TransitionDirectionEnum.In)
                    {
                        if (completionCallback != null)
                        {
                            eventHandlerTransitionComplete = null;
                            eventHandlerTransitionComplete += completionCallback;
                        }
                        startTransition(GuiTransitionManagement.TransitionDirectionEnum.Out, skipAnim: skipTransition);
                        if (calledFrom != null)
                        {
                            // Passes null as the event data; the selectable that triggered the
                            // close is told it lost selection.
                            calledFrom.OnDeselect(null);
                        }
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Only the transition handlers set this property. It is the sole place the panel object is
    /// disabled.
    /// </summary>
    public virtual StatusEnum CurStatus
    {
        get { return _curStatus; }
        protected set
        {
            _curStatus = value;

            // Activation is not mirrored here; StartTransition in the transition manager
            // re-enables the GameObject instead.
            if (value == StatusEnum.Deactivated)
            {
                gameObject.SetActive(false);
            }
        }
    }

    protected virtual void startTransition(GuiTransitionManagement.TransitionDirectionEnum direction, bool skipAnim)
    {
        // The request is keyed by this gameObject and is removed in both completion handlers, so
        // input stays constrained for the whole transition.
        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(gameObject, new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));
        if (transitionManager != null)
        {
            transitionManager.StartTransition(direction, skipAnim);
        }
    }

    protected virtual void transitionInCompleted()
    {
        // Status is set before the callback runs, so the callback already sees Active.
        CurStatus = StatusEnum.Active;

        if (eventHandlerTransitionComplete != null)
        {
            // The handler is one-shot: it is cleared right after being invoked.
            eventHandlerTransitionComplete(this, null);
            eventHandlerTransitionComplete = null;
        }

        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(gameObject);
    }

    protected virtual void transitionOutCompleted()
    {
        // Setting Deactivated disables the GameObject before the completion callback runs.
        CurStatus = StatusEnum.Deactivated;

        if (eventHandlerTransitionComplete != null)
        {
            eventHandlerTransitionComplete(this, null);
            eventHandlerTransitionComplete = null;
        }

        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(gameObject);
    }

    public GuiTransitionManagement.TransitionDirectionEnum GetCurTransitionDirection()
    {
        // Returns None whenever no transition is running, because stopTransition resets the
        // direction before it calls back.
        return transitionManager.GetCurTransitionDirection();
    }

    protected virtual void clear()
    {
    }

    protected virtual void btnClosePanelClicked()
    {
        close();
    }

    protected bool _isInputDisabled;
    public virtual bool IsInputDisabled 
    {
        get
        {
            return _isInputDisabled;
        }
        // Requires Init to have run, since buttons is filled there. Null entries, such as
        // destroyed buttons, are skipped.
        set
        {
            foreach (Button b in buttons)
            {
                if (b != null)
                {
                    // Toggles only the Button component, so the button stays visible while it
                    // ignores clicks.
                    b.enabled = !value;
                }
            }
            _isInputDisabled = value;
        }
    }

    protected virtual void close()
    {
        // Passes BtnClose as the caller, so the close button receives OnDeselect when the Out
        // transition starts.
        Main.Instance.GuiManager.SetPanelStatus(BtnClose, this, StatusEnum.Deactivated);
    }

    public virtual void RefreshGui()
    {
    }
}
