/*
 * Runs the root page of the main menu: language choice, new game, continue, resume, quit act and
 * credits, plus a hidden debug panel. Button visibility in RefreshGui depends on whether a level
 * is loaded and on the reached level in the saved game data. Page changes go through the owning
 * GuiPanel_MainMenu passed as objs[0] to Init. Level unloads go through the load manager, whose
 * completion callbacks refresh the page or move to another one. Each time the language is set, it
 * is written to the saved game data and to the dialogue system.
 */
using RotaryHeart.Lib.SerializableDictionary;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuiPanel_MainMenu_Root : GuiPanel
{
    //------
    [Serializable]
    public class LanguagesSerializedClassDict : SerializableDictionaryBase<string, LanguageConfiguration> { }

    [Serializable]
    public class LanguageConfiguration
    {
        public Button Btn;
        public Image Img_selected;
    }

    public Button Btn_DevTools;
    public Button Btn_ContinueGame;
    public Button Btn_StartGame;
    public Button Btn_QuitAct;
    public Button Btn_Credits;
    public Button Btn_GameResume;
    /// <summary>
    /// Maps a language key to its button and selection marker. The key is the value that
    /// CurSelectedLanguage stores and passes to the dialogue system.
    /// </summary>
    public LanguagesSerializedClassDict LanguagesDict;
    GuiPanel_MainMenu linkedMainMenu;

    public GameObject DevTools;
    public Button Btn_Debug_SaveGameClear;
    public Button Btn_Debug_SaveGameUnlockAll;

    /// <summary>
    /// Counts presses of Btn_DevTools, and is reset each time the page becomes active.
    /// </summary>
    int devToolsClicks;
    //-----------------------
    public override void Init(object[] objs)
    {
        base.Init(objs);

        linkedMainMenu = (GuiPanel_MainMenu)objs[0];

        foreach (var pair in LanguagesDict)
        {
            // Each lambda captures its own pair, so a press passes that language's configuration.
            Main.Instance.GuiManager.RegisterButtonPress(pair.Value.Btn, () => onBtnLanguageClicked(pair.Value));
        }

        //register button events	
        Main.Instance.GuiManager.RegisterButtonPress(Btn_DevTools, () => onBtnDevToolsClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_ContinueGame, () => onBtnContinueGameClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_StartGame, () => onBtnStartGameClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_Credits, () => onBtnCreditsClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_GameResume, () => onBtnResumeClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_QuitAct, () => onBtnQuitActClicked());

        Main.Instance.GuiManager.RegisterButtonPress(Btn_Debug_SaveGameClear, () => onBtn_Debug_SaveGameClearClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_Debug_SaveGameUnlockAll, () => onBtn_Debug_SaveGameUnlockAllClicked());
    }

    void onBtnDevToolsClicked()
    {
        devToolsClicks++;
        // The debug panel appears on the 20th press and stays visible until the page is next
        // activated.
        if (devToolsClicks >= 20)
        {
            DevTools.gameObject.SetActive(true);
        }
    }

    void onBtn_Debug_SaveGameClearClicked()
    {
        // Debug actions change the current game status directly, then refresh so that continue and
        // credits visibility follow the new data.
        Main.Instance.GameManager.GameProgressManager.CurGameStatus.Clear();
        RefreshGui();
    }
    void onBtn_Debug_SaveGameUnlockAllClicked()
    {
        Main.Instance.GameManager.GameProgressManager.CurGameStatus.UnlockAll();
        RefreshGui();
    }
    void onBtnResumeClicked()
    {
        Main.Instance.MainMenuManager.Close();
    }
    void onBtnQuitActClicked()
    {
        Main.Instance.GuiManager.ShowConfirmationDialog(onConfirmQuitActOk, null, false, Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/QUITACTCONFIRMATION"));
    }
    void onConfirmQuitActOk()
    {
        // When the unload completes, curLevelUnloaded refreshes the page so resume and quit act
        // hide and continue can show.
        Main.Instance.LoadManager.UnloadCurrentLevel(curLevelUnloaded);
    }
    void curLevelUnloaded(AsyncOperation operation)
    {
        RefreshGui();
    }
    void onBtnCreditsClicked()
    {
        linkedMainMenu.CurPageIndex = 2;
    }

    void onBtnContinueGameClicked()
    {
        linkedMainMenu.CurPageIndex = 1;
    }

    void onBtnStartGameClicked()
    {
        RefreshGui();

        // Asks for confirmation when a level is loaded or progress exists (reached level above 0);
        // on a fresh game it starts at once.
        if (Main.Instance.GameManager.LevelManager.CurLevel != null || Main.Instance.GameManager.GameProgressManager.CurGameStatus.GameDataVar.ReachedLevelID > 0)
        {
            Main.Instance.GuiManager.ShowConfirmationDialog(onConfirmStartNewGameOk, null, false, Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/NEWGAMECONFIRMATION"));
        }
        else
        {
            onConfirmStartNewGameOk();
        }
    }
    void onConfirmStartNewGameOk()
    {
        // Progress is cleared before the unload, and the menu moves to page 1 only after the
        // unload reports back.
        Main.Instance.GameManager.GameProgressManager.CurGameStatus.Clear();
        Main.Instance.LoadManager.UnloadCurrentLevel(curLevelUnloadedAndStartNewGame);
    }
    void curLevelUnloadedAndStartNewGame(AsyncOperation operation)
    {
        linkedMainMenu.CurPageIndex = 1;
    }

    //---------------------------------------
    public override void Configure(object[] objs)
    {

    }

    public override void SetStatus(Selectable calledFrom, StatusEnum status, EventHandler completionCallback = null, bool skipTransition = false)
    {
        base.SetStatus(calledFrom, status, completionCallback, skipTransition);

        if (status == StatusEnum.Active)
        {
            RefreshGui();

            // Because the count resets here, all 20 presses must happen within one visit to the
            // page.
            devToolsClicks = 0;
            DevTools.gameObject.SetActive(false);
        }
    }

    void onBtnGameResumeClicked()
    {
        Main.Instance.MainMenuManager.Close();
    }

    void onBtnLanguageClicked(LanguageConfiguration cfg)
    {
        foreach (var pair in LanguagesDict)
        {
            // Finds the key by reference to the clicked configuration. The setter then saves and
            // applies the language.
            if (pair.Value == cfg)
            {
                CurSelectedLanguage = pair.Key;
            }
        }

        RefreshGui();
    }

    public override void RefreshGui()
    {
        foreach (var pair in LanguagesDict)
        {
            pair.Value.Img_selected.enabled = pair.Key == _curSelectedLanguage;
        }

        // Continue shows only when no level is loaded and the reached level is above 0. Quit act
        // and resume show only while a level is loaded.
        Btn_ContinueGame.gameObject.SetActive(Main.Instance.GameManager.LevelManager.CurLevel == null && Main.Instance.GameManager.GameProgressManager.CurGameStatus.GameDataVar.ReachedLevelID > 0);
        Btn_QuitAct.gameObject.SetActive(Main.Instance.GameManager.LevelManager.CurLevel != null);

        Btn_GameResume.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/RESUME");
        Btn_StartGame.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/NEWGAME");
        Btn_ContinueGame.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/CONTINUEGAME");
        Btn_QuitAct.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/QUITACT");
        Btn_Credits.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/CREDITS");
        Btn_GameResume.gameObject.SetActive(Main.Instance.GameManager.LevelManager.CurLevel != null);

        // Credits appear once the reached level is at least MaxUnlockableLevelIndex.
        Btn_Credits.gameObject.SetActive(Main.Instance.GameManager.GameProgressManager.CurGameStatus.GameDataVar.ReachedLevelID >= Main.Instance.GameConfig.MaxUnlockableLevelIndex);
        if (string.IsNullOrEmpty(CurSelectedLanguage))
        {
            // First refresh takes the saved language, else the system language code in lower case;
            // the setter calls RefreshGui again, which stops once the language is not empty.
            string savedLanguage = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GameDataVar.Language;
            CurSelectedLanguage = string.IsNullOrEmpty(savedLanguage) ? Helpers.Get2LetterISOCodeFromSystemLanguage(Application.systemLanguage).ToLower() : savedLanguage;
        }
    }

    string _curSelectedLanguage;
    public string CurSelectedLanguage
    {
        get
        {
            return _curSelectedLanguage;
        }
        set
        {
            _curSelectedLanguage = value;
            // Written into the GameData progress variable, so a later first refresh reads the
            // choice back as the saved language.
            Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.GameData).Values[0].Language = value;
            Main.Instance.GuiManager.DialogueSetLanguage(value);

            RefreshGui();
        }
    }
}
