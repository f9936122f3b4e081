/*
 * Drives a GUI component's open and close transitions. It uses either a legacy Animation reduced
 * to the In and Out clips, or an Animator driven by "Open" and "Close" triggers. StartTransition
 * activates the object and starts the clip or trigger. Update runs each frame, and at once when
 * skipping; it polls for the end and calls stopTransition, which snaps legacy clips to their last
 * frame, resets the direction to None and invokes the In or Out callback given to Init. Each step
 * also applies the scale multiplier and relative position fields to the linked component.
 */
using System;
using System.Linq;
using UnityEngine;

public class GuiTransitionManagement : MonoBehaviour
{
    public enum AnimationControllerTypeEnum
    {
        LegacyScaledTime,
        Animator,
    }

    public enum TransitionDirectionEnum
    {
        None = -1,
        /// <summary>
        /// In and Out double as indexes into legacyAnimClipNames, and None is excluded from
        /// indexing.
        /// </summary>
        In = 0,
        Out = 1,
        /// <summary>
        /// Alias of In, with the same value 0.
        /// </summary>
        Opening = In,
    }

    [Serializable]
    public class TransitionConfiguration
    {
        public AnimationClip TransitionAnim;
        public Vector3 Param0;
    }

    public AnimationControllerTypeEnum AnimControllerType;

    bool skipAnimation = false;

    AnimationClip currentLegacyAnimClip;
    AnimationState legacyAnimState;
    /// <summary>
    /// Reset to None in Init and in stopTransition; it names the transition currently running.
    /// </summary>
    [NonSerialized] public TransitionDirectionEnum CurTransitionDirection;

    // Scaled Time Settings
    [UnityEngine.Serialization.FormerlySerializedAs("TransitionIn")]
    public TransitionConfiguration LegacyTransitionIn;
    // Scaled Time Settings
    [UnityEngine.Serialization.FormerlySerializedAs("TransitionOut")]
    public TransitionConfiguration LegacyTransitionOut;

    bool isTransitioning;

    GuiComponent linkedGuiBase;

    //// Legacy Animation
    Animation linkedLegacyAnimController;

    //// Animator Animation
    Animator linkedAnimController;

    string[] legacyAnimClipNames;

    Action transitionInCompleted;
    Action transitionOutCompleted;

    [HideInInspector] public Vector3 CurLocalScaleMultiplier = new Vector3(1, 1, 1);
    [HideInInspector] public Vector3 CurRelativeNormalizedPosition = Vector3.zero;

    public void Init(GuiComponent guiBase, Animation legacyAnmController, Animator anmController, Action transitionInComplete, Action transitionOutComplete)
    {
        linkedGuiBase = guiBase;
        this.linkedLegacyAnimController = legacyAnmController;
        this.linkedAnimController = anmController;
        transitionInCompleted = transitionInComplete;
        transitionOutCompleted = transitionOutComplete;
        // Init must run before StartTransition, which uses linkedGuiBase and, in legacy mode,
        // legacyAnimClipNames.
        CurTransitionDirection = TransitionDirectionEnum.None;

        switch (AnimControllerType)
        {
            case AnimationControllerTypeEnum.LegacyScaledTime:
                if (linkedLegacyAnimController != null)
                {
                    // Every clip already on the Animation is removed first, so that only the In
                    // and Out clips remain and their enumeration order can map onto the direction
                    // values. The states are listed before removing, as removing shifts the rest.
                    foreach (AnimationState state in linkedLegacyAnimController.Cast<AnimationState>().ToList())
                    {
                        linkedLegacyAnimController.RemoveClip(state.name);
                    }
                    // Clip order sets the index. If only one clip is assigned it lands at index 0,
                    // so only the In direction finds a clip; Out finds none and ends on the next
                    // Update.
                    if (LegacyTransitionIn.TransitionAnim != null) linkedLegacyAnimController.AddClip(LegacyTransitionIn.TransitionAnim, LegacyTransitionIn.TransitionAnim.name);
                    if (LegacyTransitionOut.TransitionAnim != null) linkedLegacyAnimController.AddClip(LegacyTransitionOut.TransitionAnim, LegacyTransitionOut.TransitionAnim.name);

                    // Names are recorded in the Animation's enumeration order, which is what the
                    // direction values index into.
                    legacyAnimClipNames = new string[linkedLegacyAnimController.GetClipCount()];
                    int index = 0;
                    foreach (AnimationState state in linkedLegacyAnimController)
                    {
                        legacyAnimClipNames[index] = state.name;
                        index += 1;
                    }
                }
                break;
            case AnimationControllerTypeEnum.Animator:
                break;
        }
    }

    public TransitionDirectionEnum GetCurTransitionDirection()
    {
        return CurTransitionDirection;
    }

