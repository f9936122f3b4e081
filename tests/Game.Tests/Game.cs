using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Starts each test from a fresh world with the main scene the example builds.</summary>
public static class Game
{
	public static Main Boot(Action<Main> beforeAwake = null)
	{
		Player.Reset();
		Player.IsDebugBuild = true;
		var main = MainScene.Build(beforeAwake);
		Player.Frame();
		return main;
	}

	/// <summary>Closes the menu and loads an act as the acts page does, then plays the level-title cutscene until its first zone has started and the fade in ended.</summary>
	public static Level LoadAct(Main main, int act = 0)
	{
		main.MainMenuManager.Close();
		main.LoadManager.LoadLevel(act);
		for (int i = 0; i < 1200 && (!ZoneStarted(main) || main.CameraManager.GameCamera.IsFading()); i++) Player.Frame();
		return main.GameManager.LevelManager.CurLevel;
	}

	public static bool ZoneStarted(Main main)
	{
		var level = main.GameManager.LevelManager.CurLevel;
		return level != null && level.CurSection != null && level.CurSection.CurZone != null && level.CurSection.CurZone.IsStarted;
	}

	public static void NoExceptions()
	{
		Assert.True(Player.Exceptions.Count == 0, string.Join("\n", Player.Exceptions.Select(e => e.ToString())));
	}

	/// <summary>What the action writes to the console (the Debug.Log output).</summary>
	public static string Log(Action action)
	{
		var log = new System.IO.StringWriter();
		var console = Console.Out;
		Console.SetOut(log);
		try { action(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}
}
