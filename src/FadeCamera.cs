/*
 * FadeIn and FadeOut build a linear alpha curve from the current value, set the direction and
 * enable CameraEffectsManagement. OnGUI advances the curve on each repaint and writes it through
 * FadeSet. The done setter ends the fade, disables the effects and calls the callback. Init must
 * run before any fade, and input constraints are re-evaluated at each start and end.
 */
using System;
using UnityEngine;

/// <summary>
/// Fades by drawing an overlay of CameraEffectsManagement's colour (black until one is set) with a
/// changing alpha. An alpha of 1 fully covers the view.
/// </summary>
[RequireComponent(typeof(CameraEffectsManagement))]
public class FadeCamera : MonoBehaviour
{

#region Data

    #region InspectorData

    public enum DirectionEnum
    {
        None,
        In,
        Out
    }

    /// <summary>
    /// None whenever no fade runs; CameraGame.IsFading reads it.
    /// </summary>
    [NonSerialized]
    
    public DirectionEnum CurDirection;

    AnimationCurve fadeCurve_In;
    AnimationCurve fadeCurve_Out;

    /// <summary>
    /// Guards OnGUI and is set through the done property.
    /// </summary>
    bool _done;

    float time;
    float curDuration;

    public const float DefaultDuration_In = 1;
    public const float DefaultDuration_Out = 3;
    #endregion InspectorData

    #region InGameData

    #endregion InGameData

    #endregion Data

    #region MonoBehaviourMethods

    /// <summary>
    /// Starts at 1, fully covered, so a FadeIn before any FadeSet starts from full cover.
    /// </summary>
    private float curValue = 1;

    EventHandler callbackCompleted;

    CameraEffectsManagement cameraEffectsManager; 
    ///////////////////////////////////////////
    /// INIT
    /// 
    public void Init()
    {
        cameraEffectsManager = GetComponent<CameraEffectsManagement>();
    }

    ///////////////////////////////////////////
    /// RESET
    /// 
    public void DoReset()
    {
        // The callback of a fade that is still running is dropped and will not be called.
        callbackCompleted = null;
    }
    #endregion MonoBehaviourMethods

    #region OtherMethods

    public void FadeIn(float duration, EventHandler callback)
    {
        cameraEffectsManager.enabled = true;

        curDuration = duration;
        callbackCompleted = callback;
        // FadeIn starts from the stored curValue, whereas FadeOut first reads the alpha back from
        // the effects manager. From 1 over 1 s, the value at 0.25 s is 0.75.
        fadeCurve_In = AnimationCurve.Linear(0, curValue, duration, 0);
        CurDirection = DirectionEnum.In;
        time = 0;
        done = false;
        Main.Instance.GameManager.LevelManager.InputConstraints_Update();
    }

    public void FadeOut(float duration, EventHandler callback)
    {
        curValue = cameraEffectsManager.GetAlpha();
        cameraEffectsManager.enabled = true;

        curDuration = duration;
        callbackCompleted = callback;
        // Starting at 0.2 with a duration of 3, the alpha at 1.5 s is 0.6.
        fadeCurve_Out = AnimationCurve.Linear(0, curValue, duration, 1);
        CurDirection = DirectionEnum.Out;
        time = 0;
        done = false;
        Main.Instance.GameManager.LevelManager.InputConstraints_Update();
    }

    public void FadeSet(float value)
    {
        curValue = value;
        cameraEffectsManager.SetBgColor(new Color(cameraEffectsManager.curColor.r, cameraEffectsManager.curColor.g, cameraEffectsManager.curColor.b, value), true);
    }

    public void Stop()
    {
        // The next repaint sees the time past the duration and ends the fade at its final value.
        time = curDuration;
    }

    bool done
    {
        set
        {
            _done = value;
            if (value)
            {
                // The direction is cleared before the callback, so IsFading is false inside it and
                // the callback may start another fade.
                CurDirection = DirectionEnum.None;
                Main.Instance.GameManager.LevelManager.InputConstraints_Update();
                cameraEffectsManager.enabled = false;
                if (callbackCompleted != null) callbackCompleted(this, null);
            }
        }
    }

    /// <summary>
    /// The fade advances in OnGUI, which runs more than once per frame, so it advances only on the
    /// Repaint event, once a frame.
    /// </summary>
    public void OnGUI()
    {
        if (CurDirection == DirectionEnum.None || _done || Event.current.type != EventType.Repaint)
        {
            return;
        }
        time += Time.deltaTime;
        switch (CurDirection)
        {
            case DirectionEnum.In:
                // Past the duration the value is forced to the end value, so the last frame
                // finishes exactly at 0 (or 1 below).
                curValue = time < curDuration ? fadeCurve_In.Evaluate(time) : 0;
                if (curValue <= 0)
                {
                    done = true;
                }
                break;
            case DirectionEnum.Out:
                curValue = time < curDuration ? fadeCurve_Out.Evaluate(time) : 1;
                if (curValue >= 1)
                {
                    done = true;
                }
                break;
            default:
                break;
        }

        // This runs on the frame the fade ends as well, so the final value is written after the
        // callback.
        FadeSet(curValue);
    }
    #endregion OtherMethods
}
