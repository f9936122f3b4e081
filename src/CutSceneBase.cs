using Dalsato.TimelineEzEvents;
using System;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Events;

/// <summary> Handles the playing of a timeline cutscene. </summary>
public class CutSceneBase : CommandsDispatching
{
    #region VARIABLES

    /////////////////////////////////////////////////////////////////////////
    protected CutSceneBase resumeCutsceneOnFinish = null;

    /// <summary> Animator component attached to the gameobject. </summary>
    protected Animator animator;

    /////////////////////////////////////////////////////////////////////////
    protected Boolean hasExecutedOnce = false;

    /////////////////////////////////////////////////////////////////////////
    protected float executionStartTime;

    /////////////////////////////////////////////////////////////////////////
    protected Boolean _isExecuting = false;

    /////////////////////////////////////////////////////////////////////////
    protected Boolean hasFinished = false;

    /////////////////////////////////////////////////////////////////////////
    public Boolean OnExecute_HideBtnContinue = true;

    /////////////////////////////////////////////////////////////////////////
    public Boolean OnInit_Deactivate = true;

    /////////////////////////////////////////////////////////////////////////
    public Boolean OnFinish_Deactivate = true;

    /////////////////////////////////////////////////////////////////////////
    public Boolean OnDisable_Finish = true;

    /////////////////////////////////////////////////////////////////////////
    public Transform AssetsContainer;

    /////////////////////////////////////////////////////////////////////////
    public Button[] Buttons;

    /////////////////////////////////////////////////////////////////////////
    public ButtonTimelineConfiguration[] ButtonsTimlineConfig;

    /////////////////////////////////////////////////////////////////////////
    protected GuiPanel[] guiPanels;

    /////////////////////////////////////////////////////////////////////////
    public Boolean HideTouchControls = true;

    /////////////////////////////////////////////////////////////////////////
    #endregion VARIABLES

    /// <summary> Attached to the delegate of the cutscene finish. </summary>
    private EventHandler eventHandlerFinish = null;

    /////////////////////////////////////////////////////////////////////////
    protected Boolean _isInputDisabled = false;

    /////////////////////////////////////////////////////////////////////////
    public GameVirtualCamera[] VirtualCameras;

    /////////////////////////////////////////////////////////////////////////
    private TouchControlsManagement.VisualStateEnum touchControlPrevVisualState;

    /////////////////////////////////////////////////////////////////////////
    public TimelineEzEventsContainer EzEvents_OnExecution;

    /////////////////////////////////////////////////////////////////////////
    public TimelineEzEventsContainer EzEvents_OnFinish;

    /////////////////////////////////////////////////////////////////////////
    private EventHandler<EventArgs_ButtonTimelineControl>[] eventHandlers_BtnTimelineControl;

    /////////////////////////////////////////////////////////////////////////
    public class ButtonTimelineConfiguration
    {
        /// <summary>
        /// Index into Buttons; also passed back in EventArgs_ButtonTimelineControl so a handler can
        /// find its own configuration.
        /// </summary>
        public int BtnIndex = 0;
        /// <summary>
        /// Target time handed to Timeline_GotoTime; with RelativeTime set it is passed along as
        /// relative rather than absolute.
        /// </summary>
        public double TimelineTime = 0f;
        public Boolean RelativeTime = false;
        public int TrackIndex = 0;
        public Boolean TrackEnabled = false;
        /// <summary>
        /// Only read by onBtnClickTimelineControlPlay; the other constructors leave it at the enum
        /// default.
        /// </summary>
        public TimelinePlayStatusEnum PlayStatus;
        public GameProgressManagement.VariableEnum VariableToWrite;
        /// <summary>
        /// Written into the first value slot of the progress variable when the button is pressed.
        /// </summary>
        public float VariableToWriteValue = 0;

        /////////////////////////////////////////////////////////////////////////
        public ButtonTimelineConfiguration(int btnIndex, GameProgressManagement.VariableEnum variableToWrite, float value)
        {
            BtnIndex = btnIndex;
            VariableToWrite = variableToWrite;
            VariableToWriteValue = value;
        }

