/*
 * Wraps a Unity Toggle as a GUI control that behaves either as a latching button or as a plain
 * checkmark. Init hooks the toggle's value changes through the GUI manager and starts it off.
 * Configure then fills in the group, textures and callbacks from a positional array. The Selected
 * setter applies the on/off look in Button mode. Value-change callbacks go out only when the
 * toggle turns on, and never in the frame the control was initialized. Click callbacks go out on
 * every pointer click.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[RequireComponent(typeof (Toggle))]
public class GuiButtonToggle : GuiComponent, IPointerClickHandler {
    /// <summary>
    /// Button mode restyles the images in the Selected setter; Checkmark mode leaves the visuals to
    /// the Toggle itself.
    /// </summary>
    public enum OperateModeEnum {
        Button,
        Checkmark
    }

    /// <summary>
    /// In Button mode, when set, the Toggle's target graphic is disabled while selected, so only
    /// the foreground shows.
    /// </summary>
    public bool ForegroundImgHidesBackgroundImg;
    public OperateModeEnum OperateMode;
    public Color ColorImgBackground_Normal = Color.white;
    public Color ColorImgBackground_Selected = Color.white;
    public Color ColorImgForeground_Normal = Color.white;
    public Color ColorImgForeground_Selected = Color.white;
    public Toggle ToggleObj;
    public RawImage ImgForeground_Normal, ImgForeground_Selected;

    /// <summary>
    /// Each holds at most one subscriber, and a later Set call replaces the earlier one.
    /// </summary>
    protected Action<GuiButtonToggle> valueChangedCallback, pointerClickCallback;


    public override void Init(object[] objs) {
        base.Init(objs);

        Main.Instance.GuiManager.RegisterToggleValueChanged(ToggleObj, toggleValueChanged);
        // The control always starts unselected, whatever the prefab had.
        ToggleObj.isOn = false;
    }

    /// <summary>
    /// objs is read by position: [0] ToggleGroup, [1] normal texture, [2] selected texture, [3]
    /// value-changed callback, [4] click callback. It needs at least five entries, and a null entry
    /// leaves that setting unchanged.
    /// </summary>
    public override void Configure(object[] objs) {
        if (objs[0] != null) {
            ToggleObj.group = (ToggleGroup) objs[0];
        }

        if (objs[1] != null) {
            ImgForeground_Normal.texture = (Texture2D) objs[1];
        }
        if (objs[2] != null) {
            ImgForeground_Selected.texture = (Texture2D) objs[2];
        }

        if (objs[3] != null) {
            SetValueChangedCallback((Action<GuiButtonToggle>) objs[3]);
        }
        if (objs[4] != null) {
            SetClickCallback((Action<GuiButtonToggle>) objs[4]);
        }
    }


    public virtual void SetValueChangedCallback(Action<GuiButtonToggle> action) {
        valueChangedCallback = action;
    }

    public virtual void SetClickCallback(Action<GuiButtonToggle> action) {
        pointerClickCallback = action;
    }


    public override void SetStatus(Selectable calledFrom, StatusEnum status, EventHandler completionCallback = null, bool skipTransition = false) {
        base.SetStatus(calledFrom, status, completionCallback, skipTransition);
        // Only Active and Deactivated change the GameObject's active state; every other status is
        // handled by the base alone.
        switch (status) {
            case StatusEnum.Active: {
                    gameObject.SetActive(true);
                    break;
                }
            case StatusEnum.Deactivated: {
                    gameObject.SetActive(false);
                    break;
                }
        }
    }


    public virtual bool Selected {
        get => ToggleObj.isOn;
        set {
            ToggleObj.isOn = value;

            // In Button mode, a set ImgForeground_Selected means the two foreground images are
            // swapped by activation. Otherwise ImgForeground_Normal is tinted with the selected or
            // normal color.
            switch (OperateMode) {
                case OperateModeEnum.Button: {
                        if (ForegroundImgHidesBackgroundImg) { ToggleObj.targetGraphic.enabled = !value; } //hide background if this flag was set

                        if (ImgForeground_Selected != null) {
                            ImgForeground_Normal.gameObject.SetActive(!value);
                            ImgForeground_Selected.gameObject
                                                  .SetActive(value);
                        }
                        else if (ImgForeground_Normal != null) { ImgForeground_Normal.color = value ? ColorImgForeground_Selected : ColorImgForeground_Normal; }

                        // The background is tinted even when it has just been hidden by
                        // ForegroundImgHidesBackgroundImg.
                        ToggleObj.targetGraphic.color = value ? ColorImgBackground_Selected : ColorImgBackground_Normal;
                        break;
                    }
                case OperateModeEnum.Checkmark: {
                        break;
                    }
            }
        }
    }

    protected virtual void toggleValueChanged(bool state) {
        // Fires only on a change to on, so turning a toggle off (for example by another member of
        // its group) stays silent. Changes in the frame recorded as InitializedAtFrame are also
        // ignored.
        if (state && valueChangedCallback != null && Time.renderedFrameCount != InitializedAtFrame) {
            valueChangedCallback(this);
        }
    }


    /// <summary>
    /// Fires on every click on the control, after the Toggle has applied it, whether or not the
    /// selection changed.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        if (pointerClickCallback != null) {
            pointerClickCallback(this);
        }
    }
}
