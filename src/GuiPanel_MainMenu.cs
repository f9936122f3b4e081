/*
 * Runs the main menu as a panel holding page panels. Init passes the menu itself to each page's
 * Init. Setting CurPageIndex activates the chosen page and deactivates every other page through
 * GuiManager.
 */
using CodeControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuiPanel_MainMenu : GuiPanel
{
    public GuiPanel[] Panel_Pages;

    public override void Init(object[] objs)
    {
        base.Init(objs);
        foreach (GuiPanel panel in Panel_Pages)
        {
            // Pages receive the menu as their first init argument; the credits page casts it back
            // to keep a link for returning.
            panel.Init(this);
        }
    }

    public override void Configure(object[] objs)
    {
    }

    int _curPageIndex;

    public void Open(int pageIndex = 0)
    {
        // The page is chosen before the menu opens, so the pages are already transitioning when
        // the menu appears.
        CurPageIndex = pageIndex;
        Main.Instance.GuiManager.SetPanelStatus(null, this, StatusEnum.Active, completionCallback: null, skipTransition: false);
    }

    public void Close()
    {
        close();
    }

    public int CurPageIndex
    {
        get { return _curPageIndex; }
        set
        {
            for (int i = 0; i < Panel_Pages.Length; i++)
            {
                // An index outside the range deactivates every page, yet the value is still
                // stored.
                Main.Instance.GuiManager.SetPanelStatus(null, Panel_Pages[i], i == value ? (GuiComponent.StatusEnum.Active) : (GuiComponent.StatusEnum.Deactivated), completionCallback: null, skipTransition: false);
            }
            _curPageIndex = value;
        } 
    }
}
