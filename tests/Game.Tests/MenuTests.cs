/*
 * Drives the main menu, its confirmation dialog and GUI panel transitions with simulated clicks
 * and frames on a booted game, then reads the results back from the live objects. The static
 * helpers reach the menu pages by fixed index in Panel_Pages and read the current save status, so
 * every assertion inspects real state rather than a copy. Most tests follow the same order: boot,
 * optionally set ReachedLevelID before the menu opens, click, advance enough frames for
 * transitions to settle, check Game.NoExceptions, then assert on statuses, active flags and
 * labels. The Panel helper builds throwaway panels on the confirmation dialog's canvas to test
 * group exclusion and legacy or Animator transitions.
 */
using PixelCrushers.DialogueSystem;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static GuiPanel_MainMenu Menu(Main main) => main.MainMenuManager.Panel_MainMenu;
	/// <summary>
	/// The page casts depend on the order of Panel_Pages (0 root, 1 acts, 2 credits); if the pages
	/// were reordered, these casts would throw InvalidCastException.
	/// </summary>
	static GuiPanel_MainMenu_Root Root(Main main) => (GuiPanel_MainMenu_Root)Menu(main).Panel_Pages[0];
	static GuiPanel_MainMenu_PageAtti Acts(Main main) => (GuiPanel_MainMenu_PageAtti)Menu(main).Panel_Pages[1];
	static GuiPanel_MainMenu_Credits Credits(Main main) => (GuiPanel_MainMenu_Credits)Menu(main).Panel_Pages[2];
	static GameProgressManagement.GameStatus Save(Main main) => main.GameManager.GameProgressManager.CurGameStatus;
	/// <summary>
	/// Takes the first TextMeshProUGUI found under the component, so for a button this is the label
	/// text the player sees; a component with no such child makes this throw.
	/// </summary>
	static string Label(Component c) => c.GetComponentInChildren<TextMeshProUGUI>().text;

	/// <summary>
	/// Asserts that the click reached the object, then runs the given number of frames; frames = 0
	/// lets several presses land inside one frame, which the dev tools test relies on.
	/// </summary>
	static void Click(Component c, int frames = 1)
	{
		Assert.True(Player.Click(c.gameObject), c.name + " is not clickable");
		Player.Frame(frames);
	}

	/// <summary>A save that reached the given act, as the menu finds it when it opens.</summary>
	static Main Boot(int reachedAct)
	{
		var main = Game.Boot();
		// The value is written before Open, and one frame runs after it, so the menu opens on this
		// progress and has taken effect before the caller starts clicking.
		Save(main).GameDataVar.ReachedLevelID = reachedAct;
		main.MainMenuManager.Open();
		Player.Frame();
		return main;
	}

	[Fact]
	public void NewGameInAnActConfirmsThenClearsSaveUnloadsTheActAndOpensActs()
	{
		var main = Game.Boot();
		Save(main).GameDataVar.ReachedLevelID = 1;
		// An act must be loaded so the in-game menu button exists and the new-game path goes
		// through the confirmation rather than opening the acts page at once.
		Game.LoadAct(main);
		Click(main.MainMenuManager.Btn_InGameMainMenu);
		Click(Root(main).Btn_StartGame);
		var confirmation = main.GuiManager.Panel_Confirmation;
		Assert.Equal(GuiComponent.StatusEnum.Active, confirmation.CurStatus);
		Assert.Equal("Start a new game? Progress will be lost.", confirmation.TextMessage.text);
		// Five frames give the dialog time to close, the act time to unload and the acts page time
		// to open, all before the assertions run.
		Click(confirmation.BtnYes, 5);
		Game.NoExceptions();
		Assert.False(confirmation.gameObject.activeSelf);
		// Uses == null rather than Assert.Null because Unity's overloaded equality also reports a
		// destroyed object as null, so an unloaded level still passes.
		Assert.True(main.GameManager.LevelManager.CurLevel == null);
		// Confirming resets the save: ReachedLevelID goes from the 1 set above back to 0.
		Assert.Equal(0, Save(main).GameDataVar.ReachedLevelID);
		Assert.Equal(1, Menu(main).CurPageIndex);
		Assert.Equal(GuiComponent.StatusEnum.Active, Acts(main).CurStatus);
		Assert.False(Root(main).gameObject.activeSelf);
	}

	[Fact]
	public void NewGameWithoutProgressOpensActsAtOnce()
	{
		var main = Game.Boot();
		// A fresh boot has no progress, so Continue is hidden and Start goes straight to the acts
		// page without any confirmation.
		Assert.False(Root(main).Btn_ContinueGame.gameObject.activeSelf);
		Click(Root(main).Btn_StartGame, 2);
		Game.NoExceptions();
		Assert.False(main.GuiManager.Panel_Confirmation.gameObject.activeSelf);
		Assert.Equal(GuiComponent.StatusEnum.Active, Acts(main).CurStatus);
	}

	[Fact]
	public void ContinueOpensActsPageOnTheReachedAct()
	{
		var main = Boot(1);
		Assert.Equal("Continue", Label(Root(main).Btn_ContinueGame));
		Click(Root(main).Btn_ContinueGame, 2);
		Game.NoExceptions();
		Assert.Equal(GuiComponent.StatusEnum.Active, Acts(main).CurStatus);
		// Continue selects the furthest reached act, so index 1 follows from ReachedLevelID 1, and
		// opening the page leaves the save unchanged.
		Assert.Equal(1, Acts(main).CurSelectedAttoIndex);
		Assert.Equal(1, Save(main).GameDataVar.ReachedLevelID);
	}

	[Fact]
	public void LanguageButtonMarksItSwitchesDialogueLanguageAndStoresIt()
	{
		var main = Game.Boot();
		var root = Root(main);
		// LanguagesDict is keyed by language code; one click must mark this entry, unmark "en",
		// switch Localization.Language, store the code in the save and retranslate the menu
		// labels.
		Click(root.LanguagesDict["it"].Btn);
		Game.NoExceptions();
		Assert.True(root.LanguagesDict["it"].Img_selected.enabled);
		Assert.False(root.LanguagesDict["en"].Img_selected.enabled);
		Assert.Equal("it", Localization.Language);
		Assert.Equal("it", Save(main).GameDataVar.Language);
		Assert.Equal("Nuova partita", Label(root.Btn_StartGame));
	}

	[Fact]
	public void DevToolsAppearAfterTwentyPressesAndUnlockOrClearTheSave()
	{
		var main = Game.Boot();
		var root = Root(main);
		// Nineteen presses with no frame between them leave the tools hidden; the twentieth press
		// reveals them.
		for (int i = 0; i < 19; i++) Click(root.Btn_DevTools, 0);
		Assert.False(root.DevTools.activeSelf);
		Click(root.Btn_DevTools);
		Assert.True(root.DevTools.activeSelf);
		Click(root.Btn_Debug_SaveGameUnlockAll);
		// Unlock-all sets ReachedLevelID to 9 and every RythmGame value to 17, then writes the
		// save to PlayerPrefs, where the stored JSON is checked directly.
		Assert.Equal(9, Save(main).GameDataVar.ReachedLevelID);
		Assert.All(Save(main).GetVariable(GameProgressManagement.VariableEnum.RythmGame).Values, v => Assert.Equal(17f, v.FloatValue));
		Assert.Contains("\"ReachedLevelID\":9", PlayerPrefs.GetString(GameProgressManagement.GameStatus.SaveGameKey));
		// Both the Continue and Credits buttons are expected to refresh as soon as the save
		// changes, without reopening the menu.
		Assert.True(root.Btn_ContinueGame.gameObject.activeSelf);
		Assert.True(root.Btn_Credits.gameObject.activeSelf);
		// Clearing the save writes 0 both in memory and to PlayerPrefs, and Continue hides again.
		Click(root.Btn_Debug_SaveGameClear);
		Game.NoExceptions();
		Assert.Equal(0, Save(main).GameDataVar.ReachedLevelID);
		Assert.Contains("\"ReachedLevelID\":0", PlayerPrefs.GetString(GameProgressManagement.GameStatus.SaveGameKey));
		Assert.False(root.Btn_ContinueGame.gameObject.activeSelf);
	}

	[Fact]
	public void ActsPageLocksActsBeyondReachedAndShowsSlidesOfSelectedAct()
	{
		var main = Boot(1);
		// Setting Values[0] to 1 is expected to unlock one of act 0's two slides, which shows up
		// below as "1 / 2" and a single unlocked thumbnail.
		Save(main).GetVariable(GameProgressManagement.VariableEnum.RythmGame).Values[0].FloatValue = 1;
		Click(Root(main).Btn_ContinueGame, 2);
		var acts = Acts(main);
		// With ReachedLevelID 1, the buttons at indexes 0 and 1 can be pressed, while index 2 is
		// locked and has its first child Image (the lock) enabled.
		Assert.True(acts.ButtonsAtti[1].interactable);
		Assert.False(acts.ButtonsAtti[2].interactable);
		Assert.True(acts.ButtonsAtti[2].transform.GetChild(0).GetComponent<Image>().enabled);
		Assert.False(acts.Btn_StartRythmGame.interactable);
		// Titles show the index plus one, so the selected index 1 reads "Act 2"; its start button
		// is disabled while that act has no unlocked slide.
		Assert.Equal("Act 2", acts.Label_TitleAtto.text);
		Click(acts.ButtonsAtti[0]);
		Game.NoExceptions();
		Assert.Equal(0, acts.CurSelectedAttoIndex);
		Assert.Equal("Act 1", acts.Label_TitleAtto.text);
		Assert.True(acts.Btn_StartRythmGame.interactable);
		// Selecting act 0 rebuilds the slide strip with one thumbnail per slide, which gives two
		// children here.
		Assert.Equal(2, acts.RythmGameSlidesContainer.childCount);
		var thumbs = acts.RythmGameSlidesContainer.GetComponentsInChildren<RythmGameSlideThumb>();
		Assert.False(thumbs[0].Img_Lock.enabled);
		Assert.True(thumbs[1].Img_Lock.enabled && thumbs[1].Locked);
		Assert.Equal("Slide1_1", thumbs[0].Img.texture.name);
		Assert.Equal("1 / 2", acts.Label_RythmGameProgress.text);
		// Two frames let the back transition finish so the root page is active again.
		Click(acts.Btn_Back, 2);
		Assert.Equal(GuiComponent.StatusEnum.Active, Root(main).CurStatus);
	}

	[Fact]
	public void ActsBeyondTheUnlockableCapStayLockedAndTheSelectionStopsThere()
	{
		var main = Boot(2);
		// The cap is set after boot but before Continue is clicked, so the acts page reads it when
		// it opens; although ReachedLevelID is 2, both the selection and the unlocked buttons stop
		// at index 1.
		main.GameConfig.MaxUnlockableLevelIndex = 1;
		Click(Root(main).Btn_ContinueGame, 2);
		Game.NoExceptions();
		Assert.Equal(1, Acts(main).CurSelectedAttoIndex);
		Assert.True(Acts(main).ButtonsAtti[1].interactable);
		Assert.False(Acts(main).ButtonsAtti[2].interactable);
	}

	[Fact]
	public void ThumbnailOpensGalleryAtItsSlideWhichSwipesAndCloses()
	{
		var main = Boot(1);
		// With act 1's value set to 2, both of its slides are unlocked, so the second thumbnail is
		// clickable and the gallery opens on it as "2 / 2".
		Save(main).GetVariable(GameProgressManagement.VariableEnum.RythmGame).Values[1].FloatValue = 2;
		Click(Root(main).Btn_ContinueGame, 2);
		var thumbs = Acts(main).RythmGameSlidesContainer.GetComponentsInChildren<RythmGameSlideThumb>();
		Click(thumbs[1].Btn, 2);
		var gallery = Acts(main).Panel_ImgBrowser;
		Assert.Equal(GuiComponent.StatusEnum.Active, gallery.CurStatus);
		var slides = gallery.HorizontalLayout.GetComponentsInChildren<GuiImgGallerySlide>();
		Assert.Equal(2, slides.Length);
		Assert.Equal("Slide2_1", slides[0].Img.sprite.name);
		Assert.Equal("First slide", slides[0].Label_SubTitle.text);
		Assert.Equal("2 / 2", gallery.Label_SlideNumber.text);
		Assert.Equal(1, gallery.curSwipeStablePosIndex);
		// The mouse is placed and one frame runs first so that the drag starts from a known
		// pointer position; the drag then moves 1000 pixels right in 5 steps with the button held,
		// and 60 frames let the swipe settle on slide 0.
		Player.SetMouse(new Vector2(500, 540), false);
		Player.Frame();
		Player.Drag(gallery.DragHandler.gameObject, new Vector2(500, 540), new Vector2(1500, 540), 5, p => Player.SetMouse(p, true));
		Player.Frame(60);
		Game.NoExceptions();
		Assert.Equal(0, gallery.curSwipeStablePosIndex);
		Assert.Equal("1 / 2", gallery.Label_SlideNumber.text);
		Click(gallery.BtnClose, 2);
		Assert.False(gallery.gameObject.activeSelf);
	}

	[Fact]
	public void CreditsScrollWhilePausedAndReturnToRootByThemselves()
	{
		var main = Boot(2);
		Click(Root(main).Btn_Credits, 2);
		var credits = Credits(main);
		// Records the label's top with the current scroll removed, so later checks can require the
		// label to have moved by exactly CurScrollOffsetY.
		float top = credits.Label_Credits.rectTransform.offsetMax.y - credits.CurScrollOffsetY;
		Assert.Equal(GuiComponent.StatusEnum.Active, credits.CurStatus);
		Assert.Equal("Made by the team.", credits.Label_Credits.text);
		Player.RunSeconds(2);
		// timeScale is 0, so the game is paused, yet after 2 seconds the credits have scrolled
		// between 50 and 70, roughly 30 per second, so the scroll must run on unscaled time.
		Assert.Equal(0f, Time.timeScale);
		Assert.InRange(credits.CurScrollOffsetY, 50f, 70f);
		Assert.Equal(top + credits.CurScrollOffsetY, credits.Label_Credits.rectTransform.offsetMax.y, 3);
		// After 51 seconds in total, the credits end and switch the menu back to page 0 without
		// any input.
		Player.RunSeconds(49);
		Game.NoExceptions();
		Assert.Equal(0, Menu(main).CurPageIndex);
		Assert.False(credits.gameObject.activeSelf);
	}

	[Fact]
	public void CreditsBackReturnsToRoot()
	{
		var main = Boot(2);
		Click(Root(main).Btn_Credits, 2);
		Click(Credits(main).Btn_Back, 2);
		Assert.Equal(GuiComponent.StatusEnum.Active, Root(main).CurStatus);
		Assert.False(Credits(main).gameObject.activeSelf);
	}

	[Fact]
	public void QuitActConfirmedUnloadsTheActAndRefreshesThePage()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		Click(main.MainMenuManager.Btn_InGameMainMenu);
		Click(Root(main).Btn_QuitAct);
		Assert.Equal("Quit this act?", main.GuiManager.Panel_Confirmation.TextMessage.text);
		Click(main.GuiManager.Panel_Confirmation.BtnYes, 5);
		Game.NoExceptions();
		Assert.True(main.GameManager.LevelManager.CurLevel == null);
		// Quitting must unload the act scene itself, not just clear CurLevel.
		Assert.False(main.LoadManager.CurActiveLevelScene.isLoaded);
		// With no act running, both Quit and Resume are hidden on the refreshed root page.
		Assert.False(Root(main).Btn_QuitAct.gameObject.activeSelf);
		Assert.False(Root(main).Btn_GameResume.gameObject.activeSelf);
		// Over 0.1 seconds the camera must not drift, and the AudioListener is expected to sit
		// exactly at the camera's position.
		var camera = Camera.main.transform.position;
		Player.RunSeconds(0.1f);
		Assert.Equal(camera, Camera.main.transform.position);
		Assert.Equal(camera, main.AudioManager.GetComponent<AudioListener>().transform.position);
	}

	/// <summary>A panel of the canvas with the given transition, initialised as a parent panel inits its own.</summary>
	static GuiPanel Panel(Main main, GuiPanel.PanelGroupIdEnum group, float legacyClip = 0, RuntimeAnimatorController animator = null)
	{
		// Parents the panel next to the confirmation dialog so that it lives on the same canvas
		// the GuiManager drives.
		var panel = MainScene.Panel<GuiPanel>("Panel_Test", main.GuiManager.Panel_Confirmation.transform.parent, group);
		var transition = panel.GetComponent<GuiTransitionManagement>();
		// A legacy panel needs an Animation component; Idle and Flash clips are added next to the
		// In and Out clips, which last legacyClip seconds.
		if (legacyClip > 0)
		{
			var animation = panel.gameObject.AddComponent<Animation>();
			foreach (var old in new[] { "Idle", "Flash" }) animation.AddClip(Player.MakeAnimationClip(old, 2), old);
			transition.LegacyTransitionIn.TransitionAnim = Player.MakeAnimationClip("In", legacyClip);
			transition.LegacyTransitionOut.TransitionAnim = Player.MakeAnimationClip("Out", legacyClip);
		}
		if (animator != null)
		{
			panel.gameObject.AddComponent<Animator>().runtimeAnimatorController = animator;
			// The Animator path only takes effect once AnimControllerType is switched; otherwise
			// the transition manager would not use the added Animator.
			transition.AnimControllerType = GuiTransitionManagement.AnimationControllerTypeEnum.Animator;
		}
		panel.Init(new object[0]);
		return panel;
	}

	[Fact]
	public void LegacyTransitionOpensOverItsClipBlockingInputAndIgnoringRequests()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var panel = Panel(main, GuiPanel.PanelGroupIdEnum.C, 0.5f);
		int opened = 0;
		// The callback counts completions, so the test can prove it runs exactly once even with a
		// second request in flight.
		main.GuiManager.SetPanelStatus(null, panel, GuiComponent.StatusEnum.Active, (s, e) => opened++);
		Player.Frame();
		Assert.Equal(GuiTransitionManagement.TransitionDirectionEnum.In, panel.GetCurTransitionDirection());
		// While the In transition plays, character movement input is blocked.
		Assert.True(main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement));
		// This close request arrives mid-transition and is expected to be ignored: after the 0.5
		// second clip the panel is Active, the callback has fired once and the constraint is
		// released.
		main.GuiManager.SetPanelStatus(null, panel, GuiComponent.StatusEnum.Deactivated);
		Player.RunSeconds(0.5f);
		Game.NoExceptions();
		Assert.Equal(GuiComponent.StatusEnum.Active, panel.CurStatus);
		Assert.Equal(1, opened);
		Assert.False(main.InputManager.GetAppliedConstraints().IsSet(InputManagement.InputConstraints.ConstraintTypeEnum.CharactersMovement));
		// Once the open has finished, a close is accepted; 0.6 seconds is longer than the 0.5
		// second Out clip, so the panel ends up inactive.
		main.GuiManager.SetPanelStatus(null, panel, GuiComponent.StatusEnum.Deactivated);
		Player.RunSeconds(0.6f);
		Assert.False(panel.gameObject.activeSelf);
	}

	[Fact]
	public void AnimatorTransitionCompletesOnReachingTheIdleState()
	{
		var main = Game.Boot();
		var controller = Player.MakeAnimatorController("Panel");
		// Builds the graph Closed (idle), then the Open trigger, then Opening for 0.5 seconds,
		// then Opened (idle); the transition counts as done once an idle-tagged state is reached.
		Player.AddAnimatorState(controller, "Closed", "idle");
		Player.AddAnimatorState(controller, "Opening", "", 0.5f, "Opened");
		Player.AddAnimatorState(controller, "Opened", "idle");
		Player.AddAnimatorTrigger(controller, "Open", "Opening");
		var panel = Panel(main, GuiPanel.PanelGroupIdEnum.C, animator: controller);
		// UnscaledTime lets the Animator advance even while Time.timeScale is 0.
		panel.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
		main.GuiManager.SetPanelStatus(null, panel, GuiComponent.StatusEnum.Active);
		Player.RunSeconds(0.3f);
		Assert.Equal(GuiTransitionManagement.TransitionDirectionEnum.In, panel.GetCurTransitionDirection());
		// The first 0.3 seconds end inside Opening, so the direction is still In; after 0.6
		// seconds the 0.5 second Opening state is over and Opened is reached.
		Player.RunSeconds(0.3f);
		Game.NoExceptions();
		Assert.Equal(GuiComponent.StatusEnum.Active, panel.CurStatus);
		Assert.True(panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Opened"));
	}

	[Fact]
	public void OpeningAPanelClosesTheOtherOfItsGroupAndAToggleClosesItself()
	{
		var main = Game.Boot();
		var first = Panel(main, GuiPanel.PanelGroupIdEnum.C);
		var second = Panel(main, GuiPanel.PanelGroupIdEnum.C);
		// InvertStatusIfSame makes a repeated Active request close the panel instead of doing
		// nothing.
		second.InvertStatusIfSame = true;
		int completed = 0;
		main.GuiManager.SetPanelStatus(null, first, GuiComponent.StatusEnum.Active);
		Player.Frame();
		main.GuiManager.SetPanelStatus(null, second, GuiComponent.StatusEnum.Active, (s, e) => completed++);
		Player.Frame();
		Assert.Equal(1, completed);
		// Both panels are in group C, so opening the second one closes the first, while the main
		// menu stays open because it is outside that group.
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal(GuiComponent.StatusEnum.Active, second.CurStatus);
		Assert.True(Menu(main).gameObject.activeSelf);
		main.GuiManager.SetPanelStatus(null, second, GuiComponent.StatusEnum.Active);
		Player.Frame();
		Game.NoExceptions();
		Assert.False(second.gameObject.activeSelf);
	}

	[Fact]
	public void ConfirmationRunsTheChosenActionAndCloses()
	{
		var main = Game.Boot();
		var confirmation = main.GuiManager.Panel_Confirmation;
		int ok = 0, no = 0;
		// With true, the dialog shows a single button labelled "OK" and hides No; with false, both
		// buttons show and the default message appears when none is given.
		main.GuiManager.ShowConfirmationDialog(() => ok++, () => no++, true, "Saved.");
		Assert.False(confirmation.BtnNo.gameObject.activeSelf);
		Assert.Equal("OK", Label(confirmation.BtnYes));
		Assert.Equal("Saved.", confirmation.TextMessage.text);
		Click(confirmation.BtnYes);
		Assert.Equal(1, ok);
		Assert.False(confirmation.gameObject.activeSelf);
		main.GuiManager.ShowConfirmationDialog(() => ok++, () => no++, false);
		Assert.Equal("Yes", Label(confirmation.BtnYes));
		Assert.Equal("No", Label(confirmation.BtnNo));
		Assert.Equal("Are you sure ?", confirmation.TextMessage.text);
		Click(confirmation.BtnNo);
		Game.NoExceptions();
		Assert.Equal(1, ok);
		Assert.Equal(1, no);
		Assert.False(confirmation.gameObject.activeSelf);
		// The Yes action opens a new dialog; the test expects the new one to stay visible rather
		// than being closed by the first dialog's own close, and its single OK then brings the
		// count to 2.
		main.GuiManager.ShowConfirmationDialog(() => main.GuiManager.ShowConfirmationDialog(() => ok++, null, true, "Again?"), null, false);
		Click(confirmation.BtnYes);
		Assert.Equal("Again?", confirmation.TextMessage.text);
		Click(confirmation.BtnYes);
		Assert.Equal(2, ok);
		Assert.False(confirmation.gameObject.activeSelf);
	}
}
