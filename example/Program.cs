// The start: loads the main scene as Unity would and plays the given number of frames (default 600), printing the log.
using System;
using System.IO;
using StandIn;

public static class Program
{
	public static void Main(string[] args)
	{
		// The first argument, when given, sets the frame count; int.Parse throws on text that is
		// not a whole number.
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		Player.Reset();
		// The prefs path must be set before the first PlayerPrefs read below, and the Create
		// option makes the local application data folder exist.
		Player.PrefsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game-scripts", "playerprefs.json");
		// This is read before the scene is built because the first frame may write the save, and a
		// later check would then see the new save.
		bool saved = UnityEngine.PlayerPrefs.HasKey(GameProgressManagement.GameStatus.SaveGameKey);
		Console.WriteLine("Loading the main scene; " + (saved ? "a save exists" : "first run, no save yet") + " (" + Player.PrefsFile + ")");
		var main = MainScene.Build();
		Console.WriteLine("Main awake, its managers initialised: " + (global::Main.Instance == main));
		Player.Frame();
		// HasKey is checked again here to tell whether the defaults were written during the first
		// frame.
		Console.WriteLine("First frame: progress " + (saved ? "loaded from the save" : "created from the defaults and " + (UnityEngine.PlayerPrefs.HasKey(GameProgressManagement.GameStatus.SaveGameKey) ? "saved" : "not saved")) + "; main menu " + main.MainMenuManager.Status + " on page " + main.MainMenuManager.Panel_MainMenu.CurPageIndex);
		// These are the remaining frames, so that the total played, counting the first, is frames.
		Player.Frame(frames - 1);
		Console.WriteLine("Played " + frames + " frames, " + UnityEngine.Time.time.ToString("0.00") + " s of game time, time scale " + UnityEngine.Time.timeScale);
		Console.WriteLine("Main menu " + main.MainMenuManager.Status + " on page " + main.MainMenuManager.Panel_MainMenu.CurPageIndex + "; reached act " + main.GameManager.GameProgressManager.CurGameStatus.GameDataVar.ReachedLevelID + ", language " + main.GameManager.GameProgressManager.CurGameStatus.GameDataVar.Language);
		Console.WriteLine("Save: " + UnityEngine.PlayerPrefs.GetString(GameProgressManagement.GameStatus.SaveGameKey).Length + " characters of JSON under \"" + GameProgressManagement.GameStatus.SaveGameKey + "\"");
	}
}
