/*
 * Plays the rhythm mini-game end to end, starting it from the acts page and from a cutscene
 * command, by waiting for notes and tapping them on screen. StartFromActsPage walks the menu to
 * the start button, Zones lists the tap zones currently in play, and TapNextNote waits for an
 * unscored zone and taps it either at its end time or early. The tests then check scoring, slide
 * unlocks, the saved best score, how the caller is resumed and the note emission order.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

public class RythmGameTests
{
	static GuiPanel_MainMenu_PageAtti Acts(Main main) => (GuiPanel_MainMenu_PageAtti)main.MainMenuManager.Panel_MainMenu.Panel_Pages[1];

	/// <summary>Boots with act 1 reached, opens the acts page and starts act 0's rhythm game with its button.</summary>
	static CutSceneRythmGame StartFromActsPage(Main main)
	{
		// Progress is set before the menu opens so act 0 is reachable and its start button can be
		// pressed.
		main.GameManager.GameProgressManager.CurGameStatus.GameDataVar.ReachedLevelID = 1;
		main.MainMenuManager.Open();
		Player.Frame();
		var root = (GuiPanel_MainMenu_Root)main.MainMenuManager.Panel_MainMenu.Panel_Pages[0];
		Assert.True(Player.Click(root.Btn_ContinueGame.gameObject));
		Player.Frame(2);
		Assert.True(Player.Click(Acts(main).ButtonsAtti[0].gameObject));
		Player.Frame();
		Assert.True(Player.Click(Acts(main).Btn_StartRythmGame.gameObject));
		// No frame runs after the final click; callers advance time themselves before reading the
		// cutscene's state.
		return main.GameManager.LevelManager.CutScenesManager.CutScene_RythmGame;
	}

	static RythmNoteTapZone[] Zones(CutSceneRythmGame rythm) => rythm.EmissionManager.Container_NotesPlaying.GetComponentsInChildren<RythmNoteTapZone>();

	/// <summary>Taps the screen where the world point is shown.</summary>
	static void Tap(Main main, Vector3 world)
	{
		// Converts the world point to screen space with the game camera, holds the press for one
		// frame and then releases it at the origin, so each call is one separate tap.
		Player.SetMouse(main.CameraManager.GameCamera.CameraObj.WorldToScreenPoint(world), true);
		Player.Frame();
		Player.SetMouse(Vector2.zero, false);
	}

	/// <summary>Waits for the next emitted note and taps its zone when the note has reached it (or, to fail, as soon as it is emitted).</summary>
	static RythmNoteTapZone TapNextNote(Main main, CutSceneRythmGame rythm, bool onTime = true)
	{
		RythmNoteTapZone zone = null;
		// Polls for up to 300 frames for a zone whose CurResult is still None, meaning it has not
		// been scored yet.
		for (int i = 0; i < 300 && zone == null; i++)
		{
			Player.Frame();
			zone = Zones(rythm).FirstOrDefault(z => z.CurResult == CutSceneRythmGame.NoteResult.None);
		}
		Assert.NotNull(zone);
		// On time, the wait ends at the zone's EndTime; otherwise a fixed 0.5 seconds, which the
		// first test expects to score Fail.
		Player.RunSeconds(onTime ? zone.EndTime - Time.time : 0.5f);
		Tap(main, zone.transform.position);
		return zone;
	}

	[Fact]
	public void RhythmGameFromActsPageScoresTapsUnlocksSlidesSavesTheBestScoreAndReopensActs()
	{
		var main = Game.Boot();
		var rythm = StartFromActsPage(main);
		Player.Frame(2);
		var overlay = main.GuiManager.DialogueUI_Overlay.GetComponent<StandardDialogueUI>().conversationUIElements.defaultNPCSubtitlePanel;
		Assert.True(rythm.IsExecuting);
		Assert.Equal("Rhythm 1", overlay.subtitleText.text);
		// During play, the mini-game's own director stays paused while notes run.
		Assert.Equal(PlayState.Paused, rythm.Director.state);
		Assert.Equal("Slide1_1", rythm.Container_SlidesImages.GetChild(0).GetComponent<Image>().sprite.name);
		Assert.Contains(main.AudioManager.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "RythmGameMusic1");

		// The sequence here is one early tap scoring Fail and two on-time taps scoring Success,
		// after which the game moves to sequence index 1 and shows the first slide.
		Assert.Equal(CutSceneRythmGame.NoteResult.Fail, TapNextNote(main, rythm, onTime: false).CurResult);
		Assert.Equal(CutSceneRythmGame.NoteResult.Success, TapNextNote(main, rythm).CurResult);
		Assert.Equal(CutSceneRythmGame.NoteResult.Success, TapNextNote(main, rythm).CurResult);
		Player.RunSeconds(0.3f);
		Assert.Equal(1, rythm.CurSequenceIndex);
		Assert.True(rythm.Container_SlidesImages.GetChild(0).gameObject.activeSelf);
		Assert.Equal("Second slide", rythm.Text_SmallMessage.text);
		// The progress bar is full and playing its effect, while the text reads "0 / 2".
		Assert.Equal((1f, "0 / 2", true), (rythm.ProgressUI.ImgProgress.fillAmount, rythm.ProgressUI.TextProgress.text, rythm.ProgressUI.ParticleFx_0.isPlaying));
		Assert.Equal(PlayState.Paused, rythm.Director.state);

		Assert.Equal(CutSceneRythmGame.NoteResult.Success, TapNextNote(main, rythm).CurResult);
		Player.Frame(2);
		Assert.Equal("Slides: 1 / 2", overlay.subtitleText.text);
		// A fourth hit finishes the game; act 0's best score of 1 is stored in Values[0] and
		// written to PlayerPrefs.
		Assert.Equal(1f, main.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.RythmGame).Values[0].FloatValue);
		Assert.Contains("\"FloatValue\":1}", PlayerPrefs.GetString(GameProgressManagement.GameStatus.SaveGameKey));
		Player.RunSeconds(2.5f);
		Game.NoExceptions();
		Assert.False(rythm.IsExecuting);
		Assert.Equal(GuiComponent.StatusEnum.Active, main.MainMenuManager.Status);
		// A game started from the menu returns to the acts page (index 1) when it ends.
		Assert.Equal(1, main.MainMenuManager.Panel_MainMenu.CurPageIndex);
	}

	[Fact]
	public void AnEmissionPatternHandsOutItsGroupsInTurnPastTheEndOfItsOrder()
	{
		RythmNoteEmissionPattern pattern = null;
		var main = Game.Boot(m =>
		{
			// The true argument includes inactive children, so the pattern is found before the
			// mini-game object is active.
			pattern = m.GameManager.LevelManager.CutScenesManager.CutScene_RythmGame.GetComponentInChildren<RythmNoteEmissionPattern>(true);
			// With RandomGroup off and a second group added, calls after Begin alternate between
			// the two groups and wrap around: Group, Group2, Group, Group2, Group.
			pattern.RandomGroup = false;
			MainScene.Ui("Group2", pattern.transform, typeof(RythmNoteEmissionCoupleGroup));
		});
		var seq = main.GameManager.LevelManager.CutScenesManager.CutScene_RythmGame.EmissionManager.Levels[0].Sequences[0];
		pattern.Begin();
		Assert.Equal(new[] { "Group", "Group2", "Group", "Group2", "Group" }, Enumerable.Range(0, 5).Select(_ => pattern.GetCoupleGroup(seq).name));
		Game.NoExceptions();
	}

	[Fact]
	public void RhythmGameCommandInAnActPlaysUntilSkippedThenResumesTheCallingTimeline()
	{
		var main = Game.Boot();
		// The calling timeline starts the rhythm game at 0 and would finish the cutscene at 0.5,
		// but it must stay paused while the game runs, so the finish waits.
		var cs = CutSceneTests.LoadActWith<CutSceneBase>(main, c => Timelines.EzEventsTimeline(c.Director,
			Timelines.Clip(0, 0.1, c, "CutScene_ExecuteRythmGame", null, true), Timelines.Clip(0.5, 0.1, c, "CutScene_Finish")));
		var rythm = main.GameManager.LevelManager.CutScenesManager.CutScene_RythmGame;
		main.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(0, cs);
		Player.RunSeconds(4f);
		Assert.True(rythm.IsExecuting);
		Assert.Equal(PlayState.Paused, cs.Director.state);
		Assert.False(main.GuiManager.InGameOverlayGUI.gameObject.activeSelf);
		Assert.Equal("Slide1_2", rythm.Container_SlidesImages.GetChild(1).GetComponent<Image>().sprite.name);
		// With no taps during 4 seconds, at least one zone has scored Missed.
		Assert.Contains(Zones(rythm), z => z.CurResult == CutSceneRythmGame.NoteResult.Missed);
		var note = rythm.EmissionManager.Container_NotesPlaying.GetComponentInChildren<RythmNote>();
		// A note's trail must take its private trail_Color as the first gradient key.
		Assert.Equal((Color)MainScene.Get(note, "trail_Color"), note.Trail.colorGradient.colorKeys[0].color);
		// Adding a TypeWriter makes ShowMessageBig reveal "Go!" gradually, so two frames in, only
		// a prefix is shown; after 0.5 seconds the whole text is there.
		rythm.Text_BigMessage.gameObject.AddComponent<TypeWriter>();
		var cd = TimelineTests.Dispatcher();
		Timelines.EzEventsTimeline(cd.Director, Timelines.Clip(0, 0.1, rythm, "ShowMessageBig", "Go!", 3f));
		cd.Director.Play();
		Player.Frame(2);
		Assert.Contains(rythm.Text_BigMessage.text, new[] { "", "G", "Go" });
		Player.RunSeconds(0.5f);
		Assert.Equal("Go!", rythm.Text_BigMessage.text);
		// Pressing the first button ends play early: the Lua variables report 0 of 2 images
		// unlocked and the director has moved to about 1 second.
		Assert.True(Player.Click(rythm.Buttons[0].gameObject));
		Player.Frame(2);
		Assert.Equal((0, 2), (DialogueLua.GetVariable("rythmGameUnlockedImages").AsInt, DialogueLua.GetVariable("rythmGameTotalImages").AsInt));
		Assert.Equal(1, rythm.Director.time, 1);
		Player.RunSeconds(2.5f);
		Game.NoExceptions();
		Assert.False(rythm.IsExecuting);
		Assert.False(cs.IsExecuting);
		// Once the game has ended, the calling cutscene resumes and finishes, the saved score
		// stays 0, and the menu stays closed because the game was started from an act.
		Assert.Equal(0f, main.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.RythmGame).Values[0].FloatValue);
		Assert.Equal(GuiComponent.StatusEnum.Deactivated, main.MainMenuManager.Status);
	}
}