    public void StartTransition(TransitionDirectionEnum dir, bool skipAnim = false)
    {
        skipAnimation = skipAnim;

        // Applies the current scale and position before any state change, without a layout
        // rebuild.
        update();

        // If the same direction is already running it is not restarted. skipAnimation was already
        // updated, though, so a skip request still ends it on the next Update.
        if (isTransitioning)
        {
            if (CurTransitionDirection != dir)
            {
                // A request in the opposite direction first completes the running transition,
                // firing its completion callback, before the new one starts.
                stopTransition();
            }
            else return;
        }

        CurTransitionDirection = dir;
        // The object is re-enabled here, because a deactivated panel has its GameObject disabled.
        linkedGuiBase.gameObject.SetActive(true);
        isTransitioning = true;

        switch (AnimControllerType)
        {
            case AnimationControllerTypeEnum.LegacyScaledTime:
                if (linkedLegacyAnimController != null)
                {
                    legacyAnimState = null;
                    // Guards against None and against an index beyond the recorded clips; in
                    // either case legacyAnimState stays null and Update ends the transition at
                    // once.
                    if (dir != TransitionDirectionEnum.None && (int)dir < legacyAnimClipNames.Length)
                    {
                        currentLegacyAnimClip = linkedLegacyAnimController.GetClip(legacyAnimClipNames[(int)dir]);
                        if (currentLegacyAnimClip != null)
                        {
                            legacyAnimState = linkedLegacyAnimController[currentLegacyAnimClip.name];
                            linkedLegacyAnimController.Play(currentLegacyAnimClip.name);
                        }
                    }
                }
                break;
            case AnimationControllerTypeEnum.Animator:
                if (linkedAnimController != null && dir != TransitionDirectionEnum.None)
                {
                    linkedAnimController.SetTrigger(dir == TransitionDirectionEnum.In ? "Open" : "Close");
                    // Advances the Animator by zero time, so the trigger is evaluated now rather
                    // than on the next animator tick.
                    linkedAnimController.Update(0f);
                }
                break;
        }
        if (skipAnimation)
        {
            // When skipping, the transition ends within this call and the completion callback runs
            // before StartTransition returns.
            Update();
        }
    }

    public void Update()
    {
        if (isTransitioning)
        {
            switch (AnimControllerType)
            {
                case AnimationControllerTypeEnum.LegacyScaledTime:
                    if (!skipAnimation && legacyAnimState != null)
                    {
                        // A legacy transition ends once the clip has stopped or reached its end.
                        // Without a clip state, it ends on the first poll.
                        if (!linkedLegacyAnimController.isPlaying || legacyAnimState.normalizedTime >= 1f)
                        {                         
                            stopTransition();
                        }
                    }
                    else
                    {
                        stopTransition();
                    }
                    break;
                case AnimationControllerTypeEnum.Animator:
                    if (!skipAnimation && linkedAnimController != null)
                    {
                        AnimatorStateInfo curState = linkedAnimController.GetCurrentAnimatorStateInfo(0);
                        // An Animator transition ends only when layer 0 is outside any transition
                        // and in a state tagged "idle". States lacking that tag keep it running.
                        if (!linkedAnimController.IsInTransition(0) && curState.IsTag("idle"))
                        {
                            stopTransition();
                        }
                    }
                    else
                    {
                        stopTransition();
                    }
                    break;
            }
            // The parent layout is marked for rebuild only on the step where the transition ended.
            update(!isTransitioning);
        }
    }

    void update(bool rebuildLayout = false)
    {
        linkedGuiBase.SetLocalScale(Vector3.Scale(linkedGuiBase.OriginalLocalScale, CurLocalScaleMultiplier));
        // The position is the original plus Param0 plus CurRelativeNormalizedPosition scaled by
        // Param0, for both directions. With Param0 (0,-100,0), a relative value of -1 yields the
        // original position and 0 yields 100 units lower.
        linkedGuiBase.SetAnchoredPosition(linkedGuiBase.OriginalAnchoredPosition + LegacyTransitionIn.Param0 + Vector3.Scale(CurRelativeNormalizedPosition, LegacyTransitionIn.Param0));

        if (rebuildLayout)
        {
            // Requires the component to have a parent with a RectTransform.
            UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(transform.parent.GetComponent<RectTransform>());
        }
    }

    void stopTransition()
    {
        switch (AnimControllerType)
        {
            case AnimationControllerTypeEnum.LegacyScaledTime:
                if (linkedLegacyAnimController != null)
                {
                    if (legacyAnimState != null)
                    {
                        // Setting normalized time to 1 and sampling applies the clip's final frame
                        // even when it was cut short, before stopping.
                        legacyAnimState.normalizedTime = 1f;
                        linkedLegacyAnimController.Sample();
                        linkedLegacyAnimController.Stop();
                    }
                }
                break;
            case AnimationControllerTypeEnum.Animator:
                break;
        }

        // The direction is captured before reset. The flags are cleared before the callback, so a
        // callback can start a new transition.
        TransitionDirectionEnum curDir = CurTransitionDirection;
        CurTransitionDirection = TransitionDirectionEnum.None;
        isTransitioning = false;

        switch (curDir)
        {
            case TransitionDirectionEnum.In:
                if (transitionInCompleted != null) transitionInCompleted();
                break;
            case TransitionDirectionEnum.Out:
                if (transitionOutCompleted != null) transitionOutCompleted();
                break;
        }
    }
}
