// Stand-in for UnityEngine Time, Event, Debug, Application, Screen, SleepTimeout, LayerMask and Resources.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public partial class Time
	{
		internal static float t, dt, ut, udt, ft, real, scale = 1, fdt = 0.02f;
		internal static int frames;
		internal static bool inFixed;
		public static float time => inFixed ? ft : t;
		public static float deltaTime => inFixed ? fdt : dt;
		public static float unscaledTime => ut;
		public static float unscaledDeltaTime => udt;
		public static float fixedDeltaTime { get => fdt; set => fdt = Math.Max(0.0001f, value); }
		public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
		public static int frameCount => frames;
		public static int renderedFrameCount => frames;
	}

	// The GUI event OnGUI is called for: each frame a Layout and then a Repaint event; null outside OnGUI.
	public class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; internal set; }
	}

	public enum EventType { Repaint = 7, Layout = 8 }

	public partial class Debug
	{
		public static bool isDebugBuild => Player.IsDebugBuild;
		public static bool developerConsoleVisible { get; set; }
		static void Write(string prefix, object message) => Console.WriteLine(prefix + (message ?? "Null"));
		public static void Log(object message) => Write("", message);
		/// <summary>
		/// The context is ignored here and in the other overloads; Unity uses it to highlight the
		/// object in the Editor console.
		/// </summary>
		public static void Log(object message, Object context) => Write("", message);
		public static void LogWarning(object message) => Write("[Warning] ", message);
		public static void LogWarning(object message, Object context) => Write("[Warning] ", message);
		public static void LogError(object message) => Write("[Error] ", message);
		public static void LogError(object message, Object context) => Write("[Error] ", message);
		public static void LogException(Exception exception) => Write("[Exception] ", exception);
	}

	public partial class Application
	{
		public static bool isEditor => Player.IsEditor;
		/// <summary>
		/// Always true in this stub; in Unity it is false in the Editor outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage => Player.Language;
		public static event Action quitting;
		/// <summary>
		/// Only raises quitting; a Unity player build also shuts down, while here frames can still
		/// be stepped afterwards.
		/// </summary>
		public static void Quit() => quitting?.Invoke();
		internal static void ResetEvents() => quitting = null;
	}

	public sealed partial class Screen
	{
		public static int width => Player.ScreenWidth;
		public static int height => Player.ScreenHeight;
		public static float dpi => Player.ScreenDpi;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
	public sealed partial class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public partial struct LayerMask
	{
		int mask;
		internal static string[] names = new string[32];
		public int value { get => mask; set => mask = value; }
		public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };
		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
		internal static void ResetNames() { names = new string[32]; names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
	}

	public sealed partial class Resources
	{
		internal static readonly List<KeyValuePair<string, Object>> registry = new List<KeyValuePair<string, Object>>();
		static bool Under(string p, string path) => path == "" || p == path || p.StartsWith(path.TrimEnd('/') + "/");
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var r = new List<Object>();
			foreach (var kv in registry) if (Under(kv.Key, path) && systemTypeInstance.IsInstanceOfType(kv.Value) && kv.Value) r.Add(kv.Value);
			return r.ToArray();
		}
		public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
		/// <summary>
		/// Empty body: nothing is released, unlike Unity, which frees the asset's loaded data.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
	}
}
