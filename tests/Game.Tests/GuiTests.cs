/*
 * Exercises the GUI layer on a booted main scene by building widgets on the scene's canvas and
 * driving them through the Player's simulated pointer, keys and clock. Each test then asserts on
 * handler logs, component state and layout. Widgets that need a panel's initialisation go through
 * Panel, which builds them inside a group-C panel, runs the panel's Init and then sets it Active
 * through the GUI manager. The builder callback must therefore finish adding widgets before Init
 * sees them. Each test starts from Game.Boot, and most end by checking that no exception was
 * recorded.
 */
using System;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GuiTests
{
	/// <summary>
	/// The confirmation panel's parent is used, so test widgets share the scene's own canvas rather
	/// than a new one.
	/// </summary>
	static Transform Canvas(Main main) => main.GuiManager.Panel_Confirmation.transform.parent;

	/// <summary>A panel on the canvas holding the given widgets, which its Init initialises as a scene's panel does.</summary>
	static GuiPanel Panel(Main main, Action<Transform> build)
	{
		var panel = MainScene.Panel<GuiPanel>("Panel_Widgets", Canvas(main), GuiPanel.PanelGroupIdEnum.C);
		// The builder runs before Init, so the widgets already exist when the panel initialises
		// them.
		build(panel.transform);
		panel.Init(new object[0]);
		main.GuiManager.SetPanelStatus(null, panel, GuiComponent.StatusEnum.Active, null, true);
		return panel;
	}

	[Fact]
	public void RegisteredHandlersRunOnTheirControlsAndPointerEventsHonourTheButtonFilter()
	{
		var main = Game.Boot();
		var gui = main.GuiManager;
		string log = "";
		var button = MainScene.Button("Btn", Canvas(main));
		var toggle = MainScene.Ui("Toggle", Canvas(main), typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		var slider = MainScene.Ui("Slider", Canvas(main), typeof(Slider)).GetComponent<Slider>();
		var dropdown = MainScene.Ui("Dropdown", Canvas(main), typeof(Dropdown)).GetComponent<Dropdown>();
		var field = MainScene.Ui("Field", Canvas(main), typeof(InputField)).GetComponent<InputField>();
		gui.RegisterButtonPress(button, () => log += "click ");
		gui.RegisterToggleValueChanged(toggle, on => log += "toggle:" + on + " ");
		gui.RegisterSliderValueChanged(slider, v => log += "slider:" + v + " ");
		gui.RegisterDropdownValueChanged(dropdown, i => log += "dropdown:" + i + " ");
		gui.RegisterInputFieldValueChanged(field, t => log += "field:" + t + " ");
		gui.RegisterInputFieldEndEdit(field, t => log += "end:" + t + " ");
		// This PointerDown handler is filtered to the right mouse button, so the plain left click
		// below cannot trigger it.
		gui.RegisterEvent(button.gameObject, EventTriggerType.PointerDown, e => log += "down:" + e.button + " ", InputManagement.MouseButtonTypeEnum.Right);
		Player.Click(button.gameObject);
		// A right click fires the filtered PointerDown handler but not the button press, which is
		// why the expected log holds a single "click".
		Player.Click(button.gameObject, null, PointerEventData.InputButton.Right);
		Player.Click(toggle.gameObject);
		slider.value = 0.5f;
		dropdown.value = 2;
		// Setting the text raises the value-changed handler, but end-edit only runs when invoked,
		// so it is invoked explicitly next.
		field.text = "ab";
		field.onEndEdit.Invoke("ab");
		gui.UnRegisterAllEvents(button.gameObject);
		// After UnRegisterAllEvents this right-button press adds nothing, so the log ends with the
		// end-edit entry.
		Player.PointerDown(button.gameObject, null, PointerEventData.InputButton.Right);
		Game.NoExceptions();
		// Order follows the calls: left click, right pointer-down, toggle on, slider 0.5, dropdown
		// 2, then the two field events.
		Assert.Equal("click down:Right toggle:True slider:0.5 dropdown:2 field:ab end:ab ", log);
	}

	[Fact]
	public void SetInteractibleDimsAControlAndStopsItsClicks()
	{
		var main = Game.Boot();
		int clicks = 0;
		var button = MainScene.Button("Btn", Canvas(main));
		// The CanvasGroup is where SetInteractible's dimming shows: its alpha is expected to be
		// 0.2 when the control is off.
		button.gameObject.AddComponent<CanvasGroup>();
		main.GuiManager.RegisterButtonPress(button, () => clicks++);
		GuiManagement.SetInteractible(button, false);
		Assert.Equal(0.2f, button.GetComponent<CanvasGroup>().alpha);
		Assert.False(button.GetComponent<Image>().raycastTarget);
		// With raycastTarget off the click does not land, so the counter stays at 0.
		Assert.False(Player.Click(button.gameObject));
		GuiManagement.SetInteractible(button, true);
		Assert.True(Player.Click(button.gameObject));
		// The third argument also deactivates the object, as the last assertion checks; only the
		// click in between counted, leaving clicks at 1.
		GuiManagement.SetInteractible(button, false, true);
		Game.NoExceptions();
		Assert.Equal(1, clicks);
		Assert.False(button.gameObject.activeSelf);
	}

	[Fact]
	public void TypeWriterRevealsALetterPerDelayAndTellsWhenFinished()
	{
		var main = Game.Boot();
		var text = MainScene.Ui("Text", Canvas(main), typeof(TextMeshProUGUI), typeof(TypeWriter)).GetComponent<TextMeshProUGUI>();
		var writer = text.GetComponent<TypeWriter>();
		// One frame passes so the components have started before the writer gets its listener and
		// text.
		Player.Frame();
		int finished = 0;
		writer.AddListener_Finished((s, e) => finished++);
		writer.OriginalText = "Hello";
		writer.Play();
		Player.RunSeconds(0.2f);
		// After 0.2 s in the default mode one letter is visible.
		Assert.Equal(1, text.maxVisibleCharacters);
		// Replayed in unscaled mode, another 0.2 s shows all five letters of "Hello", and Finished
		// has fired exactly once.
		writer.Play(TypeWriter.TimeModeEnum.UnScaled);
		Player.RunSeconds(0.2f);
		Assert.Equal(5, text.maxVisibleCharacters);
		Assert.Equal(1, finished);
		// Normalized time 0.4 of five letters gives 2 visible (0.4 × 5 = 2), while the text itself
		// still holds the whole string.
		writer.SetNormalizedTime(0.4f);
		Game.NoExceptions();
		Assert.Equal(2, text.maxVisibleCharacters);
		Assert.Equal("Hello", text.text);
	}

	[Fact]
	public void FrameAnimationShowsOneFrameAtATimeAdvancingByItselfOrByTime()
	{
		var main = Game.Boot();
		main.MainMenuManager.Close();
		var go = MainScene.Ui("Frames", Canvas(main));
		// The object stays inactive while the four images are attached; after it is enabled only
		// frame 0 shows.
		go.SetActive(false);
		var anim = go.AddComponent<GuiUiFrameAnimation>();
		anim.charDelay = 0.1f;
		anim.Frames = new Image[4];
		for (int i = 0; i < 4; i++) anim.Frames[i] = MainScene.Ui("F" + i, go.transform, typeof(Image)).GetComponent<Image>();
		go.SetActive(true);
		Assert.True(anim.Frames[0].enabled && !anim.Frames[1].enabled);
		anim.Play();
		Player.Frame();
		// Play does not advance on the first frame, so CurFrame is still 0.
		Assert.Equal(0, anim.CurFrame);
		// With charDelay 0.1 s, 0.25 s reaches frame 2 (0.25 / 0.1 = 2.5), and only that image is
		// enabled.
		Player.RunSeconds(0.25f);
		Assert.Equal(2, anim.CurFrame);
		Assert.True(anim.Frames[2].enabled && !anim.Frames[0].enabled);
		anim.Stop();
		anim.UpdateMode = GuiUiFrameAnimation.UpdateModeEnum.Manual;
		// In Manual mode, normalized time 0.5 over four frames selects frame 2 (0.5 × 4 = 2).
		anim.SetNormalizedTime(0.5f);
		Game.NoExceptions();
		Assert.Equal(2, anim.CurFrame);
		Assert.True(anim.Frames[2].enabled && !anim.Frames[3].enabled);
	}

	[Fact]
	public void ToolTipStaysHiddenAndReportsAHoverLongerThanItsDelay()
	{
		var main = Game.Boot();
		main.MainMenuManager.Close();
		GuiToolTip tip = null;
		GameObject target = null;
		Panel(main, t =>
		{
			target = MainScene.Button("Target", t).gameObject;
			tip = MainScene.Ui("ToolTip", t, typeof(GuiToolTip)).GetComponent<GuiToolTip>();
			// The tooltip watches only the target button for hover.
			tip.OnOverCheckObjects = new[] { target };
		});
		// It starts hidden once the panel's Init has run.
		Assert.False(tip.gameObject.activeSelf);
		Player.PointerEnter(target);
		Player.RunSeconds(0.5f);
		// UpdateStatus(true) is false after 0.5 s of hover and true after 1.1 s, so the delay lies
		// between those two times.
		Assert.False(tip.UpdateStatus(true));
		Player.RunSeconds(0.6f);
		Assert.True(tip.UpdateStatus(true));
		// Passing false gives false even while the hover is long enough.
		Assert.False(tip.UpdateStatus(false));
		Player.PointerExit();
		Game.NoExceptions();
		// Once the pointer leaves, the long-hover report turns false again.
		Assert.False(tip.UpdateStatus(true));
	}

	[Fact]
	public void ButtonToggleReportsItsSelectionAndClickAndTintsItsImages()
	{
		var main = Game.Boot();
		GuiButtonToggle toggle = null;
		Panel(main, t =>
		{
			toggle = MainScene.Ui("Toggle", t, typeof(Image), typeof(GuiButtonToggle)).GetComponent<GuiButtonToggle>();
			toggle.ToggleObj = toggle.GetComponent<Toggle>();
			toggle.ToggleObj.targetGraphic = toggle.GetComponent<Image>();
			toggle.ImgForeground_Normal = MainScene.Ui("Img", toggle.transform, typeof(RawImage)).GetComponent<RawImage>();
			toggle.ColorImgBackground_Selected = Color.red;
		});
		Player.Frame();
		string log = "";
		// Configure takes its callbacks by position: the fourth runs on selection and the fifth on
		// click, with the first three passed as null.
		toggle.Configure(new object[] { null, null, null, (Action<GuiButtonToggle>)(b => log += "on "), (Action<GuiButtonToggle>)(b => log += "click:" + b.Selected + " ") });
		Player.Click(toggle.gameObject);
		// The first click selects the toggle (logging "on" and "click:True") and the second
		// deselects it (logging "click:False").
		Player.Click(toggle.gameObject);
		Player.PointerDown(toggle.gameObject);
		// A press on the toggle released over its parent is not a click and logs nothing.
		Player.PointerUp(toggle.transform.parent.gameObject);
		// Selecting in code runs the selection callback ("on") but not the click one.
		toggle.Selected = true;
		Game.NoExceptions();
		Assert.Equal("on click:True click:False on ", log);
		// While selected, the background Image takes ColorImgBackground_Selected.
		Assert.Equal(Color.red, toggle.GetComponent<Image>().color);
		Assert.True(toggle.Selected);
	}

	[Fact]
	public void CollapsableGroupCollapsesToItsHeightWhenItsToggleIsClicked()
	{
		var main = Game.Boot();
		GuiCollapsableGroup group = null;
		Panel(main, t =>
		{
			group = MainScene.Ui("Group", t, typeof(GuiCollapsableGroup)).GetComponent<GuiCollapsableGroup>();
			// The expanded size is 300 × 200.
			group.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 200);
			group.Container = MainScene.Ui("Container", group.transform);
			group.ToggleCollapse = MainScene.Ui("Toggle", group.transform, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		});
		Assert.True(group.Container.activeSelf);
		Player.Click(group.ToggleCollapse.gameObject);
		Assert.True(group.IsCollapsed);
		Assert.False(group.Container.activeSelf);
		// Collapsing keeps the width and sets the height to 32.
		Assert.Equal(new Vector2(300, 32), group.GetComponent<RectTransform>().sizeDelta);
		Player.Click(group.ToggleCollapse.gameObject);
		Game.NoExceptions();
		// Expanding again restores the 200 height, so the expanded size is remembered across the
		// collapse.
		Assert.Equal(new Vector2(300, 200), group.GetComponent<RectTransform>().sizeDelta);
	}

	[Fact]
	public void DraggedElementFollowsThePointerWithinItsLocksAndLimitsAndReportsThem()
	{
		var main = Game.Boot();
		GuiDragAndDropElementBase element = null;
		ScrollRect list = null;
		Panel(main, t =>
		{
			list = MainScene.Ui("List", t, typeof(ScrollRect)).GetComponent<ScrollRect>();
			list.content = MainScene.Ui("Content", list.transform).GetComponent<RectTransform>();
			element = MainScene.Ui("Element", list.content, typeof(Image), typeof(GuiDragAndDropElementBase)).GetComponent<GuiDragAndDropElementBase>();
			element.DragMode = GuiDragAndDropElementBase.DragModeEnum.Move;
			element.DragLockY = true;
			element.DragLimitsXRightEnabled = true;
			// Move mode with Y locked and a right limit at local x 300.
			element.DragLocalLimitsBottomRight = new Vector2(300, 0);
		});
		string log = "";
		element.AddDragBeginListener((s, e) => log += "begin ");
		element.AddDragEndListener((s, e) => log += "end ");
		// The distance listener is added with a threshold of 2.
		element.AddDragDistanceThresholdReachedListener(2f, (s, e) => log += "distance ");
		element.AddDragPositionLimitRightReachedListener((s, e) => log += "right ");
		Player.SetMouse(new Vector2(960, 540), false);
		Player.Frame();
		// The drag runs from screen centre to (1460, 700) in 5 steps with the button held. The
		// 500-pixel move passes the limit, so x clamps at 300 and the lock keeps y at 0.
		Player.Drag(element.gameObject, new Vector2(960, 540), new Vector2(1460, 700), 5, p => Player.SetMouse(p, true));
		Game.NoExceptions();
		// Events arrive in this order, and each one fires only once.
		Assert.Equal("begin distance right end ", log);
		Assert.Equal(300f, element.transform.localPosition.x, 2);
		Assert.Equal(0f, element.transform.localPosition.y, 2);
		Assert.False(element.IsDragging);
		// A ghost drag disabled by its limit listener still ends; later drags scroll the list.
		element.DragMode = GuiDragAndDropElementBase.DragModeEnum.Ghost;
		// This second limit listener disables dragging as soon as the limit is reached in Ghost
		// mode.
		element.AddDragPositionLimitRightReachedListener((s, e) => element.DragDisabled = true);
		// The disabled ghost drag still ends: the element stays in the content, is not dragging,
		// and blocksRaycasts is back on.
		Player.Drag(element.gameObject, new Vector2(1460, 700), new Vector2(1560, 700), 2, p => Player.SetMouse(p, true));
		// This 200-pixel downward drag moves the list content instead, to anchoredPosition (0,
		// -200).
		Player.Drag(element.gameObject, new Vector2(1460, 700), new Vector2(1460, 500), 2, p => Player.SetMouse(p, true));
		Player.Frame();
		Game.NoExceptions();
		Assert.Equal(1, list.content.childCount);
		Assert.True(!element.IsDragging && element.GetComponent<CanvasGroup>().blocksRaycasts);
		Assert.Equal(new Vector2(0, -200), list.content.anchoredPosition);
	}

	[Fact]
	public void TextScalerSizesItsTextByScreenDpiFlooredAt92()
	{
		var main = Game.Boot();
		var text = MainScene.Ui("Text", Canvas(main), typeof(TextMeshProUGUI), typeof(TextScaler)).GetComponent<TextMeshProUGUI>();
		text.GetComponent<TextScaler>().textScaleFactor = 0.5f;
		Player.Frame();
		// With a scale factor of 0.5, the screen DPI the Player starts with yields a 48-point
		// font.
		Assert.Equal(48f, text.fontSize);
		Player.ScreenDpi = 50;
		Player.Frame();
		// At 50 DPI the floor of 92 applies, and 92 × 0.5 = 46.
		Assert.Equal(46f, text.fontSize);
	}

	[Fact]
	public void BlankGraphicTakesClicksWithoutDrawing()
	{
		var main = Game.Boot();
		int clicks = 0;
		// UiGraphicBlank is the object's only graphic, so it alone decides whether clicks land.
		var area = MainScene.Ui("Area", Canvas(main), typeof(UiGraphicBlank), typeof(Button));
		main.GuiManager.RegisterButtonPress(area.GetComponent<Button>(), () => clicks++);
		Assert.True(Player.Click(area));
		area.GetComponent<UiGraphicBlank>().raycastTarget = false;
		// With raycastTarget off the second click misses, leaving clicks at 1.
		Assert.False(Player.Click(area));
		Assert.Equal(1, clicks);
	}
}
