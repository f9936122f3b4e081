using StandIn;
using UnityEngine;
using Xunit;

public class LevelTests
{
	[Fact]
	public void LoadedActStartsItsFirstZoneWithTheDefaultCharacter()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		Game.NoExceptions();
		Assert.NotNull(level);
		Assert.True(level.CurSection.CurZone.IsStarted);
		Assert.Equal(main.GameManager.GameContainer, level.transform.parent);
		var antonio = main.GameManager.EntityManager.Characters.CurrentMainCharacter;
		Assert.Equal(EntityManagement_Characters.CharactersNameEnum.Antonio, antonio.NameFromEnum);
	}
}
