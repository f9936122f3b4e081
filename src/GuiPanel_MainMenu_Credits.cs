/*
 * Shows the credits page. On activation it resets the scroll, makes the background transparent and
 * reloads the credits text. Update scrolls the label upward by shifting both RectTransform offsets
 * from the values captured in Init, and fades the background in. After 50 seconds, or when the
 * back button is pressed, it returns the linked main menu to page 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuiPanel_MainMenu_Credits : GuiPanel
{
    public Button Btn_Back;
    public Image Img_Bg;
    public TextMeshProUGUI Label_Credits;

    GuiPanel_MainMenu linkedMainMenu;

    Vector3 originalLocalScrollPos;
    Vector2 originalRectOffsetMax;
    Vector2 originalRectOffsetMin;

    float _curScrollOffsetY;
    const float scrollSpeed = 30f;

    float startTime;

    public override void Init(object[] objs)
    {
        base.Init(objs);
        // objs[0] must be the GuiPanel_MainMenu, as GuiPanel_MainMenu.Init passes it.
        linkedMainMenu = (GuiPanel_MainMenu)objs[0];

        Main.Instance.GuiManager.RegisterButtonPress(Btn_Back, onBtnBackClicked);

        originalLocalScrollPos = Label_Credits.transform.localPosition;
        // Both offsets are captured once, so the scroll is always applied relative to the initial
        // layout.
        originalRectOffsetMax = Label_Credits.GetComponent<RectTransform>().offsetMax;
        originalRectOffsetMin = Label_Credits.GetComponent<RectTransform>().offsetMin;
    }

    void onBtnBackClicked()
    {
        back();
    }

    public override void Configure(object[] objs)
    {
    }

    public override void SetStatus(UnityEngine.UI.Selectable calledFrom, GuiComponent.StatusEnum status, System.EventHandler completionCallback = null, bool skipTransition = false)
    {
        base.SetStatus(calledFrom, status, completionCallback, skipTransition);

        if (status == StatusEnum.Active)
        {
            CurScrollOffsetY = 0;
            // Unscaled time, so the 50-second limit counts even while the game is paused.
            startTime = Time.unscaledTime;
            Img_Bg.color = new Color(1, 1, 1, 0f);
            RefreshGui();
        }
    }

    void back()
    {
        // Page 0 becomes active and this page is deactivated through the menu's CurPageIndex
        // setter.
        linkedMainMenu.CurPageIndex = 0;
    }

    protected override void Update()
    {
        // Does nothing until the component reports an initialization frame.
        if (InitializedAtFrame > -1)
        {
            if (Time.unscaledTime - startTime >= 50)
            {
                back();
            }
            else
            {
                // Speed scales with screen dpi, floored at 92: at 92 dpi or below it moves 30
                // units per second, at 184 dpi 60.
                CurScrollOffsetY += scrollSpeed * (Screen.dpi < 92f ? 92f : Screen.dpi) / 92f * Time.unscaledDeltaTime;

                if (Img_Bg.color.a < 1f)
                {
                    // Alpha rises by the frame time, so the fade from 0 to 1 takes about one
                    // second.
                    Img_Bg.color = new Color(1, 1, 1, Img_Bg.color.a + Time.unscaledDeltaTime);
                }
            }
        }
    }

    public override void RefreshGui()
    {
        Label_Credits.text = Main.Instance.GuiManager.Dialogue_GetConversationText("GAME/CREDITS", 0);
    }

    public float CurScrollOffsetY
    {
        get
        {
            return _curScrollOffsetY;
        }
        set
        {
            // Both offsets shift by the same amount, so the label moves without changing size.
            Label_Credits.GetComponent<RectTransform>().offsetMax = new Vector2(originalRectOffsetMax.x, originalRectOffsetMax.y + value);
            Label_Credits.GetComponent<RectTransform>().offsetMin = new Vector2(originalRectOffsetMin.x, originalRectOffsetMin.y + value);
            _curScrollOffsetY = value;
        }
    }
}
