/*
 * Drives a phone-style deletion screen with a main menu and two sessions, one for messages and one
 * for images. Init wires each session back to this cutscene and registers the menu and back
 * buttons, which switch the CurSession property. Its setter toggles the menu, back button, title
 * text and session objects so that at most one session is visible. When a session reports
 * completion, the timeline is resumed only once both sessions are complete.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Events;
using TMPro;

public class CutSceneMobileDelete : CutSceneBase
{
    #region Variables
    public TextMeshProUGUI textMesh_Title;
    public GameObject MainMenu;
    public MobileDeleteSession Session_Messages;
    public MobileDeleteSession Session_Images;
    public Button Btn_MenuSessionMessages;
    public Button Btn_MenuSessionImages;
    public Button Btn_Back;

    public string MainMenuTitleName = "Main Menu";
    #endregion

    private MobileDeleteSession _curSession;

    #region Methods

    public override void Init()
    {
        base.Init();

        // Sessions are given this cutscene so they can report back through OnSessionCompleted.
        Session_Images.Init(this);
        Session_Messages.Init(this);

        Main.Instance.GuiManager.RegisterButtonPress(Btn_MenuSessionMessages, this.onBtnClicked_SessionMessages);
        Main.Instance.GuiManager.RegisterButtonPress(Btn_MenuSessionImages, this.onBtnClicked_SessionImages);

        Main.Instance.GuiManager.RegisterButtonPress(Btn_Back, this.onBtnClicked_Back);
    }
    public void OnSessionCompleted(MobileDeleteSession mobileDeleteSession)
    {
        // Each session sets Completed once all its items have started deleting; until both are
        // true, Resume is not called.
        if (Session_Messages.Completed && Session_Images.Completed)
        {
            Resume();
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public override void Execute(int levelIndex, [Optional, DefaultParameterValue(null)] CutSceneBase cutSceneResumeOnFinish, UnityEngine.Object[] objs)
    {
        base.Execute(levelIndex, cutSceneResumeOnFinish, objs);
        // Runs after base.Execute has activated the GameObject, so each run opens on the main
        // menu.
        CurSession = null;
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClicked_Back()
    {
        // Going back is ignored while an item's delete animation is still running in either
        // session.
        if (!Session_Images.ItemIsDeleting && !Session_Messages.ItemIsDeleting)
        {
            CurSession = null;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClicked_SessionMessages()
    {
        CurSession = Session_Messages;
    }

    /////////////////////////////////////////////////////////////////////////
    private void onBtnClicked_SessionImages()
    {
        CurSession = Session_Images;
    }

    /////////////////////////////////////////////////////////////////////////
    public MobileDeleteSession CurSession
    {
        get { return _curSession; }
        set
        {
            Btn_Back.gameObject.SetActive(value != null);
            MainMenu.gameObject.SetActive(value == null);

            // Selecting one session explicitly hides the other, since the setter may be called
            // while the other is still shown.
            if (value != null)
            {
                value.gameObject.SetActive(true);
                textMesh_Title.text = value.SessionName;

                if (value == Session_Messages)
                {
                    Session_Images.gameObject.SetActive(false);
                }
                else if (value == Session_Images)
                {
                    Session_Messages.gameObject.SetActive(false);
                }
            }
            else
            {
                MainMenu.gameObject.SetActive(true);
                textMesh_Title.text = MainMenuTitleName;
                Session_Images.gameObject.SetActive(false);
                Session_Messages.gameObject.SetActive(false);
            }
            _curSession = value;
        }
    }

    #endregion
}
