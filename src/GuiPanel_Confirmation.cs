/*
 * Provides a yes/no dialog, or a single "OK" dialog, built from a positional object array.
 * Configure stores the two actions, sets the button labels and sets the message. Each button runs
 * its stored action and then deactivates the dialog through GuiManager, unless the action
 * reconfigured the dialog.
 */
using System;
using CodeControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GuiPanel_Confirmation : GuiPanel
{
    public string DefaultMessage = "Are you sure ?";

    public TextMeshProUGUI TextMessage;

    bool oneButton;

    public Button BtnYes;
    public Button BtnNo;

    System.Action actionYes;
    System.Action actionNo;

    public override void Init(object[] objs)
    {
        base.Init(objs);
        Main.Instance.GuiManager.RegisterButtonPress(BtnYes, btnPressed_Yes);
        Main.Instance.GuiManager.RegisterButtonPress(BtnNo, btnPressed_No);
    }

    public override void Configure(object[] objs)
    {
        // Expected layout is [0] yes action, [1] no action, [2] one-button flag, [3] message.
        // Missing trailing entries become null or false, and an entry of the wrong type throws on
        // the cast.
        actionYes = (objs.Length > 0) ? ((System.Action)objs[0]) : null;
        actionNo = (objs.Length > 1) ? ((System.Action)objs[1]) : null;
        oneButton = (objs.Length > 2) ? ((bool)objs[2]) : false;

        if (oneButton)
        {
            BtnNo.gameObject.SetActive(false);
            // The yes label is read from the button's first child, which must carry a
            // TextMeshProUGUI.
            BtnYes.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "OK";
        }
        else
        {
            BtnNo.gameObject.SetActive(true);
            BtnYes.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/YES");
        }

        BtnNo.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/NO");

        // With fewer than four entries the message becomes null. With a null fourth entry it
        // becomes DefaultMessage, so Configure(new object[]{ yes, no, false, null }) shows
        // DefaultMessage.
        TextMessage.text = (objs.Length > 3) ? ((objs[3] != null) ? ((string)objs[3]) : DefaultMessage) : null;
    }

    void btnPressed_Yes()
    {
        // The action runs before the panel closes, so it may open another dialog. A dialog it
        // configured anew stays open with its new actions.
        System.Action action = actionYes;
        if (actionYes != null)
        {
            actionYes();
        }
        // The check compares delegate references. A reconfiguration that passes the very same
        // delegate instance counts as unchanged, and the dialog still closes.
        if (!ReferenceEquals(actionYes, action)) return;

        Main.Instance.GuiManager.SetPanelStatus(BtnYes, Main.Instance.GuiManager.Panel_Confirmation, StatusEnum.Deactivated);

        clearActions();
    }

    void btnPressed_No()
    {
        System.Action action = actionNo;
        if (actionNo != null)
        {
            actionNo();
        }
        if (!ReferenceEquals(actionNo, action)) return;

        Main.Instance.GuiManager.SetPanelStatus(BtnNo, Main.Instance.GuiManager.Panel_Confirmation, StatusEnum.Deactivated);

        clearActions();
    }

    void clearActions()
    {
        // Clears both actions, so a press before the next Configure runs no action.
        actionYes = actionNo = null;
    }
}
