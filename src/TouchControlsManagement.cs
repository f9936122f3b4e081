/*
 * Holds three separate states for the on-screen left and right buttons: visibility, input and a
 * direction lock. SetTouchControlsState applies each one unless it is Unchanged. The lock state
 * hides a locked side's button graphic and drives CanGoLeft and CanGoRight, which the movement
 * input code queries. The input state is only stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchControlsManagement : MonoBehaviour
{
    public enum VisualStateEnum
    {
        Unchanged,
        Directions_Visible,
        Directions_NotVisible,
        DirectionLeft_Visible,
        DirectionRight_Visible,
        Directions_And_Actions_Visible
    }
    public enum InputStateEnum
    {
        Unchanged,
        Directions_Enable,
        Directions_Disable,
        DirectionLeft_Enable,
        DirectionRight_Enable,
        All_Disable
    }
    public enum LockStateEnum
    {
        Unchanged,
        LockDirectionLeft,
        LockDirectionRight,
        UnlockDirections

    }  
    
    public UiGraphicBlank GraphicBlank_Left;
    public UiGraphicBlank GraphicBlank_Right;


    public Button Btn_Left;
    public Button Btn_Right;

    private VisualStateEnum _visualState;
    private InputStateEnum _inputState;
    private LockStateEnum _lockState;

    public void SetTouchControlsState(
        VisualStateEnum visibleState,
        InputStateEnum inputState,
        LockStateEnum lockState)
    {
        // The lock is stored first so the graphics below are evaluated against the new lock.
        if (lockState != LockStateEnum.Unchanged)
            LockState = lockState;

        // Recomputed when the lock changes even if visibility is Unchanged. In that case the
        // graphics are evaluated against the stored visibility, which is kept.
        if (visibleState != VisualStateEnum.Unchanged
            || lockState != LockStateEnum.Unchanged)
        {
            if (visibleState == VisualStateEnum.Unchanged)
                visibleState = _visualState;
            // Example: Directions_Visible with LockDirectionRight turns the right graphic off and
            // the left one on. DirectionLeft_Visible shows only the left graphic, and
            // Directions_NotVisible shows neither.
            Btn_Right.targetGraphic.enabled = _lockState != LockStateEnum.LockDirectionRight && (visibleState == VisualStateEnum.Directions_Visible || visibleState == VisualStateEnum.Directions_And_Actions_Visible || visibleState == VisualStateEnum.DirectionRight_Visible);
            Btn_Left.targetGraphic.enabled = _lockState != LockStateEnum.LockDirectionLeft  && (visibleState == VisualStateEnum.Directions_Visible || visibleState == VisualStateEnum.Directions_And_Actions_Visible || visibleState == VisualStateEnum.DirectionLeft_Visible);

            VisualState = visibleState;
        }
        

        if (inputState != InputStateEnum.Unchanged
            || lockState != LockStateEnum.Unchanged)
        {
            // An Unchanged input state with a lock change keeps the stored state.
            InputState = (inputState != InputStateEnum.Unchanged) ? inputState : _inputState;
        }
    }

    /// <summary>
    /// Only LockDirectionLeft blocks left. Unchanged, which is the default lock value, and
    /// UnlockDirections allow both sides, so both directions are open until a lock is set.
    /// </summary>
    public bool CanGoLeft()
    {
        return !(_lockState == LockStateEnum.LockDirectionLeft);
    }
    
    public bool CanGoRight()
    {
        return !(_lockState == LockStateEnum.LockDirectionRight);
    }



    #region Props
    public VisualStateEnum VisualState
    {
        get { return _visualState; }
        set
        {
            _visualState = value;
        }
    }

    public InputStateEnum InputState
    {
        get { return _inputState; }
        set
        {
            _inputState = value;
        }
    }

    public LockStateEnum LockState
    {
        get { return _lockState; }
        set
        {
            _lockState = value;
        }
    }

    #endregion
}
