/*
 * Coordinates the game's GUI from one serializable object. It keeps panels per group so that
 * opening one closes the others, tracks dragged components, and wraps UI event registration. Its
 * per-frame update refreshes mouse raycast hits, pointer-over-GUI, a blink flag and the overlay's
 * visibility, and reads editor-only debug keys. Touch controls are driven from input-constraint
 * and zone events. Dialogue System conversations are started on one of five UI objects chosen by
 * type, with input blocked while they run, and their subtitle and end events are relayed to
 * one-shot listeners.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;

using EventArgs_MainCharChanged = EntityManagement_Characters.EventArgs_MainCharChanged;

using CharactersNameEnum = EntityManagement_Characters.CharactersNameEnum;


/// <summary>
/// Not a MonoBehaviour, so nothing here runs on its own; Init and DoUpdate must be called from
/// outside, and the public fields are set through whatever serializes this object.
/// </summary>
[System.Serializable]
public class GuiManagement
{

	#region Enums 

	/// <summary>
	/// Chooses which of the five DialogueUI_* objects Dialogue_StartConversation activates.
	/// </summary>
	public enum DialogConversationUiTypeEnum
	{
		CharactersTalk,
		Overlay,
		CharactersPhoneChat,
		VideoCall,
		Offscreen
	}

	public enum DialogConversationUiControlType
	{
		UserInput,
		Manual
	}

	#endregion


	#region Public Fields



	public const string Tag_DialogueEntry_OnHistory = "Tag_OnHistory";


    #endregion


    #region Fields




    #region Main Camera & PostProcess

    public Camera GuiCamera;

	#endregion


    #region System Specific Declarations

        #region Prefab Slots

        public Transform InGameOverlayGUI;
		public GuiPanel_Confirmation Panel_Confirmation;

        public GameObject DialogueUI_CustomizedStandard;
        public GameObject DialogueUI_Overlay;
        public GameObject DialogueUI_InGamePhoneChat;
        public GameObject DialogueUI_VideoCall;
        public GameObject DialogueUI_OffScreen;

        #endregion

    #endregion
    /// <summary>
    /// Seconds BlinkState stays false before turning true; BlinkDuration is how long it then stays
    /// true, so 0.3 and 0.3 give a 0.6 second cycle.
    /// </summary>
    public float BlinkInterval = 0.3f;
    public float BlinkDuration = 0.3f;

    #endregion


    #region Private Fields

    #region GuiComponents specific

    #region Status & Transition

    /// <summary>
    /// Used as a set: key and value are the same component, and only the count is read.
    /// </summary>
    private Dictionary < GuiComponent, GuiComponent > draggingComponentsDict = new Dictionary<GuiComponent, GuiComponent >();

    /// <summary>
    /// Per group, the panels this class has activated through SetPanelStatus and not yet
    /// deactivated through it; status changes made directly on a panel do not update this.
    /// </summary>
    private Dictionary < GuiPanel.PanelGroupIdEnum, List < GuiPanel > > openPanels = new Dictionary<GuiPanel.PanelGroupIdEnum, List<GuiPanel> >();

	#endregion

	#endregion

	#region System Specific

        #region Dialogues UI

        /// <summary>
        /// UI component of the last conversation started; Dialogue_CurPanel_SendCommand and
        /// Dialogue_SetTemplate act on it.
        /// </summary>
        private PixelCrushers.DialogueSystem.StandardDialogueUI curDialogueUI;
        [NonSerialized] public PixelCrushers.DialogueSystem.Conversation LastConversationOpen;

        #endregion

	#endregion

	#region EventsRelated

	/// <summary>
	/// Both handlers are one-shot: cleared after they fire and by Dialogue_SystemDoReset.
	/// </summary>
	private EventHandler eventHandler_DialogueConversationAllCompleted;
	private EventHandler eventHandler_DialogueConversationStepCompleted;

	#endregion

	public bool IsPointerOverGui;
    [NonSerialized] public bool BlinkState;
    /// <summary>
    /// A fixed 1000-slot buffer lets RaycastNonAlloc run each frame without allocating; hits beyond
    /// 1000 are dropped, only the first ScreenToWorldRayHitsCounter entries are valid, and they are
    /// not sorted by distance.
    /// </summary>
    [NonSerialized] public RaycastHit[] ScreenToWorldRayHits = new RaycastHit[1000];
    [NonSerialized] public int ScreenToWorldRayHitsCounter;
    /// <summary>
    /// Time of the last BlinkState switch.
    /// </summary>
    float blinkIntervalLast;
	#endregion

	#region Public Methods

	#region Status Related

	#region Base Methods

	/// <summary>
	/// Needs Main.Instance's input, character and level managers to exist, since it subscribes to
	/// their events here; the confirmation panel is initialised with no arguments before anything
	/// can open it.
	/// </summary>
	public void Init ()
	{
        if (Panel_Confirmation != null)
        {
            Panel_Confirmation.Init(new object[0]);
        }

		// Touch Controls
		SetTouchControlsState(TouchControlsManagement.VisualStateEnum.Directions_Visible,
								TouchControlsManagement.InputStateEnum.Directions_Enable,
								TouchControlsManagement.LockStateEnum.Unchanged);

		Main.Instance.InputManager.AddListener_InputConstraintUpdated( onInputBlockUpdated );
        Main.Instance.GameManager.EntityManager.Characters.AddListener_CurMainCharacterChanged( onMainCharacterChanged );
        Main.Instance.GameManager.LevelManager.AddListener_ZoneIsStarting( onZoneIsStarting );


        /// Expose Lua functions
        PixelCrushers.DialogueSystem.Lua.RegisterFunction("Dialogue_CutScene_SendCommand", this, typeof(GuiManagement).GetMethod("Dialogue_CutScene_SendCommand"));
        // Lets Lua in dialogue entries call these two methods by name; GetMethod finds them by
        // their exact public name, so renaming either method breaks the registration.
        PixelCrushers.DialogueSystem.Lua.RegisterFunction("Dialogue_CurPanel_SendCommand", this, typeof(GuiManagement).GetMethod("Dialogue_CurPanel_SendCommand"));
	}

	public void DialogueSetLanguage(string curSelectedLanguage)
	{
		Localization.Language = curSelectedLanguage;
	}

	/// <summary>
	/// Action buttons appear only on a fresh start: with 0 zone travels and level index 0 both
	/// directions and actions show, while any later zone start shows directions only; directions
	/// are unlocked in both cases.
	/// </summary>
	private void onZoneIsStarting (object sender, EventArgs e)
	{
		// Touch Controls
		float numOfRunningZones = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GetVariable(GameProgressManagement.VariableEnum.TotalZoneTravels).Values[0].FloatValue;
		float curZoneIndex = Main.Instance.GameManager.LevelManager.CurLevel.Index;
		SetTouchControlsState(numOfRunningZones == 0 && curZoneIndex == 0 ? TouchControlsManagement.VisualStateEnum.Directions_And_Actions_Visible : TouchControlsManagement.VisualStateEnum.Directions_Visible,
							TouchControlsManagement.InputStateEnum.Directions_Enable,
							TouchControlsManagement.LockStateEnum.UnlockDirections);
	}

	#region Panel Control

	/// <summary>
	/// Ignores null panels and panels mid-transition, so such a request is dropped, callback
	/// included. Activating a panel first closes every other active or opening panel in its group,
	/// except in ScreenEffect. The final call always goes to the panel's own SetStatus with the
	/// caller's callback.
	/// </summary>
	public void SetPanelStatus (UnityEngine.UI.Selectable callFrom, GuiPanel guiPanel, GuiComponent.StatusEnum wantedStatus, EventHandler completionCallback = null, bool skipTransition = false)
	{
		if (guiPanel == null) return;
		if (guiPanel.GetCurTransitionDirection() != GuiTransitionManagement.TransitionDirectionEnum.None) return;
		

		// InvertStatusIfSame turns a repeated Activate on an active panel into a close, so one
		// button can toggle the panel.
		if (wantedStatus == GuiComponent.StatusEnum.Active 
			&& guiPanel.InvertStatusIfSame 
			&& guiPanel.CurStatus == GuiComponent.StatusEnum.Active)
			wantedStatus = GuiComponent.StatusEnum.Deactivated;

		if (wantedStatus == GuiComponent.StatusEnum.Active)
		{
			if (guiPanel.CurStatus != GuiComponent.StatusEnum.Active)
			{
				// Group lists are created on the first activation in that group.
				if (!openPanels.ContainsKey(guiPanel.PanelGroupID)) openPanels.Add(guiPanel.PanelGroupID, new List<GuiPanel>());

                if (guiPanel.PanelGroupID != GuiPanel.PanelGroupIdEnum.ScreenEffect) // Screen effecct will be used in multiple groups (e.g. "Glitchscreen" will be used in '--Logo', '--MainMenu', etc...)
				{
					// Only one panel of the group can be active at a time
					for (int i = 0; i < openPanels[guiPanel.PanelGroupID].Count; i++)
					{
						GuiPanel openComponent = openPanels[guiPanel.PanelGroupID][i];
						if (openComponent != guiPanel)
						{
							if (openComponent.CurStatus == GuiComponent.StatusEnum.Active || openComponent.GetCurTransitionDirection() == GuiTransitionManagement.TransitionDirectionEnum.Opening)
							{
								// The caller's completion callback belongs to the panel opened
								// below, so the panels closed here get none.
								openComponent.SetStatus(null, GuiComponent.StatusEnum.Deactivated, null, skipTransition);

								// RemoveAt shifts the next panel into slot i, so i-- makes the
								// loop check that slot again. Example: in [A,B,C], removing B at 1
								// moves C to 1, and C is checked next.
								openPanels[guiPanel.PanelGroupID].RemoveAt(i);
								i--;
							}
						}
					}
				}
			    // Guarded by the status check above, so re-activating an active panel does not add
			    // it twice.
			    openPanels[guiPanel.PanelGroupID].Add(guiPanel);
			}
		}
		else
		{
			// Deactivation drops the panel from tracking before its close transition even starts.
			if (openPanels.ContainsKey(guiPanel.PanelGroupID)) openPanels[guiPanel.PanelGroupID].Remove(guiPanel);
		}

		guiPanel.SetStatus(callFrom, wantedStatus, completionCallback, skipTransition);
	}

	/// <summary>
	/// Repeated registrations or removals of the same component are ignored, so one false clears it
	/// however often true was sent.
	/// </summary>
	public void SetComponentDraggingStatus (GuiComponent c, bool status)
	{
		if (status)
		{
            if (!draggingComponentsDict.ContainsKey(c)) draggingComponentsDict.Add(c, c);
		}
		else
		{
			if (draggingComponentsDict.ContainsKey(c)) draggingComponentsDict.Remove(c);
		}
	}

	public bool IsAnyGuiComponentDragging { get { return draggingComponentsDict.Count > 0; } }

	/// <summary>
	/// Only panels tracked in openPanels are checked.
	/// </summary>
	public bool IsAnyOpenPanelTransitioning ()
	{
		foreach (KeyValuePair<GuiPanel.PanelGroupIdEnum, List<GuiPanel>> entry in openPanels)
		{
			foreach (GuiPanel guiPanel in entry.Value)
			{
				if (guiPanel.GetCurTransitionDirection() != GuiTransitionManagement.TransitionDirectionEnum.None) return true;
			}
		}
		return false;
	}

	#endregion

	#region Instatiation Wrapper

	public static T Instantiate <T> (T prefab, Transform parent, params object[] initObjs) where T : GuiComponent
	{
		// The generic Instantiate assumes the clone keeps the prefab's component type T.
		T clone = GameObject.Instantiate(prefab, parent);
		// Init runs on the clone with initObjs before the caller gets it back.
		clone.Init(initObjs);
		return clone;
	}

	/// <summary>
	/// prefab must be a T, or the as-cast yields null and Instantiate receives null.
	/// </summary>
	public static T Instantiate <T> (MonoBehaviour prefab, Transform parent, params object[] initObjs) where T : GuiComponent
	{
		T clone = GameObject.Instantiate(prefab as T, parent);
		clone.Init(initObjs);
		return clone;
	}

	#endregion

	#endregion


	#region Confirmation Panel

	/// <summary>
	/// The array order (ok action, no action, one-button flag, message) is what the panel's
	/// Configure receives. The panel opens without a transition and follows the same group rules as
	/// any SetPanelStatus call.
	/// </summary>
	public void ShowConfirmationDialog (Action actionOk, Action actionNo, bool oneButton, string message = null)
	{
		Panel_Confirmation.Configure(new object[]{actionOk, actionNo, oneButton, message});
		SetPanelStatus(null, Panel_Confirmation, GuiComponent.StatusEnum.Active, null, true);
	}

	#endregion

	#region Updating
	/// <summary>
	/// Raycast hits are refreshed first, so any code reading them after this call sees this frame's
	/// mouse ray.
	/// </summary>
	public void DoUpdate ()
	{
        UpdateScreenRayHits();

		// IsPointer Over GUI
		if (EventSystem.current != null) IsPointerOverGui = EventSystem.current.IsPointerOverGameObject(); else IsPointerOverGui = false;

        updateBlinkInterval();

        if (Application.isEditor)
        {
    		// Editor only: Backspace stops the conversation and raises the completion events, and
    		// End toggles the 4x time multiplier.
    		if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.Backspace, InputManagement.KeyboardEventTypeEnum.Up))
    		{
    			Dialogue_StopConversations(true);
            }
            if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.End, InputManagement.KeyboardEventTypeEnum.Up))
            {
                debug_TimeMultiplierActive = !debug_TimeMultiplierActive;
            }

            // Keeps a pause (timeScale 0) untouched, but in the editor any other time scale is
            // overwritten every frame with 4 or 1.
            Time.timeScale = Time.timeScale > 0 ? (debug_TimeMultiplierActive ? 4f : 1f) : 0;
        }

        // The overlay shows only when nothing is loading, the main menu is not active and the
        // rhythm cut scene is not executing.
        InGameOverlayGUI.gameObject.SetActive(!Main.Instance.LoadManager.IsLoading && Main.Instance.MainMenuManager.Status != GuiComponent.StatusEnum.Active && !Main.Instance.GameManager.LevelManager.CutScenesManager.CutScene_RythmGame.IsExecuting);
    }

    public void UpdateScreenRayHits()
    {
        // A mask of -1 and float.MaxValue make the ray hit every layer at any distance.
        ScreenToWorldRayHitsCounter = Physics.RaycastNonAlloc(Main.Instance.InputManager.MouseScreenToWorldRay, ScreenToWorldRayHits, float.MaxValue, -1);                
    }

    #endregion

    #region Generic GUI Event Handling

	#region Event Registering

	/// <summary>
	/// Adds an EventTrigger when the object has none; each call adds another listener, and the
	/// action runs only for the filtered mouse button.
	/// </summary>
	public void RegisterEvent (GameObject go, EventTriggerType triggerType, UnityEngine.Events.UnityAction<PointerEventData> action, InputManagement.MouseButtonTypeEnum buttonFilter = InputManagement.MouseButtonTypeEnum.Left)
	{
		EventTrigger eventTrigger = go.GetComponent<EventTrigger>();
		if (eventTrigger == null) eventTrigger = go.AddComponent<EventTrigger>();
		eventTrigger.AddListener(triggerType, (x) => {exe_eventRegistered(action, x, buttonFilter);} );
	}

	public void UnRegisterAllEvents (GameObject go)
	{
		// Does nothing when the object has no EventTrigger.
		EventTrigger eventTrigger = go.GetComponent<EventTrigger>();
		if (eventTrigger != null)
		{
			eventTrigger.RemoveAllListeners();
		}
	}

	private void exe_eventRegistered(UnityEngine.Events.UnityAction<PointerEventData> action, PointerEventData x, InputManagement.MouseButtonTypeEnum buttonFilter)
	{
	    // Matches when the filter's integer value equals the pointer's InputButton value, or when
	    // the filter is Any.
	    if ((int)x.button == (int)buttonFilter || buttonFilter == InputManagement.MouseButtonTypeEnum.Any) 
	    {
	        // execute function
	        if (action != null) action(x);
	    }
	}


	/// <summary>
	/// Null buttons are ignored, and a null action makes the click do nothing.
	/// </summary>
	public void RegisterButtonPress (Button btn, UnityEngine.Events.UnityAction action)
	{
		if (btn != null)
		{
			btn.onClick.RemoveListener(action);
			btn.onClick.AddListener(() => {buttonClicked(action);});
		}
	}
	public void RegisterToggleValueChanged (Toggle toggle, UnityEngine.Events.UnityAction<bool> action)
	{
		if (toggle != null)
		{
			toggle.onValueChanged.RemoveListener(action);
			toggle.onValueChanged.AddListener((x) => {toggleValueChanged(action, x);});
		}
	}
	/// <summary>
	/// Removing the same delegate first means calling again with the same action leaves one
	/// registration, not two; the dropdown and input-field methods below follow the same pattern.
	/// </summary>
	public void RegisterSliderValueChanged (Slider slider, UnityEngine.Events.UnityAction<float> action)
	{
		if (slider != null)
		{
			slider.onValueChanged.RemoveListener(action);
			slider.onValueChanged.AddListener(action);
		}
	}

	public void RegisterDropdownValueChanged (Dropdown dropdown, UnityEngine.Events.UnityAction<int> action)
	{
		if (dropdown != null)
		{
			dropdown.onValueChanged.RemoveListener(action);
			dropdown.onValueChanged.AddListener(action);
		}
	}

	public void RegisterInputFieldValueChanged (InputField inputfield, UnityEngine.Events.UnityAction<string> action)
	{
		if (inputfield != null)
		{
			inputfield.onValueChanged.RemoveListener(action);
			inputfield.onValueChanged.AddListener(action);
		}
	}
	public void RegisterInputFieldEndEdit (InputField inputfield, UnityEngine.Events.UnityAction<string> action)
	{
		if (inputfield != null)
		{
			inputfield.onEndEdit.RemoveListener(action);
			inputfield.onEndEdit.AddListener(action);
		}
	}

	#endregion

	#region Event Responses

	private void buttonClicked (UnityEngine.Events.UnityAction action)
	{
		// become callback to another function
		if (action != null) action();
	}

	private void toggleValueChanged (UnityEngine.Events.UnityAction<bool> action, bool state)
	{
		// become callback to another function
		if (action != null) action(state);
	}

	#endregion

	#region Viusal Feedback

	/// <summary>
	/// Applies one enabled or disabled look to whichever of these components the object has: a
	/// CanvasGroup fades to 0.2 alpha when disabled, and image raycasts and control interactability
	/// follow the flag. A null component does nothing.
	/// </summary>
	public static void SetInteractible (Component c, bool interactible, bool visibilityMode = false)
	{
		if (c != null)
		{
			GameObject go = c.gameObject;
			if (go != null)
			{
				// Even when this hides the object, the settings below are still applied, so it is
				// in a consistent state when shown again.
				if (visibilityMode) go.gameObject.SetActive(interactible);

				CanvasGroup cg = go.GetComponent<CanvasGroup>();
				if (cg != null)
				{
					// Alpha
					cg.alpha = interactible ? 1 : .2f;

					// Interactible
					cg.interactable = interactible;
				}

				// RawImage
				RawImage rawImg = go.GetComponent<RawImage>();
				if (rawImg != null)
				{
					// RayCast
					rawImg.raycastTarget = interactible;
				}

				// Image
				Image img = go.GetComponent<Image>();
				if (img != null)
				{
					// RayCast
					img.raycastTarget = interactible;
				}

				// Button
				Button btn = go.GetComponent<Button>();
				if (btn != null)
				{
					// Interactible
					btn.interactable = interactible;
				}

				// Slider
				Slider sld = go.GetComponent<Slider>();
				if (sld != null)
				{
					// Interactible
					sld.interactable = interactible;
				}

				// Inputfield
				InputField inpF = go.GetComponent<InputField>();
				if (inpF != null)
				{
					// Interactible
					inpF.interactable = interactible;
				}

				// Toggle
				Toggle tgl = go.GetComponent<Toggle>();
				if (tgl != null)
				{
					// Interactible
					tgl.interactable = interactible;
				}
			}
		}
	}

    /// <summary>
    /// Two-phase timer driven by DoUpdate. With 0.3 and 0.3, BlinkState turns true at 0.3 s and
    /// false at 0.6 s. Each switch happens on the first frame past its threshold and restarts from
    /// that frame's time, so frame lateness adds up over cycles.
    /// </summary>
    void updateBlinkInterval ()
    {
        if (!BlinkState)
        {
            if (Time.time - blinkIntervalLast >= BlinkInterval)
            {
                blinkIntervalLast = Time.time;
                BlinkState = true;
            }
        }
        else
        {
            if (Time.time - blinkIntervalLast >= BlinkDuration)
            {
                blinkIntervalLast = Time.time;
                BlinkState = false;
            }
        }
    }

	#endregion
	#endregion


    #region Touch Controls

	/// <summary>
	/// When character movement is constrained, all touch input is disabled; otherwise directions
	/// are enabled, and visuals and locks stay as they are.
	/// </summary>
	private void onInputBlockUpdated (object sender, EventArgs e)
	{
		// Touch Controls
		SetTouchControlsState(TouchControlsManagement.VisualStateEnum.Unchanged,
							Main.Instance.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement) ? TouchControlsManagement.InputStateEnum.All_Disable : TouchControlsManagement.InputStateEnum.Directions_Enable,
							TouchControlsManagement.LockStateEnum.Unchanged);
	}

	/// <summary>
	/// Logs every call, then forwards to TouchControlsManager, which must be assigned before Init.
	/// </summary>
	public void SetTouchControlsState (TouchControlsManagement.VisualStateEnum visualState, TouchControlsManagement.InputStateEnum inputState, TouchControlsManagement.LockStateEnum lockState = TouchControlsManagement.LockStateEnum.Unchanged)
	{
        Debug.Log("SetTouchControls - VisualState: " + visualState + "  InputState: " + inputState + "  LockState: " + lockState);
		TouchControlsManager.SetTouchControlsState(visualState, inputState, lockState);
	}

	public TouchControlsManagement.VisualStateEnum GetTouchControlsVisualState ()
	{
		return TouchControlsManager.VisualState;
	}

    public TouchControlsManagement TouchControlsManager;

	#endregion


    #region Dialogues UI

    /// <summary>
    /// Keeps the Dialogue System's player actor in step with the current main character, clearing
    /// every other actor's player flag.
    /// </summary>
    private void onMainCharacterChanged(object sender, EntityManagement_Characters.EventArgs_MainCharChanged e)
    {
		Dialogue_SetCharacterAsPlayer(Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.NameFromEnum, true);
	}

	/// <summary>
	/// Registered for Lua in Init, so Lua numbers arrive as double.
	/// </summary>
	public void Dialogue_CutScene_SendCommand(string cmd, double param)
	{
        Main.Instance.GameManager.LevelManager.CutScenesManager.CutScene_Examine.SendCommand(cmd, param);
	}

	public void Dialogue_CurPanel_SendCommand(string cmd, double param)
	{
        // Assumes the current dialogue UI derives from DialogueSystem_CustomizedBase; otherwise
        // the as-cast yields null and the call throws.
        (curDialogueUI as DialogueSystem_CustomizedBase).SendCommand(cmd, param);
    }

	/// <summary>
	/// Stops without raising events, then drops both listener lists so nothing queued before the
	/// reset fires later.
	/// </summary>
	public void Dialogue_SystemDoReset()
    {
        Dialogue_StopConversations(false);
        eventHandler_DialogueConversationStepCompleted = eventHandler_DialogueConversationAllCompleted = null;
    }

    /// <summary>
    /// With raiseEvents, the completion handler runs after stopping: step listeners fire, and
    /// all-completed listeners fire if no conversation controller remains.
    /// </summary>
    public void Dialogue_StopConversations(bool raiseEvents)
    {
        Dialogue_CurrentConversationClose();

        if (raiseEvents)
        {
            onDialogue_FinishedSubtitle(this, null);
        }
    }

    /// <summary>
    /// Detaches the subtitle handler before stopping, then removes the input constraint that
    /// Dialogue_StartConversation requested under the Dialogue Manager's object.
    /// </summary>
    public void Dialogue_CurrentConversationClose()
    {
		if (DialogueManager.ConversationController != null)
		{
			DialogueManager.ConversationController.ConversationView.FinishedSubtitleHandler -= onDialogue_FinishedSubtitle;
		}
		DialogueManager.StopConversation();
		Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(DialogueManager.instance.gameObject);
	}

    bool debug_TimeMultiplierActive;

	/// <summary>
	/// Matches actors by the enum member's name. With unsetOther the match becomes the only player
	/// and every other actor is cleared; without it, the match is only added.
	/// </summary>
	public void Dialogue_SetCharacterAsPlayer(CharactersNameEnum actorNameEnum, bool unsetOther = true)
	{
		string actorName = actorNameEnum.ToString();

        foreach (Actor actor in DialogueManager.instance.MasterDatabase.actors)
        {
			if (unsetOther)
			{
            	actor.IsPlayer = actor.Name == actorName;
			}
			else
			{
				if (actor.Name == actorName)
				{
            		actor.IsPlayer = true;
				}
			}
        }
    }

    public Field Dialogue_GetDialogueEntryField(DialogueEntry dialogueEntry, string fieldName)
    {
        return Field.Lookup(dialogueEntry.fields, fieldName);
    }

    /// <summary>
    /// Stops any running conversation without events, then activates the UI object for uiType. For
    /// customized UIs it applies the template and optional clearing, and it applies any color or
    /// font overrides. It then blocks input under the Dialogue Manager's object, starts the
    /// conversation and hooks the subtitle handler.
    /// </summary>
    public void Dialogue_StartConversation(string conversationName, int dialogueEntryId = 0, DialogConversationUiTypeEnum uiType = DialogConversationUiTypeEnum.CharactersTalk, DialogConversationUiControlType uiControlType = DialogConversationUiControlType.UserInput, bool clearPrevious = true, int templateIndex = 0, int templateSubIndex = 0, int resumeLastMessages = 0, Color? bgColor = null, Color? fontColor = null, int fontSize = 0)
	{
		// Close lasts dialogue IS MANDATORY FOR THIS INTERLEAVING DESIGN
		Dialogue_StopConversations(false);

		
		GameObject uiGo = null;

		switch (uiType)
		{
            case DialogConversationUiTypeEnum.CharactersTalk:
                // Prefab slots are read through Main.Instance.GuiManager rather than this
                // instance's own fields.
                uiGo = Main.Instance.GuiManager.DialogueUI_CustomizedStandard;
                break;
                  
            case DialogConversationUiTypeEnum.Overlay:
                uiGo = Main.Instance.GuiManager.DialogueUI_Overlay;
                break;   

            case DialogConversationUiTypeEnum.CharactersPhoneChat:
                uiGo = Main.Instance.GuiManager.DialogueUI_InGamePhoneChat;

                // Only the phone chat UI takes resumeLastMessages, and it is set before the UI is
                // activated below.
                uiGo.GetComponent<DialogueSystem_PhoneChatDialogueUI>().ResumeLastMessagesOnOpen = resumeLastMessages;

                break;
                
            case DialogConversationUiTypeEnum.VideoCall:
                uiGo = Main.Instance.GuiManager.DialogueUI_VideoCall;

                break;

            case DialogConversationUiTypeEnum.Offscreen:
                uiGo = Main.Instance.GuiManager.DialogueUI_OffScreen;
                break;
        }

        // Forces full opacity on the chosen UI before it is activated.
        CanvasGroup cg = uiGo.GetComponent<CanvasGroup>();
		if (cg != null)
		{
			cg.alpha = 1;
		}

		DialogueManager.UseDialogueUI(uiGo); // Activate the dialogue UI
        curDialogueUI = uiGo.GetComponent<PixelCrushers.DialogueSystem.StandardDialogueUI>();
        if (curDialogueUI != null)
        {
			// Template
			DialogueSystem_CustomizedBase _curDialogueUICustomized = curDialogueUI as DialogueSystem_CustomizedBase;
			if (_curDialogueUICustomized != null)
			{
				_curDialogueUICustomized.CurTemplateIndex = templateIndex;
				_curDialogueUICustomized.CurTemplateSubIndex = templateSubIndex;

				if (clearPrevious)
				{
					// Clear Dialogue Lines Conatiner
					_curDialogueUICustomized.Clear();
				}
			}

			// Colors
			DialogueSystemCustomizedSubtitlePanel npcSubtitlePanel = curDialogueUI.conversationUIElements.defaultNPCSubtitlePanel as DialogueSystemCustomizedSubtitlePanel;
			if (fontColor.HasValue)
			{
				npcSubtitlePanel.SetOriginalFontColor(fontColor.Value);
			}
			if (bgColor.HasValue)
			{
				npcSubtitlePanel.SetBgColor(bgColor.Value);
			}
			// A size of 0 or less leaves the font size unchanged.
			if (fontSize > 0)
			{
				npcSubtitlePanel.subtitleText.uiText.fontSize = fontSize;
			}
        }

        /// Input Block
        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(DialogueManager.instance.gameObject,
            new InputManagement.InputConstraints(InputManagement.InputConstraints.ConstraintScopeEnum.InvokingObj, true, true, true));

        // Null when the database has no conversation by that name.
        LastConversationOpen = DialogueManager.instance.MasterDatabase.GetConversation(conversationName);
        // An entry id above 0 is passed on as id + 1 (5 becomes 6); 0 or less passes -1.
        DialogueManager.StartConversation(conversationName, null, null, dialogueEntryId > 0 ? dialogueEntryId + 1 : -1);

		// If no conversation started, the completion handler runs at once, which lifts the input
		// block and fires all-completed listeners.
		if (DialogueManager.ConversationController != null)
		{
			DialogueManager.ConversationController.ConversationView.FinishedSubtitleHandler += onDialogue_FinishedSubtitle;
		}
        else
        {
            // On No conversation found, finish everything
            onDialogue_FinishedSubtitle(this, null);
        }
	}

    /// <summary>
    /// dialogueEntryIndex is a position in the entry list, not an entry id, and an out-of-range
    /// index throws. A missing conversation logs an error and returns an empty string.
    /// </summary>
    public string Dialogue_GetConversationText(string conversationName, int dialogueEntryIndex = 0)
	{
        Conversation conv = DialogueManager.Instance.MasterDatabase.GetConversation(conversationName);

		if (conv != null)
		{
            return conv.dialogueEntries[dialogueEntryIndex].currentDialogueText;
        }
        else
        {
            Debug.LogError("Dialogue conversation: " + conversationName + " entry: " + dialogueEntryIndex + "  not found!");
            return string.Empty;
        }
    }

	/// <summary>
	/// With an empty name, returns whether any conversation is running; otherwise compares the
	/// named conversation's id with the running one's, and returns false when nothing runs.
	/// </summary>
	public bool Dialogue_IsConversationPlaying(string conversationName)
	{
        ConversationState curConvState = DialogueManager.CurrentConversationState;
        if (curConvState != null)
        {
            if (String.IsNullOrEmpty(conversationName)) return DialogueManager.ConversationController != null;

            Conversation conv = DialogueManager.instance.MasterDatabase.GetConversation(conversationName);
            if (conv != null)
            {
                return conv.id == DialogueManager.ConversationModel.GetConversationID(curConvState);
            }
			return false;
		}
		else
        {
			return false;
		}
	}

	#region Dialogue Listeners

	/// <summary>
	/// Listeners add up until the conversation ends, then all run once and are cleared.
	/// </summary>
	public void AddListener_DialogueConversationAllCompleted(EventHandler callback)
	{
		eventHandler_DialogueConversationAllCompleted += callback;
	}

    public void AddListener_DialogueConversationSubTitleCompleted(EventHandler callback)
    {
		eventHandler_DialogueConversationStepCompleted += callback;
	}

    /// <summary>
    /// Step listeners fire on every finished subtitle. Only when the conversation controller is
    /// gone does this lift the input block and fire the all-completed listeners. Both lists are
    /// cleared after invoking, so each callback needs re-adding for the next event.
    /// </summary>
    private void onDialogue_FinishedSubtitle(object sender, EventArgs e)
	{
		// Dialogue line/subtitle is completed
		if (eventHandler_DialogueConversationStepCompleted != null)
		{
            eventHandler_DialogueConversationStepCompleted(this, null);
			eventHandler_DialogueConversationStepCompleted = null;
		}

        
        if (null == DialogueManager.ConversationController)
        {
            // Dialogue tree/conversation is completed
            Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(DialogueManager.instance.gameObject);

            if (eventHandler_DialogueConversationAllCompleted != null)
            {
                eventHandler_DialogueConversationAllCompleted(this, null);
                eventHandler_DialogueConversationAllCompleted = null;
            }
        }
	}

    #endregion

    #region Dialogue Templates
    
    /// <summary>
    /// Does nothing unless the current dialogue UI is a DialogueSystem_CustomizedBase.
    /// </summary>
    public void Dialogue_SetTemplate(int templateIndex, int templateSubIndex, bool animateTransition)
    {
		DialogueSystem_CustomizedBase _curDialogueUICustomized = curDialogueUI as DialogueSystem_CustomizedBase;
		if (_curDialogueUICustomized != null)
		{
			_curDialogueUICustomized.ApplyDialogueTemplate(templateIndex, templateSubIndex, animateTransition);
		}
	}

	#endregion

	#endregion

	#endregion

	#endregion
}
