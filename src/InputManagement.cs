/*
 * Per-frame input layer over Unity's Input API. DoUpdate samples the mouse position, the viewport
 * delta, camera rays for the mouse and for touches, the mouse position inside registered canvases
 * and the inside-screen flag, and then advances a small state machine for each mouse button.
 * Queries such as GetMouseButton and GetGameAxis read that sampled state and filter it by whether
 * the pointer is over the GUI. DoFixedUpdate turns arrow keys or the on-screen touch buttons into
 * a horizontal direction for the current main character. That step respects touch locks and the
 * applied InputConstraints bitmask. Init must run before DoUpdate because it allocates the button
 * slots and canvas maps. The any-click and direction-changed listeners are one-shot: each is
 * cleared right after it fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


#region Helpers

[Serializable]
public partial class InputManagement
{
    public enum MouseButtonEventType { Tap, HoldWithThreshold, Hold, Release, Press, Value }
    /// <summary>
    /// Any is -1, so the real buttons map 0 to 4 onto Unity mouse button indices and onto slots of
    /// MouseButtonsDefs; Any has no slot of its own.
    /// </summary>
    public enum MouseButtonTypeEnum { Any = -1, Left, Right, Middle, Backward, Forward }
    public enum KeyboardEventTypeEnum { Hold, Up, Down }
    public enum HoverTypeEnum { Everything, UI, Game }


    /// <summary>
    /// Tracks one mouse button across frames. Its flags are sbyte values of 0 or 1, so
    /// GetMouseButton can return them directly as floats.
    /// </summary>
    public class MouseButtonDef
    {
        /// <summary>
        /// On the first frame a held button passes the time threshold or the mouse moves, the state
        /// goes from None to Started. On the next such frame it goes from Started to Holding. It
        /// returns to None on a release from Holding or on a frame where the button is not held.
        /// </summary>
        public enum HoldingStateEnum { None , Started, Holding }

        private int btn;
        private float time_startPress;
        /// <summary>
        /// This default is always replaced by the constructor's argument.
        /// </summary>
        private float holdingThresholdTime = 0.1f;

        public float Time_Holding;
        public HoldingStateEnum HoldingStateWithThreshold;
        public sbyte Holding;
        public sbyte Pressed;
        public sbyte Released;
        public sbyte Tapped;
        public bool HoldDisabledUntilRelease;
        public float Val;
        private float prevVal;


        public MouseButtonDef(MouseButtonTypeEnum keyEnum, float holdThresholdTime = 0.2f)
        {
            btn = (int)keyEnum;
            holdingThresholdTime = holdThresholdTime;
            // A threshold of zero or less is raised to 0.01 s, so a hold still needs a nonzero
            // time unless the mouse moves.
            if (holdingThresholdTime <= 0)
                holdingThresholdTime = 0.01f;
        }

        /// <summary>
        /// Call once per frame. The one-frame flags are cleared first, so Pressed, Released and
        /// Tapped are 1 only on the frame their event happens.
        /// </summary>
        public void Update()
        {
            Pressed = 0;
            Released = 0;
            Tapped = 0;
            Val = 0;
            Holding = 0;

            if (Input.GetMouseButtonDown(btn))
            {
                time_startPress = Time.unscaledTime;
                Pressed = 1;
                // A new press ends any hold disable, so HoldKeyDisableUntilRelease only lasts
                // until the next press.
                HoldDisabledUntilRelease = false;
            }

            // While the hold is disabled, releases, taps and hold timing are all ignored for this
            // button.
            if (!HoldDisabledUntilRelease)
            {
                // Example with a 0.2 s threshold: a press released after 0.1 s with no mouse
                // movement leaves the state at None, so Tapped is 1. A release while the state is
                // still Started also counts as a tap, and the not-held branch resets the state to
                // None on the next frame.
                if (Input.GetMouseButtonUp(btn))
                {
                    if (HoldingStateWithThreshold == HoldingStateEnum.Holding)
                    {
                        HoldingStateWithThreshold = HoldingStateEnum.None;
                        Released = 1;
                    }
                    else
                    {
                        Tapped = 1;
                    }
                }
                else if (Input.GetMouseButton(btn))
                {
                    // Measured with unscaled time, so time scaling or pausing does not stretch the
                    // hold.
                    Time_Holding = Time.unscaledTime - time_startPress;
                    Holding = 1;

                    // Any mouse movement while the button is held advances the state before the
                    // threshold, so a drag counts as a hold at once. The delta is read from
                    // Main.Instance.InputManager, and DoUpdate computes the delta before it
                    // updates the buttons.
                    if (Time_Holding >= holdingThresholdTime || Main.Instance.InputManager.MouseViewportDeltaMove.magnitude > 0.0001f)
                    {
                        if (!HoldDisabledUntilRelease)
                        {
                            if (HoldingStateWithThreshold == HoldingStateEnum.None)
                            {
                                HoldingStateWithThreshold = HoldingStateEnum.Started;
                            }
                            else if (HoldingStateWithThreshold == HoldingStateEnum.Started)
                            {
                                HoldingStateWithThreshold = HoldingStateEnum.Holding;
                            }
                        }
                    }
                }
                else
                {
                    HoldingStateWithThreshold = HoldingStateEnum.None;
                }
            }


            prevVal = Val;
        }

        /// <summary>
        /// Clears the flags and the threshold state. It does not clear Holding, Time_Holding or
        /// HoldDisabledUntilRelease.
        /// </summary>
        public void Reset()
        {
            Pressed = 0;
            Released = 0;
            Tapped = 0;
            HoldingStateWithThreshold = HoldingStateEnum.None;
            Val = 0;
            prevVal = 0;
        }

        /// <summary>
        /// Drops the current hold so that releasing this press reports neither Released nor Tapped.
        /// </summary>
        public void HoldKeyDisableUntilRelease()
        {
            HoldDisabledUntilRelease = true;
            HoldingStateWithThreshold = HoldingStateEnum.None;
        }
    }


    /// <summary>
    /// A struct, so GetAppliedConstraints hands out a copy. Calling SetSingles, UnSet or
    /// AddListenerUpdated on that copy leaves the manager's stored constraints unchanged.
    /// </summary>
    public struct InputConstraints
    {
        public enum ConstraintScopeEnum { InvokingObj, Global }

        /// <summary>
        /// Powers of two so categories combine; for example CharactersMovement | Cutscenes is 5.
        /// </summary>
        [Flags]
        public enum ConstraintTypeEnum
        {
            None = 0,
            CharactersMovement = 1,
            AnchorPoints = 2,
            Cutscenes = 4
        }

        public ConstraintScopeEnum Scope;
        private ConstraintTypeEnum bitMask;
        private EventHandler eventHandlerUpdated;

        public InputConstraints(
            ConstraintScopeEnum scope,
            bool charMovements = false,
            bool anchorPoints = false,
            bool cutScenes = false)
        {
            {
                // A struct constructor must assign every field before it calls instance methods,
                // so both fields are set before SetSingles runs.
                bitMask = ConstraintTypeEnum.None;
                eventHandlerUpdated = null;

                Scope = scope;
                if (charMovements)
                    SetSingles(ConstraintTypeEnum.CharactersMovement);
                if (anchorPoints)
                    SetSingles(ConstraintTypeEnum.AnchorPoints);
                if (cutScenes)
                    SetSingles(ConstraintTypeEnum.Cutscenes);
            }
        }

        public ConstraintTypeEnum Get()
        {
            return bitMask;
        }

        public void SetAll(ConstraintTypeEnum newBitmask)
        {
            bitMask = newBitmask;
        }

        public void SetSingles(ConstraintTypeEnum bits)
        {
            Helpers.BitSet(ref bitMask, bits);
        }

        public bool IsSet(ConstraintTypeEnum bits)
        {
            return Helpers.BitIsSet(bitMask, bits);
        }

        public void UnSet(ConstraintTypeEnum bits)
        {
            Helpers.BitUnset(ref bitMask, bits);
        }

        public void Clear()
        {
            bitMask = ConstraintTypeEnum.None;
        }

        public void AddListenerUpdated(EventHandler callback)
        {
            eventHandlerUpdated += callback;
        }

        /// <summary>
        /// The sender is a boxed copy of this struct taken at broadcast time.
        /// </summary>
        public void BroadcastUpdated()
        {
            if (eventHandlerUpdated != null)
                eventHandlerUpdated(this, null);
        }
    }
}

#endregion



#region Main

public partial class InputManagement
{
    public Vector2 MouseScreenPosition;
    public Vector2 MouseViewportPosition;
    /// <summary>
    /// Change in viewport units (fractions of the screen) since the previous DoUpdate. The first
    /// call measures from (0, 0).
    /// </summary>
    public Vector2 MouseViewportDeltaMove;
    /// <summary>
    /// Maps each requested canvas to the mouse position last computed in its UI space. The list
    /// gives the iteration order and lets destroyed canvases be found and dropped.
    /// </summary>
    private Dictionary<Canvas, Vector3> mouseUIposInCanvasDict;
    private List<Canvas> mouseUIposInCanvasPosList;
    public Ray MouseScreenToWorldRay;
    /// <summary>
    /// Holds one ray per active touch, in touch order. Slots at or past touchCount keep rays from
    /// earlier frames.
    /// </summary>
    public Ray[] TouchScreenToWorldRays = new Ray[20];
    public bool MouseIsInsideScreen;

    private InputConstraints currentAppliedConstraints;


    public GameObject TouchControls_Left;
    public GameObject TouchControls_Right;


    private bool touchControl_holdingLeft = false;
    private bool touchControl_holdingRight = false;

    // EVENTS ///////////////////////////////////////////////////
    private EventHandler eventHandler_inputControlDirChanged;
    private EventHandler eventHandler_inputAnyClick;
    /////////////////////////////////////////////////////////////

    // GYRO ///////////////////////////////
    public Gyroscope Gyro;
    ///////////////////////////////////////




    private MouseButtonDef[] MouseButtonsDefs;
    /// <summary>
    /// Only x is written, with values -1, 0 or 1. It keeps its value between fixed steps so a
    /// direction change can be detected.
    /// </summary>
    private Vector3 directInputDir;




    #region Init
    public void Init()
    {
        // Ten slots, but only the non-negative enum values get a definition. Slots 5 to 9 stay
        // null, and every loop over the array skips nulls.
        MouseButtonsDefs = new MouseButtonDef[10];
        mouseUIposInCanvasDict = new Dictionary<Canvas, Vector3>();
        mouseUIposInCanvasPosList = new List<Canvas>();

        List<MouseButtonTypeEnum> enumsList = Helpers.EnumGetIterator<MouseButtonTypeEnum>();
        for (int i = 0; i < enumsList.Count; i++)
        {
            float holdingTime = 0.2f;
            if ((int)enumsList[i] >= 0)
            {
                MouseButtonsDefs[(int)enumsList[i]] = new MouseButtonDef(enumsList[i], holdingTime);
            }
        }

        var gyro = Input.gyro;
        if (gyro != null)
            gyro.enabled = true;

        // TOUCH /////////////////////////////////
        Main.Instance.GuiManager.RegisterEvent(TouchControls_Left, EventTriggerType.PointerDown,
            onTouchControls_Left, MouseButtonTypeEnum.Left);
        // Both PointerUp and PointerExit end a touch hold, so sliding a finger off the button
        // stops movement just as lifting it does.
        Main.Instance.GuiManager.RegisterEvent(TouchControls_Left, EventTriggerType.PointerUp,
            onTouchControls_ReleaseLeft, MouseButtonTypeEnum.Left);
        Main.Instance.GuiManager.RegisterEvent(TouchControls_Left, EventTriggerType.PointerExit,
            onTouchControls_ReleaseLeft, MouseButtonTypeEnum.Left);
        Main.Instance.GuiManager.RegisterEvent(TouchControls_Right, EventTriggerType.PointerDown,
            onTouchControls_Right, MouseButtonTypeEnum.Left);
        Main.Instance.GuiManager.RegisterEvent(TouchControls_Right, EventTriggerType.PointerUp,
            onTouchControls_ReleaseRight, MouseButtonTypeEnum.Left);
        Main.Instance.GuiManager.RegisterEvent(TouchControls_Right, EventTriggerType.PointerExit,
            onTouchControls_ReleaseRight, MouseButtonTypeEnum.Left);
        /////////////////////////////////////////
    }

    /// <summary>
    /// Drops both one-shot listeners. It leaves constraints, button state and touch flags as they
    /// are.
    /// </summary>
    public void DoReset()
    {
        eventHandler_inputControlDirChanged = null;
        eventHandler_inputAnyClick = null;
        

    }
    #endregion

    #region Update

    public void DoUpdate()
    {

        MouseScreenPosition = Input.mousePosition;

        // Example: the mouse at (960, 540) on a 1920x1080 screen gives (0.5, 0.5).
        var newViewpos = new Vector2(MouseScreenPosition.x / Screen.width, MouseScreenPosition.y/Screen.height);
        MouseViewportDeltaMove = newViewpos - MouseViewportPosition;
        MouseViewportPosition = newViewpos;
        
        

        MouseScreenToWorldRay = Main.Instance.CameraManager.GameCamera.CameraObj.ScreenPointToRay(MouseScreenPosition);
        if (Input.touchSupported)
        {
            for (int i = 0, iend = Input.touchCount; i < iend; i++)
            {
                TouchScreenToWorldRays[i] =
                    Main.Instance.CameraManager.GameCamera.CameraObj.ScreenPointToRay(Input.touches[i].position);
            }
        }

        // Mouse buttons are updated last because hold detection reads the delta computed just
        // above.
        calculateCanvasUIMousePositions();
        checkMouseInsideScreen();
        updateMouseButtons();


        
    }

    #endregion

    /// <summary>
    /// First drops canvases that were destroyed, which compare equal to null under Unity's rules.
    /// If any were dropped, the map is rebuilt so it holds only the remaining canvases. Then the
    /// screen point is projected onto each canvas's RectTransform plane through the GUI camera, and
    /// the result is stored in that canvas's UI space.
    /// </summary>
    private void calculateCanvasUIMousePositions()
    {
        // Remove canvas lost
        bool refresh = false;
        for (int i = 0; i < mouseUIposInCanvasPosList.Count; i++)
        {
            if (mouseUIposInCanvasPosList[i] == null)
            {
                mouseUIposInCanvasPosList.RemoveAt(i);
                // Steps back so the element that shifted into slot i is checked too.
                i--;
                refresh = true;
            }
        }
        if (refresh)
        {
            mouseUIposInCanvasDict = new Dictionary<Canvas, Vector3>();
            for (int i = 0; i < mouseUIposInCanvasPosList.Count; i++)
            {
                mouseUIposInCanvasDict.Add(mouseUIposInCanvasPosList[i], Vector3.zero);
            }
        }

        for (int i = 0; i < mouseUIposInCanvasPosList.Count; i++)
        {
            Vector3 worldPosFix;

            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                mouseUIposInCanvasPosList[i].GetComponent<RectTransform>(),
                MouseScreenPosition,
                Main.Instance.GuiManager.GuiCamera, out worldPosFix
            );

            mouseUIposInCanvasDict[mouseUIposInCanvasPosList[i]] = Helpers.WorldToUISpace(mouseUIposInCanvasPosList[i], worldPosFix);
        }
    }

    /// <summary>
    /// The first request for a canvas registers it and computes its position at once, so the first
    /// call already returns a current value. Later calls return the value from the latest DoUpdate.
    /// </summary>
    public Vector3 GetMouseUIposition(Canvas canvas)
    {
        if (canvas != null && !mouseUIposInCanvasDict.ContainsKey(canvas))
        {
            mouseUIposInCanvasDict.Add(canvas, Vector3.zero);
            mouseUIposInCanvasPosList.Add(canvas);
            calculateCanvasUIMousePositions();
        }

        return mouseUIposInCanvasDict[canvas];
    }

    #region FixedUpdate

    public void DoFixedUpdate()
    {
        handleDirectPlayerInput();
    }

    #endregion

    /// <summary>
    /// Returns 0 for any axis, keyboard axes included, while the mouse is outside the window or
    /// over the GUI.
    /// </summary>
    public float GetGameAxis(string axis)
    {
        return (MouseIsInsideScreen && !Main.Instance.GuiManager.IsPointerOverGui)
            ? Input.GetAxis(axis)
            : 0f;
    }

    public bool GetKeyboardKey(KeyCode code, KeyboardEventTypeEnum eventType)
    {
        switch (eventType)
        {
            case KeyboardEventTypeEnum.Hold:
                return Input.GetKey(code);
            case KeyboardEventTypeEnum.Up:
                return Input.GetKeyUp(code);
            case KeyboardEventTypeEnum.Down:
                return Input.GetKeyDown(code);
        }

        return false;
    }

    public Touch[] GetMultiTouches()
    {
        return Input.touches;
    }

    public int GetMultiTouchesCount()
    {
        return Input.touchCount;
    }

    /// <summary>
    /// Returns 0 or 1 for the flag events, or Val for Value. The pointer must be inside the screen
    /// unless outsideScreenIsValid is set. The UI filter counts input only over the GUI, and the
    /// Game filter only away from it. Any nonzero result also fires the any-click listeners once
    /// and clears them.
    /// </summary>
    public float GetMouseButton(
        MouseButtonTypeEnum btn,
        MouseButtonEventType btnEventType,
        HoverTypeEnum hoverTypeFilter,
        bool outsideScreenIsValid = false)
    {
        float val = 0f;

        if (MouseIsInsideScreen || outsideScreenIsValid)
        {
            switch (hoverTypeFilter)
            {
                case HoverTypeEnum.Everything:
                    
                    break;
                case HoverTypeEnum.UI:
                    if (!Main.Instance.GuiManager.IsPointerOverGui)
                    {
                        return 0f;
                    }
                    break;
                case HoverTypeEnum.Game:
                    if (Main.Instance.GuiManager.IsPointerOverGui)
                    {
                        return 0f;
                    }
                    break;
                default:
                    break;
            }

            if (btn != MouseButtonTypeEnum.Any)
            {
                MouseButtonDef btnDef = MouseButtonsDefs[(int)btn];
                if (btnDef != null)
                {
                    switch (btnEventType)
                    {
                        case MouseButtonEventType.Tap:
                            val = btnDef.Tapped;
                            break;
                        case MouseButtonEventType.Press:
                            val = btnDef.Pressed;
                            break;
                        case MouseButtonEventType.Release:
                            val = btnDef.Released;
                            break;
                        case MouseButtonEventType.Hold:
                            val = btnDef.Holding;
                            break;
                        case MouseButtonEventType.HoldWithThreshold:
                            val = btnDef.HoldingStateWithThreshold != MouseButtonDef.HoldingStateEnum.None ?
                                1f
                                : 0f;
                            break;
                        case MouseButtonEventType.Value:
                            val = btnDef.Val;
                            break;
                        default:
                            break;
                    }                    
                }
            }
            else
            {
                // Any takes the first button whose query is nonzero.
                for (int i = 0; i < MouseButtonsDefs.Length && val == 0; i++)
                {
                    // Each button is queried with the same filters. Example: Any with Press while
                    // only the right button goes down gives 0 for slot 0 and 1 for slot 1, and the
                    // loop stops. The nested call has already fired the any-click listener, so the
                    // check below finds it cleared.
                    if (MouseButtonsDefs[i] != null)
                        val = GetMouseButton((MouseButtonTypeEnum)i, btnEventType, hoverTypeFilter, outsideScreenIsValid);
                }
            }


            

        }

        if (val != 0 &&
            eventHandler_inputAnyClick != null)
        {
            eventHandler_inputAnyClick(this, null);
            eventHandler_inputAnyClick = null;            
        }

        return val;
    }

    /// <summary>
    /// Inside means x in (0, width] and y in (0, height]. A pointer exactly on the left or bottom
    /// edge, where a coordinate is 0, counts as outside.
    /// </summary>
    public void checkMouseInsideScreen()
    {
        MouseIsInsideScreen = Input.mousePosition.x > 0
                              && Input.mousePosition.x <= Screen.width
                              && Input.mousePosition.y > 0
                              && Input.mousePosition.y <= Screen.height;
    }

    private void updateMouseButtons()
    {
        for (int i = 0; i < MouseButtonsDefs.Length; i++)
        {
            if (MouseButtonsDefs[i] != null)
                MouseButtonsDefs[i].Update();
        }
    }

    #region TouchControls
    /// <summary>
    /// The touch handlers only set flags; handleDirectPlayerInput reads them on the next fixed
    /// step.
    /// </summary>
    private void onTouchControls_Right(UnityEngine.EventSystems.PointerEventData arg0)
    {
        touchControl_holdingRight = true;
    }

    private void onTouchControls_Left(UnityEngine.EventSystems.PointerEventData arg0)
    {
        touchControl_holdingLeft = true;
    }

    private void onTouchControls_ReleaseRight(UnityEngine.EventSystems.PointerEventData arg0)
    {
        touchControl_holdingRight = false;
    }

    private void onTouchControls_ReleaseLeft(UnityEngine.EventSystems.PointerEventData arg0)
    {
        touchControl_holdingLeft = false;
    }

    #endregion

    #region Events
    public void AddListener_InputControlDirectionChanged(EventHandler callback)
    {
        eventHandler_inputControlDirChanged += callback;
    }

    /// <summary>
    /// Fires on the next nonzero GetMouseButton result or left-button release seen in the fixed
    /// step, and is then cleared.
    /// </summary>
    public void AddListener_InputAnyClick(EventHandler callback)
    {
        eventHandler_inputAnyClick += callback;
    }

    public void ClearListeners()
    {
        eventHandler_inputAnyClick = null;
        eventHandler_inputControlDirChanged = null;
    }
    #endregion


    /// <summary>
    /// Runs only when a level exists and its current zone has started. Movement input is read when
    /// CharactersMovement is not constrained, or when a direction-change listener is waiting, so
    /// that listener can see direction changes even under the constraint.
    /// </summary>
    private void handleDirectPlayerInput()
    {
        if (Main.Instance.GameManager.LevelManager.CurLevel == null ||
            !Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.IsStarted)
            return;
        Vector3 oldDir = directInputDir;

        if (Input.GetMouseButtonUp(0) &&
            eventHandler_inputAnyClick != null)
        {
            eventHandler_inputAnyClick(this, null);
            eventHandler_inputAnyClick = null;
        }
        
        if (!Main.Instance.InputManager.GetAppliedConstraints().IsSet(InputConstraints.ConstraintTypeEnum.CharactersMovement) ||
            eventHandler_inputControlDirChanged != null)
        {
            if (Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter != null)
            {
                var moveType = Entity.MoveTypeEnum.Walk;

                // Right wins when both sides are held: with no locks and both arrows down, x is 1.
                // If right is locked, the right branch is false and left can still give -1.
                directInputDir.x = Main.Instance.GuiManager.TouchControlsManager.CanGoRight() &&
                                   (touchControl_holdingRight ||
                                    Main.Instance.InputManager.GetKeyboardKey(KeyCode.RightArrow, KeyboardEventTypeEnum.Hold))
                    ? 1
                    : Main.Instance.GuiManager.TouchControlsManager.CanGoLeft() && (touchControl_holdingLeft ||
                                    Main.Instance.InputManager.GetKeyboardKey(KeyCode.LeftArrow, KeyboardEventTypeEnum.Hold))
                    ? -1
                    : 0;
                

                // Priority: a locked move type from the character, then Shift for Run, then Alt
                // for SlowWalk, and otherwise Walk. Holding Shift and Alt together gives Run.
                if (Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.LockedInputMoveType !=
                    Entity.MoveTypeEnum.None)
                {
                    moveType = Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.LockedInputMoveType;
                }
                else if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.LeftShift, KeyboardEventTypeEnum.Hold) ||
                    Main.Instance.InputManager.GetKeyboardKey(KeyCode.RightShift, KeyboardEventTypeEnum.Hold))
                {
                    moveType = Entity.MoveTypeEnum.Run;
                }
                else if (Main.Instance.InputManager.GetKeyboardKey(KeyCode.LeftAlt, KeyboardEventTypeEnum.Hold) ||
                    Main.Instance.InputManager.GetKeyboardKey(KeyCode.RightAlt, KeyboardEventTypeEnum.Hold))
                {
                    moveType = Entity.MoveTypeEnum.SlowWalk;
                }

                Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.MoveType = moveType;


                // The direction reaches the character only when no listener is waiting and x is
                // nonzero. Releasing the keys does not write a zero direction here.
                if (eventHandler_inputControlDirChanged == null &&
                    directInputDir.x != 0f)
                {
                    AISequence curSequence =
                        Main.Instance.GameManager.AiManager.GetSequence(Main.Instance.GameManager.EntityManager
                            .Characters
                            .CurrentMainCharacter);
                    // A running AI sequence is aborted only if it can be interrupted. Otherwise
                    // the input is ignored for this step.
                    if (curSequence == null ||
                        curSequence.IsInterruptableBy(AISequence.AiSequenceTypeEnum.None, true))
                    {
                        if (curSequence != null)

                            Main.Instance.GameManager.AiManager.AbortSequence(curSequence);

                        if (eventHandler_inputControlDirChanged == null)
                        {
                            Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.DirectControlWantedDir =
                                (Vector2)directInputDir;
                        }
                    }
                }
            }
        }

        // Compared with the previous fixed step's direction. The listener fires once on the first
        // change and is then cleared.
        if (oldDir != directInputDir &&
            eventHandler_inputControlDirChanged != null)
        {
            eventHandler_inputControlDirChanged(this, null);
            eventHandler_inputControlDirChanged = null;
        }

        // Kept while the direction is read, so a listener compares it with the step before; reset
        // while movement is constrained and no listener reads it, so it never goes stale.
        if (Main.Instance.InputManager.GetAppliedConstraints().IsSet(InputConstraints.ConstraintTypeEnum.CharactersMovement) &&
            eventHandler_inputControlDirChanged == null)
            directInputDir = Vector2.zero;
    }

    /// <summary>
    /// Replaces the whole mask rather than adding bits. Listeners hear about it only when the value
    /// actually changes, and the caller gets a copy of the stored struct.
    /// </summary>
    public InputConstraints SetAppliedConstraints(InputConstraints.ConstraintTypeEnum newConstraintType)
    {
        var oldCons = currentAppliedConstraints.Get();
        currentAppliedConstraints.SetAll(newConstraintType);
        if (oldCons != newConstraintType)
            currentAppliedConstraints.BroadcastUpdated();

        Debug.Log("<color=green>CURRENT</color> InputConstraints: " + currentAppliedConstraints.GetString());

        return currentAppliedConstraints;
    }

    public InputConstraints GetAppliedConstraints()
    {
        return currentAppliedConstraints;
    }

    public void ResetConstraints()
    {
        // Clears the mask without broadcasting, and keeps the registered listeners.
        currentAppliedConstraints.Clear();
    }

    public void AddListener_InputConstraintUpdated(EventHandler callback)
    {
        // Adds to the stored struct itself, not to a copy, so the listener stays registered.
        currentAppliedConstraints.AddListenerUpdated(callback);
    }
}

#endregion
