/*
 * Boots the main scene and, after five frames, checks the start state. The main menu is active on
 * its root page with the second page hidden, time and audio are paused, and a saved progress
 * string holds a quoted keys entry.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void MainSceneOpensMenuOnRootPageAndSavesFirstProgress()
	{
		var main = Game.Boot();
		Player.Frame(5);
		Game.NoExceptions();
		Assert.Equal(GuiComponent.StatusEnum.Active, main.MainMenuManager.Status);
		Assert.Equal(0, main.MainMenuManager.Panel_MainMenu.CurPageIndex);
		Assert.Equal(GuiComponent.StatusEnum.Active, main.MainMenuManager.Panel_MainMenu.Panel_Pages[0].CurStatus);
		Assert.False(main.MainMenuManager.Panel_MainMenu.Panel_Pages[1].gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioListener.pause);
		Assert.Contains("\"keys\"", PlayerPrefs.GetString(GameProgressManagement.GameStatus.SaveGameKey));
	}
}
