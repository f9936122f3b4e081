/*
 * Tooltip that appears after the pointer rests on any of a set of watched objects. Init swaps each
 * watched object's EventTrigger for a HoverObject that records pointer enter and exit times, makes
 * the tooltip ignore raycasts, and starts it deactivated. Configure must provide the parent the
 * tooltip is moved under when shown. A caller polls UpdateStatus to learn whether the hover delay
 * has been reached, and uses SetStatus to show or hide the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GuiToolTip : GuiComponent {

    protected Transform outParent;

    [Header("Position Configuration")]
    public GameObject[] OnOverCheckObjects;
    private HoverObject[] onOverCheckObjects;

    public Text LabelTitle;
    public Text LabelOptTitle;
    public Text LabelDescription;

    /// <summary>
    /// time to display termometer when player is hovering
    /// </summary>
    public float VisibleDelay = 1.0f;

    public override void Init(object[] objs) {
        base.Init(objs);

        // This array runs parallel to OnOverCheckObjects; null entries stay null, and UpdateStatus
        // skips them.
        onOverCheckObjects = new HoverObject[OnOverCheckObjects.Length];
        for (int i=0; i < onOverCheckObjects.Length; ++i) {
            var curObj = OnOverCheckObjects[i];
            if (curObj != null) {
                // Destroy takes effect at the end of the frame. The added HoverObject provides
                // IsPointerOver and the hover start time through its pointer callbacks.
                Destroy(curObj.GetComponent<EventTrigger>());
                onOverCheckObjects[i] = curObj.AddComponent<HoverObject>();
            }
        }

        // With raycasts passing through, the tooltip does not cover the watched objects beneath it
        // and cut off their pointer events.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        SetStatus(null, StatusEnum.Deactivated);
    }

    public override void Configure(object[] objs) {
        // objs[0] must be a Transform; any other type makes the cast throw.
        outParent = (Transform)objs[0];
    }

    protected virtual void setTitle(string title) {
        if (LabelTitle != null) {
            LabelTitle.text = title;
        }
    }

    protected virtual void setOptTitle(string optTitle) {
        if (LabelOptTitle != null) {
            LabelOptTitle.text = optTitle;
        }
    }

    protected virtual void setDescription(string description) {
        if (LabelDescription != null) {
            LabelDescription.text = description;
        }
    }

    public override void SetStatus(Selectable calledFrom, StatusEnum status, System.EventHandler completionCallback = null, bool skipTransition=false) {
        // Does nothing when the requested status is already the current one.
        if (_curStatus != status) {
            bool newStatus = status == StatusEnum.Active;
            gameObject.SetActive(newStatus);

            if (newStatus) {
                // The layout is rebuilt before reparenting, and worldPositionStays keeps the
                // tooltip at the same place on screen under outParent.
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTrans);
                transform.SetParent(outParent, true);
            } else {
                restoreOriginalLocalPosition(true);
            }
        }
    }

    /// <summary>
    /// Returns false whenever canBeShown is false. Example: with VisibleDelay 1.0, pointer on A
    /// since 5.0 and on B since 5.6, at time 6.1 the longest hover is 1.1, so it returns true.
    /// </summary>
    public virtual bool UpdateStatus(bool canBeShown) {
        if (canBeShown) {
            bool onOverTarget = false;
            float maxHoverTime = 0f;
            foreach(HoverObject curHover in onOverCheckObjects) {
                if (curHover != null && curHover.IsPointerOver) {
                    onOverTarget = true;
                    // The longest current hover among the watched objects decides.
                    if (Time.time - curHover.PointerTimeOverStart > maxHoverTime) {
                        maxHoverTime = Time.time - curHover.PointerTimeOverStart;
                    }
                }
            }
            if (onOverTarget && maxHoverTime >= VisibleDelay) {
                return true;
            }
        } 
        
        return false;
    }
}
