/*
 * Drives the act-selection page of the main menu: one button per act, a start button that loads
 * the selected act as a level, and a grid of rhythm-game slide thumbnails for the selected act.
 * Selecting an act goes through CurSelectedAttoIndex, whose setter calls RefreshGui; RefreshGui
 * updates the act buttons and then rebuilds or relocks the thumbnails through
 * populateRythmGameSlidesThumbs. Slide sprites are cached per act in spritesSlidesRythmGame and
 * loaded from Resources on demand. The sprites of every other act are unloaded before that load,
 * and all acts are unloaded before a level starts. Init must run before the page is shown, because
 * it creates that cache array and the start-label reference used by Update.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class GuiPanel_MainMenu_PageAtti : GuiPanel
{
    public Button[] ButtonsAtti;
    public Button Btn_StartGame;
    public Button Btn_StartRythmGame;
    public Button Btn_Back;
    public Transform RythmGameSlidesContainer;
    public TextMeshProUGUI Label_TitleAtto;
    public TextMeshProUGUI Label_RythmGameProgress;
    public RythmGameSlideThumb RythGameSlidePrefab;


    /// <summary>
    /// Selected act, kept within 0..MaxUnlockableLevelIndex and 0..8 by the CurSelectedAttoIndex
    /// setter. It also indexes spritesSlidesRythmGame and the rhythm-game progress values.
    /// </summary>
    int _curSelectedAttoIndex;
    /// <summary>
    /// Reached level from saved progress, read each time the page becomes active. Acts up to it are
    /// unlocked, and acts below it allow the rhythm game.
    /// </summary>
    int lastUnlockedLevelIndex;
    GuiPanel_MainMenu linkedMainMenu;
    TextMeshProUGUI text_btnStartGame;
    public Sprite SpriteSlideLocked;
    /// <summary>
    /// One sprite array per act button, filled lazily by loadRythmGameSlides. After
    /// unLoadAllRythmGameSlides, the array references are kept rather than set to null.
    /// </summary>
    Sprite[][] spritesSlidesRythmGame;
    public GuiPanel_GalleryImageSwipe Panel_ImgBrowser;

    //----------------------
    public override void Init(object[] objs)
    {
        base.Init(objs);

        // objs[0] must be the owning GuiPanel_MainMenu, since the Back button switches its page
        // through this reference.
        linkedMainMenu = (GuiPanel_MainMenu)objs[0];

        //register atto click events
        for (int i = 0; i < ButtonsAtti.Length; i++)
        {
            // Copied on each pass so every lambda keeps its own act index. Without the copy, all
            // lambdas would share the loop variable, which ends at ButtonsAtti.Length.
            int attoIndex = i;
            Main.Instance.GuiManager.RegisterButtonPress(ButtonsAtti[i], () => onBtnAttoClicked(attoIndex));
        }

        text_btnStartGame = Btn_StartGame.GetComponentInChildren<TextMeshProUGUI>();

        // Sized to the act button count. Each slot stays null until that act is first selected.
        spritesSlidesRythmGame = new Sprite[ButtonsAtti.Length][];
        //register button events	
        Main.Instance.GuiManager.RegisterButtonPress(Btn_Back, () => onBtnBackClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_StartGame, () => onBtnStartGameClicked());
        Main.Instance.GuiManager.RegisterButtonPress(Btn_StartRythmGame, () => onBtnStartRythmGameClicked());

        //init panels
        Panel_ImgBrowser.Init(new object[0]);
    }

    void onBtnStartGameClicked()
    {
        loadCurrentLevel();
    }
    void onBtnStartRythmGameClicked()
    {
        Main.Instance.MainMenuManager.Close();

        System.EventHandler cutSceneFinished = onCutSceneRythmGameFinish;

        // Passes the selected act's cached sprites, loaded by the last RefreshGui, and calls
        // onCutSceneRythmGameFinish when the cutscene ends.
        Main.Instance.GameManager.LevelManager.CutScenesManager.ExecuteRythmGame(_curSelectedAttoIndex, null, cutSceneFinished, spritesSlidesRythmGame[_curSelectedAttoIndex]);
    }

    /// <summary>
    /// Opens the image browser on the clicked slide. Every slide of the act gets a slot, but slides
    /// at or past the unlocked count show SpriteSlideLocked with no subtitle. With 3 unlocked,
    /// slide 2 shows its sprite and subtitle, while slide 3 shows the lock.
    /// </summary>
    public void OnSlideThumbClick(int index)
    {
        float unlockedSlideCount = Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.RythmGame).Values[_curSelectedAttoIndex].FloatValue;

        object[] slots = new object[spritesSlidesRythmGame[_curSelectedAttoIndex].Length];

        for (int i = 0; i < spritesSlidesRythmGame[_curSelectedAttoIndex].Length; i++)
        {
            string dialogueName = Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[_curSelectedAttoIndex].RythmGameConfig.SlidesSubtitlesConversations[i];
            // A slide with no conversation name gets an empty subtitle instead of a dialogue
            // lookup.
            string subtitle = !string.IsNullOrEmpty(dialogueName) ? Main.Instance.GuiManager.Dialogue_GetConversationText(dialogueName) : string.Empty;

            slots[i] = new GuiPanel_GalleryImageSwipe.ImgSlideConfiguration(i < unlockedSlideCount ? spritesSlidesRythmGame[_curSelectedAttoIndex][i] : SpriteSlideLocked, i < unlockedSlideCount ? subtitle : string.Empty);
        }

        // Slots are set first, then the panel is activated, then the slide is chosen, so
        // GotoSlideInstant works on the new list.
        Panel_ImgBrowser.Configure(slots);
        Main.Instance.GuiManager.SetPanelStatus(null, Panel_ImgBrowser, GuiComponent.StatusEnum.Active);
        Panel_ImgBrowser.GotoSlideInstant(index);
    }
    void onCutSceneRythmGameFinish(object sender, EventArgs e)
    {
        Main.Instance.CameraManager.GameCamera.FadeSet(0);
        Main.Instance.MainMenuManager.Open(1);
    }

    //-------------------
    public override void Configure(object[] objs)
    {

    }

    public override void SetStatus(Selectable calledFrom, StatusEnum status, EventHandler completionCallback = null, bool skipTransition = false)
    {
        base.SetStatus(calledFrom, status, completionCallback, skipTransition);

        // The chained assignment sets lastUnlockedLevelIndex first, so the RefreshGui run by the
        // CurSelectedAttoIndex setter already sees the new reached level. Only the selection is
        // clamped; lastUnlockedLevelIndex is not.
        if (status == StatusEnum.Active)
            CurSelectedAttoIndex = lastUnlockedLevelIndex = Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.GameData).Values[0].ReachedLevelID;
    }

    public override void RefreshGui()
    {
        Btn_StartGame.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/START");
        Btn_StartRythmGame.GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/RYTHMGAME");

        for (int i = 0; i < ButtonsAtti.Length; i++)
        {
            // With a reached level of 2 and a cap of 5, acts 0 to 2 are unlocked. The rhythm game
            // is enabled only for acts 0 and 1, which lie below the reached level.
            bool attoUnlocked = i <= lastUnlockedLevelIndex && i <= Main.Instance.GameConfig.MaxUnlockableLevelIndex;
            bool isSelectedAtto = i == _curSelectedAttoIndex;
            bool _attoJustDone = i < lastUnlockedLevelIndex;

            ButtonsAtti[i].GetComponentInChildren<TextMeshProUGUI>().text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/WORDS/ACT") + " " + (i + 1);
            ButtonsAtti[i].interactable = attoUnlocked;
            // The first child's Image is shown only on locked acts, and locked buttons are also
            // faded to 30% alpha.
            ButtonsAtti[i].transform.GetChild(0).GetComponent<Image>().enabled = !attoUnlocked;
            ButtonsAtti[i].GetComponent<CanvasGroup>().alpha = attoUnlocked ? 1f : .3f;
            ButtonsAtti[i].GetComponentInChildren<TextMeshProUGUI>().color = isSelectedAtto ? new Color(1f, .83f, 0f) : Color.white;
            if (isSelectedAtto)
            {
                // The selected act's title uses entry 1 of its title conversation.
                Label_TitleAtto.text = Main.Instance.GuiManager.Dialogue_GetConversationText(Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[i].Title_DialogueName, 1);
                Btn_StartRythmGame.interactable = _attoJustDone;
                Btn_StartRythmGame.GetComponent<CanvasGroup>().alpha = _attoJustDone ? 1f : .3f;
            }
        }

        populateRythmGameSlidesThumbs();
    }

    void loadRythmGameSlides()
    {
        // Loads only when the cache slot is null, empty, or its first sprite compares to null, so
        // an act that is already loaded is not read again.
        if (spritesSlidesRythmGame[_curSelectedAttoIndex] == null || spritesSlidesRythmGame[_curSelectedAttoIndex].Length <= 0 || spritesSlidesRythmGame[_curSelectedAttoIndex][0] == null)
            spritesSlidesRythmGame[_curSelectedAttoIndex] = Resources.LoadAll<Sprite>("Slideshow/Atto" + (_curSelectedAttoIndex + 1));
    }

    /// <summary>
    /// Unloads the sprites of every act except exceptAttoIndex; the default of -1 matches no act,
    /// so everything is unloaded. A GC pass and UnloadUnusedAssets then release the memory.
    /// </summary>
    void unLoadAllRythmGameSlides(int exceptAttoIndex = -1)
    {
        for (int i = 0; i < ButtonsAtti.Length; i++)
        {
            if (exceptAttoIndex != i || exceptAttoIndex == -1)
            {
                if (spritesSlidesRythmGame[i] != null)
                {
                    for (int slideIndex = 0; slideIndex < spritesSlidesRythmGame[i].Length; slideIndex++)
                    {
                        if (spritesSlidesRythmGame[i][slideIndex] != null)
                        {
                            Resources.UnloadAsset(spritesSlidesRythmGame[i][slideIndex]);
                        }
                    }
                }
            }
        }
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    void populateRythmGameSlidesThumbs()
    {
        // Other acts are unloaded before the current one is loaded, so only the current act's
        // slides stay in memory.
        unLoadAllRythmGameSlides(_curSelectedAttoIndex);
        loadRythmGameSlides();

        GameProgressManagement.GameStatus.ProgressVariable RythmGameProgress = Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.RythmGame);
        // Count of unlocked slides for this act, stored as a float. Slide i is locked when i is at
        // or above this count.
        float unlockedSlideCount = RythmGameProgress.Values[_curSelectedAttoIndex].FloatValue;

        // Thumbnails are rebuilt only when the grid is empty or its first thumb belongs to another
        // act. Otherwise the existing thumbs are reused by position, and only their lock state
        // changes.
        if (RythmGameSlidesContainer.childCount == 0 || RythmGameSlidesContainer.GetChild(0).GetComponent<RythmGameSlideThumb>().ActIndex != _curSelectedAttoIndex)
        {
            for (int i = 0; i < RythmGameSlidesContainer.childCount; i++)
                Destroy(RythmGameSlidesContainer.GetChild(i).gameObject);

            for (int i = 0; i < spritesSlidesRythmGame[_curSelectedAttoIndex].Length; i++)
            {
                RythmGameSlideThumb rythmGameSlideThumb = Instantiate(RythGameSlidePrefab, RythmGameSlidesContainer);
                bool locked = i >= unlockedSlideCount;
                rythmGameSlideThumb.Init(this, _curSelectedAttoIndex, i, spritesSlidesRythmGame[_curSelectedAttoIndex][i], locked);
            }
        }
        else
        {
            for (int i = 0; i < spritesSlidesRythmGame[_curSelectedAttoIndex].Length; i++)
            {
                RythmGameSlideThumb rythmGameSlideThumb = RythmGameSlidesContainer.GetChild(i).GetComponent<RythmGameSlideThumb>();
                rythmGameSlideThumb.Locked = i >= unlockedSlideCount;
            }
        }

        // For example, this shows 3 / 10 when three of ten slides are unlocked.
        Label_RythmGameProgress.text = unlockedSlideCount + " / " + spritesSlidesRythmGame[_curSelectedAttoIndex].Length;
    }



    float pingPongTime;
    protected override void Update()
    {
        base.Update();

        // Sizes the cells so five columns and four rows fill the container. With a width of 1040,
        // left and right padding of 20 and spacing of 10, each cell is (1040 - 40 - 40) / 5 = 192
        // wide.
        GridLayoutGroup grid = RythmGameSlidesContainer.GetComponent<GridLayoutGroup>();
        RectTransform panel = grid.GetComponent<RectTransform>();

        grid.cellSize = new Vector2((panel.rect.width - grid.padding.left - grid.padding.right - grid.spacing.x * 4f) / 5f, (panel.rect.height - grid.padding.top - grid.padding.bottom - grid.spacing.y * 3f) / 4f);



        // Unscaled time keeps the pulse running while game time is paused. The phase advances at
        // half speed and wraps at 2, and PingPong with length 0.5 moves alpha between 0.5 and 1,
        // giving one full pulse every two seconds.
        pingPongTime = (pingPongTime + Time.unscaledDeltaTime * .5f) % 2f;
        float alpha = .5f + Mathf.PingPong(pingPongTime, .5f);
        text_btnStartGame.color = new Color(text_btnStartGame.color.r, text_btnStartGame.color.g, text_btnStartGame.color.b, alpha);

    }

    void onBtnBackClicked()
    {
        linkedMainMenu.CurPageIndex = 0;
    }


    void onBtnGameResumeClicked()
    {
        Main.Instance.MainMenuManager.Close();
    }

    void onBtnAttoClicked(int attoIndex)
    {
        CurSelectedAttoIndex = attoIndex;
    }

    public int CurSelectedAttoIndex
    {
        get
        {
            return _curSelectedAttoIndex;
        }
        private set
        {
            // Clamped first to MaxUnlockableLevelIndex and then to 8. With a cap of 5, 7 becomes
            // 5; with a cap of 10, 9 becomes 8. Every set refreshes the page, which also reloads
            // slides.
            _curSelectedAttoIndex = Mathf.Clamp(Mathf.Clamp(value, 0, Main.Instance.GameConfig.MaxUnlockableLevelIndex), 0, 8);

            RefreshGui();
        }
    }

    void loadCurrentLevel()
    {
        // All cached slide sprites are released before the level loads, and the act index is used
        // as the level index.
        unLoadAllRythmGameSlides();

        Main.Instance.MainMenuManager.Close();
        Main.Instance.LoadManager.LoadLevel(_curSelectedAttoIndex);
    }
}
