// Stand-in host class, core part: world reset, frame stepping, scene/resource/layer registration, host settings.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
	public static partial class Player
	{
		static string prefsFile = "playerprefs.json";
		/// <summary>
		/// Every frame advances time by exactly this step, whatever the wall-clock time; Unity's
		/// deltaTime follows real elapsed time.
		/// </summary>
		public static float FrameDeltaTime = 1f / 60f;
		public static bool IsEditor, IsDebugBuild;
		public static int ScreenWidth = 1920, ScreenHeight = 1080;
		public static float ScreenDpi = 96f;
		public static SystemLanguage Language = SystemLanguage.English;
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static string PrefsFile { get => prefsFile; set { prefsFile = value; PlayerPrefs.Unload(); } }

		public static void Reset()
		{
			World.Clear();
			SceneManager.ResetScenes();
			LayerMask.ResetNames();
			Resources.registry.Clear();
			Exceptions.Clear();
			FrameDeltaTime = 1f / 60f;
			IsEditor = IsDebugBuild = false;
			ScreenWidth = 1920; ScreenHeight = 1080; ScreenDpi = 96f;
			Language = SystemLanguage.English;
			Application.ResetEvents();
			Application.targetFrameRate = -1;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Debug.developerConsoleVisible = false;
			// Each Reset points PlayerPrefs at a new, uniquely named temp file, so values saved
			// before the reset are not read back; in Unity, saved prefs persist across sessions.
			PrefsFile = Path.Combine(Path.GetTempPath(), "standin-prefs-" + Guid.NewGuid().ToString("N") + ".json");
			ResetEngine(); ResetMedia(); ResetUI(); ResetTimeline(); ResetPkg1(); ResetPkg2();
		}
		public static void Frame(int count = 1)
		{
			for (int i = 0; i < count; i++)
				World.Frame(() => { BeginFrameEngine(); BeginFrameUI(); }, () => FixedStepEngine(), () => EndFrameEngine());
		}
		public static void RunSeconds(float seconds) => Frame(Math.Max(1, (int)Math.Ceiling(seconds / FrameDeltaTime - 1e-4)));
		public static void RegisterScene(string name, Action build)
		{
			int i = SceneManager.builders.FindIndex(kv => kv.Key == name);
			if (i >= 0) SceneManager.builders[i] = new KeyValuePair<string, Action>(name, build);
			else SceneManager.builders.Add(new KeyValuePair<string, Action>(name, build));
		}
		public static void RegisterResource(string path, UnityEngine.Object asset) => Resources.registry.Add(new KeyValuePair<string, UnityEngine.Object>(path, asset));
		public static int AddLayer(string name)
		{
			int i = LayerMask.NameToLayer(name);
			if (i >= 0) return i;
			i = Array.IndexOf(LayerMask.names, null);
			if (i >= 0) LayerMask.names[i] = name;
			return i;
		}

		static partial void ResetEngine();
		static partial void BeginFrameEngine();
		static partial void FixedStepEngine();
		static partial void EndFrameEngine();
		static partial void ResetMedia();
		static partial void ResetUI();
		static partial void BeginFrameUI();
		static partial void ResetTimeline();
		static partial void ResetPkg1();
		static partial void ResetPkg2();
	}
}