        /////////////////////////////////////////////////////////////////////////
        public ButtonTimelineConfiguration(int btnIndex, TimelinePlayStatusEnum playStatus)
        {
            BtnIndex = btnIndex;
            PlayStatus = playStatus;
        }

        /////////////////////////////////////////////////////////////////////////
        public ButtonTimelineConfiguration(int btnIndex, double timelineTime, Boolean relativeTime)
        {
            BtnIndex = btnIndex;
            TimelineTime = timelineTime;
            RelativeTime = relativeTime;
        }

        /////////////////////////////////////////////////////////////////////////
        public ButtonTimelineConfiguration(int btnIndex, int trackIndex, Boolean trackEnable, double timelineTime, Boolean relativeTime)
        {
            BtnIndex = btnIndex;
            TrackIndex = trackIndex;
            TrackEnabled = trackEnable;
            TimelineTime = timelineTime;
            RelativeTime = relativeTime;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public class EventArgs_ButtonTimelineControl : EventArgs
    {
        public EventArgs_ButtonTimelineControl(int btnIndex)
        {
            BtnIndex = btnIndex;
        }
        public int BtnIndex = -1;
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void Init()
    {
        // Set Animator component.
        animator = GetComponent<Animator>();

        /////////////////////////////////////////////////////////////////////////
        // Get inner GuiPanels and call their Init method.
        guiPanels = GetComponentsInChildren<GuiPanel>(true);
        // Includes inactive children, because the cutscene may already be deactivated when Init
        // runs.
        foreach (GuiPanel pan in guiPanels)
        {
            pan.Init();
        }

        /////////////////////////////////////////////////////////////////////////
        // Resize the "ButtonsTimlineConfig" so that it matches the amound of buttons that are set for this CutScene.
        ButtonsTimlineConfig = new ButtonTimelineConfiguration[Buttons.Length];

        // Resize the event handlers array so that it matches the amound of buttons that are set for this CutScene.
        eventHandlers_BtnTimelineControl = new EventHandler<EventArgs_ButtonTimelineControl>[Buttons.Length];

        // Register the button press actions for the buttons in this CutScene.
        for (int i = 0; i < Buttons.Length; i++)
        {
            if (Buttons[i] != null)
            {
                int inner_i = i;
                // Copies the loop index so each lambda keeps its own button index instead of
                // sharing the final value of i.
                UnityAction action = () => { this.onBtnClicked(inner_i); };
                Main.Instance.GuiManager.RegisterButtonPress(Buttons[i], action);

                // Set the button active.
                Buttons[inner_i].gameObject.SetActive(true);
            }
        }

        /////////////////////////////////////////////////////////////////////////
        // Initialize the timeline events containers.
        EzEvents_OnExecution.Init();
        // Both containers must be initialised before Execute or finish invokes them.
        EzEvents_OnFinish.Init();

        ////////////////////////////////////////////////////////////////////////
        // Subscribe to the InputManager input block updated callback to update the IsInputDisabled property accordingly.
        Main.Instance.InputManager.AddListener_InputConstraintUpdated(this.onInputBlockUpdated);

        /////////////////////////////////////////////////////////////////////////
        // Iterate this cutscene children's "GameVirtualCamera" and execute their Init method.
        foreach (GameVirtualCamera vCam in VirtualCameras)
        {
            if (vCam != null)
            {
                vCam.Init();
            }
        }

        /////////////////////////////////////////////////////////////////////////
        // Set this cutscene inactive.
        if (OnInit_Deactivate)
        {
            // Done last so every child above is initialised while the object is still active.
            gameObject.SetActive(false);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void DoReset()
    {
        // Clears the pending button handlers and the finish delegate so a later run does not fire
        // stale callbacks.
        RemoveAllListeners();
        _isExecuting = false;
        // Set to true so a following OnDisable does not call finish a second time.
        hasFinished = true;

        // Stop the TimelineComponent
        Director.Stop();
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void RemoveAllListeners()
    {
        // Set the delegate for the cutscene finish to null.
        eventHandlerFinish = null;

        /////////////////////////////////////////////////////////////////////////
        // Set all the button delegates to null.
        for (int i = 0; i < this.eventHandlers_BtnTimelineControl.Length; i++)
        {
            eventHandlers_BtnTimelineControl[i] = null;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_Finish()
    {
        finish();
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void Resume()
    {
        if (Director != null)
        {
            // Resume the Timeline.
            Director.Resume();
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void Pause()
    {
        if (Director != null)
        {
            // Pause the Timeline.
            Director.Pause();
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual Boolean IsExecuting
    {
        get { return this._isExecuting; }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_BtnContinue(Boolean enabled)
    {
        // Buttons may hold null entries; Init skips them, but this loop passes them on unchanged.
        for (int i = 0; i < this.Buttons.Length; i++)
        {
            GuiManagement.SetInteractible(this.Buttons[i], enabled);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_BtnContinue(int btnIndex, Boolean enabled)
    {
        // btnIndex must be within Buttons, otherwise an index exception is thrown.
        GuiManagement.SetInteractible(this.Buttons[btnIndex], enabled);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_BtnWriteProgressVar(int btnIndex, GameProgressManagement.VariableEnum variableToWrite, float valueToWrite)
    {
        // Replace the ButtonTimelineConfiguration for this index.
        this.ButtonsTimlineConfig[btnIndex] = new ButtonTimelineConfiguration(btnIndex, variableToWrite, valueToWrite);

        // Set the button control delegate for this index.
        this.eventHandlers_BtnTimelineControl[btnIndex] += this.onBtnClickTimelineWriteValue;

        /////////////////////////////////////////////////////////////////////////
        // Put the timeline on pause while it waits for the user input to resume it.
        this.Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_BtnTimelineControlPlay(int btnIndex, TimelinePlayStatusEnum playStatus)
    {
        // Replace the ButtonTimelineConfiguration for this index.
        this.ButtonsTimlineConfig[btnIndex] = new ButtonTimelineConfiguration(btnIndex, playStatus);

        // Set the button control delegate for this index.
        this.eventHandlers_BtnTimelineControl[btnIndex] += this.onBtnClickTimelineControlPlay;

        /////////////////////////////////////////////////////////////////////////
        // Put the timeline on pause while it waits for the user input to resume it.
        this.Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_BtnTimelineControlTime(int btnIndex, double timelineTime, Boolean relative)
    {
        // Replace the ButtonTimelineConfiguration for this index.
        this.ButtonsTimlineConfig[btnIndex] = new ButtonTimelineConfiguration(btnIndex, timelineTime, relative);

        // Set the button control delegate for this index.
        this.eventHandlers_BtnTimelineControl[btnIndex] += this.onBtnClickTimelineControlTime;

        /////////////////////////////////////////////////////////////////////////
        // Put the timeline on pause while it waits for the user input to resume it.
        this.Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_BtnTimelineControlTrack(int btnIndex, int trackIndex, Boolean enable, float gotoTime, Boolean relativeTime)
    {
        Debug.Log("CutScene_BtnTimelineControlTrack btn: " + btnIndex);

        // Replace the ButtonTimelineConfiguration for this index.
        this.ButtonsTimlineConfig[btnIndex] = new ButtonTimelineConfiguration(btnIndex, trackIndex, enable, gotoTime, relativeTime);

        // Set the button control delegate for this index.
        this.eventHandlers_BtnTimelineControl[btnIndex] += this.onBtnClickTimelineControlBlenderTrack;

        /////////////////////////////////////////////////////////////////////////
        // Put the timeline on pause while it waits for the user input to resume it.
        this.Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_VirtualCamera_SetFollowObject(int camIndex, UnityEngine.Object followObj, float blendDuration)
    {
        var followTransform = ((GameObject)followObj).GetComponent<Transform>();

        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetFollowObject(this.VirtualCameras[camIndex], followTransform, blendDuration);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_VirtualCamera_SetFollowCharacter(int camIndex, EntityManagement_Characters.CharactersNameEnum characterName, float blendDuration)
    {
        var followTransform = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(characterName).transform;

        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetFollowObject(this.VirtualCameras[camIndex], followTransform, blendDuration);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void CutScene_VirtualCamera_SetConfines(int camIndex, UnityEngine.Object confinesObj)
    {
        var polyCollider = ((GameObject)confinesObj).GetComponent<PolygonCollider2D>();

        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetConfines(this.VirtualCameras[camIndex], polyCollider);
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void VirtualCamera_CutSceneGivePriority(int index, float blendTime)
    {
        CameraGame.VirtualCamera_GivePriorityToCutScene(VirtualCameras[index], blendTime);
        CameraGame.VirtualCamera_UpdateLiveCamera();
    }

    public virtual void VirtualCamera_CutSceneRemoveAllPriority(float blendTime)
    {
        CameraGame.VirtualCamera_GivePriorityToDefault(blendTime);
        CameraGame.VirtualCamera_UpdateLiveCamera();
    }

    /////////////////////////////////////////////////////////////////////////
    protected virtual void onInputBlockUpdated(object sender, EventArgs e)
    {
        this.IsInputDisabled = Main.Instance.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.Cutscenes);
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClickTimelineWriteValue(System.Object sender, EventArgs_ButtonTimelineControl e)
    {
        if (this.ButtonsTimlineConfig[e.BtnIndex] != null)
        {
            // Only the first value slot of the variable is written.
            Main.Instance.GameManager.GameProgressManager.GetVariable(this.ButtonsTimlineConfig[e.BtnIndex].VariableToWrite).Values[0].FloatValue = this.ButtonsTimlineConfig[e.BtnIndex].VariableToWriteValue;

            // Play/Resume the Timeline.
            Timeline_PlayControl(TimelinePlayStatusEnum.Resume);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClickTimelineControlPlay(System.Object sender, EventArgs_ButtonTimelineControl e)
    {
        if (this.ButtonsTimlineConfig[e.BtnIndex] != null)
        {
            // Call this method to change the state of the timeline.
            Timeline_PlayControl(this.ButtonsTimlineConfig[e.BtnIndex].PlayStatus);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClickTimelineControlTime(System.Object sender, EventArgs_ButtonTimelineControl e)
    {
        if (this.ButtonsTimlineConfig[e.BtnIndex] != null)
        {
            // The timeline's play state is left unchanged here; only the time moves.
            Timeline_GotoTime(this.ButtonsTimlineConfig[e.BtnIndex].TimelineTime, this.ButtonsTimlineConfig[e.BtnIndex].RelativeTime);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClickTimelineControlBlenderTrack(System.Object sender, EventArgs_ButtonTimelineControl e)
    {
        if (this.ButtonsTimlineConfig[e.BtnIndex] != null)
        {
            // Order matters: the track state is set, playback resumed and the time moved, then
            // Evaluate applies that frame at once rather than on the next update.
            Track_TransformBlender_EnableState(this.ButtonsTimlineConfig[e.BtnIndex].TrackIndex, this.ButtonsTimlineConfig[e.BtnIndex].TrackEnabled);
            Timeline_PlayControl(TimelinePlayStatusEnum.Resume);
            Timeline_GotoTime(this.ButtonsTimlineConfig[e.BtnIndex].TimelineTime, this.ButtonsTimlineConfig[e.BtnIndex].RelativeTime);
            this.Director.Evaluate();
        }
    }

    /////////////////////////////////////////////////////////////////////////
    protected virtual void onBtnClicked(int btnIndex)
    {
        // Null until Init has run, so a click arriving before Init is ignored.
        if (eventHandlers_BtnTimelineControl != null)
        {
            // A button with no pending handler still clears every configuration below.
            if (eventHandlers_BtnTimelineControl[btnIndex] != null)
            {
                eventHandlers_BtnTimelineControl[btnIndex](this, new EventArgs_ButtonTimelineControl(btnIndex));
            }

            // Reset all of the button event handlers and configuration.
            for (int i = 0; i < eventHandlers_BtnTimelineControl.Length; i++)
            {
                eventHandlers_BtnTimelineControl[i] = null;
            }

            for (int i = 0; i < ButtonsTimlineConfig.Length; i++)
            {
                ButtonsTimlineConfig[i] = null;
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void AddListener_Finish(EventHandler callback)
    {
        this.eventHandlerFinish += callback;
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual void Execute(int levelIndex=-1, CutSceneBase cutSceneResumeOnFinish = null, params UnityEngine.Object[] objs)
    {
        // A second Execute while running is ignored, so the resume target and finish listeners
        // from the first call stay in effect.
        if (this._isExecuting)
        {
            return;
        }

        resumeCutsceneOnFinish = cutSceneResumeOnFinish;

        if (HideTouchControls)
        {
            // Saved here so finish can restore exactly the state that was present before this
            // cutscene began.
            touchControlPrevVisualState = Main.Instance.GuiManager.GetTouchControlsVisualState();
            Main.Instance.GuiManager.SetTouchControlsState(TouchControlsManagement.VisualStateEnum.Directions_NotVisible, TouchControlsManagement.InputStateEnum.Unchanged, TouchControlsManagement.LockStateEnum.Unchanged);
        }

        /////////////////////////////////////////////////////////////////////////
        // Record the starting time in seconds to handle skipping with callback.
        executionStartTime = Time.time;

        /////////////////////////////////////////////////////////////////////////
        // Set the bool so that other methods know that this cutscene needs to be finished before loading another one.
        hasFinished = false;

        /////////////////////////////////////////////////////////////////////////
        // This could be set true te be deactivated by the finish method but for just in case we set it true here.
        gameObject.SetActive(true);

        /////////////////////////////////////////////////////////////////////////
        // Set the btn continue inactive.
        if (OnExecute_HideBtnContinue)
        {
            this.CutScene_BtnContinue(false);
        }

        /////////////////////////////////////////////////////////////////////////
        // Start the Timeline.
        Director.Play();

        // Rewinds after Play so a replay starts from the initial time and not from where a
        // previous run stopped.
        Director.time = Director.initialTime;
        this.EzEvents_OnExecution.InvokeEvents();

        /////////////////////////////////////////////////////////////////////////
        // Set the bool to indicate the executing state.
        _isExecuting = true;

        /////////////////////////////////////////////////////////////////////////
        // Set the bool to know that the cutscene has been executed.
        hasExecutedOnce = true;
    }

    /////////////////////////////////////////////////////////////////////////
    protected virtual void finish()
    {
        // The flags are cleared first so the OnDisable caused by the deactivation below does not
        // call finish again.
        _isExecuting = false;
        hasFinished = true;

        if (HideTouchControls)
        {
            Main.Instance.GuiManager.SetTouchControlsState(touchControlPrevVisualState, TouchControlsManagement.InputStateEnum.Unchanged, TouchControlsManagement.LockStateEnum.Unchanged);
        }

        /////////////////////////////////////////////////////////////////////////
        // Invoke the events at the end of the cutscene time line.
        EzEvents_OnFinish.InvokeEvents();

        /////////////////////////////////////////////////////////////////////////
        // Call the delegate that was binded at the "Execute" method.
        if (eventHandlerFinish != null)
        {
            // Called before the input constraint is removed and before deactivation, so listeners
            // still see the cutscene active. Cleared first, so a later run does not call them again.
            EventHandler finishHandlers = eventHandlerFinish;
            eventHandlerFinish = null;
            finishHandlers(this, null);
        }

        /////////////////////////////////////////////////////////////////////////
        // Remove the cut scene input constraint.
        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(gameObject);

        /////////////////////////////////////////////////////////////////////////
        // Set this cutscene inactive.
        if (OnFinish_Deactivate)
        {
            this.gameObject.SetActive(false);
        }

        /////////////////////////////////////////////////////////////////////////
        // Resume the previous Cutscene.
        if (resumeCutsceneOnFinish != null)
        {
            // Resume is called last, after this cutscene has been cleaned up and deactivated.
            resumeCutsceneOnFinish.Resume();
        }
    }

    /////////////////////////////////////////////////////////////////////////
    protected virtual void OnDisable()
    {
        // Check to avoid the cutscene to call the finish method on disable when already finished or when shutting down the application (becomes null).
        if (!Main.ApplicationQuitting && this.OnDisable_Finish && _isExecuting && !hasFinished)
        {
            // Guards against finishing twice and against touching Main while the application is
            // shutting down.
            finish();
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public virtual Boolean IsInputDisabled 
    {
        get { return _isInputDisabled; }

        /////////////////////////////////////////////////////////////////////////
        // Set the GuiPanels disabled accordingly.
        set { foreach (var pan in guiPanels) { pan.IsInputDisabled = value; } _isInputDisabled = value; } 
    }
}
