// Stand-in for UnityEngine.SceneManagement: scenes built in code by host-registered builders, loaded/unloaded over frames.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData
	{
		static int nextHandle;
		internal readonly int handle = ++nextHandle;
		internal string name;
		internal int buildIndex;
		internal bool loaded, valid = true;
		internal readonly List<GameObject> roots = new List<GameObject>();
	}

	public partial struct Scene : IEquatable<Scene>
	{
		readonly SceneData d;
		internal Scene(SceneData data) { d = data; }
		internal SceneData Data => d;
		public string name => d?.name;
		public bool isLoaded => d != null && d.valid && d.loaded;
		public int handle => d?.handle ?? 0;
		public bool IsValid() => d != null && d.valid;
		public GameObject[] GetRootGameObjects() => d == null ? new GameObject[0] : d.roots.ToArray();
		public bool Equals(Scene other) => handle == other.handle;
		public override bool Equals(object other) => other is Scene s && Equals(s);
		public override int GetHashCode() => handle;
	}

	public partial class SceneManager
	{
		internal static readonly List<SceneData> scenes = new List<SceneData>();
		internal static SceneData active, building, ddol;
		internal static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
		internal static readonly List<Action> pending = new List<Action>();

		internal static SceneData NewObjectScene() => building ?? active;
		internal static void ResetScenes()
		{
			scenes.Clear(); builders.Clear(); pending.Clear(); building = null;
			active = new SceneData { name = "Main", buildIndex = 0, loaded = true };
			ddol = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
			scenes.Add(active);
		}
		public static int sceneCount => scenes.Count;
		public static Scene GetSceneAt(int index)
		{
			if (index < 0 || index >= scenes.Count) throw new ArgumentException("Invalid scene index " + index);
			return new Scene(scenes[index]);
		}
		public static Scene GetActiveScene() => new Scene(active);
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || !scenes.Contains(scene.Data)) return false;
			active = scene.Data;
			return true;
		}
		public static Scene GetSceneByName(string name)
		{
			foreach (var s in scenes) if (s.name == name) return new Scene(s);
			return default;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			int index = builders.FindIndex(kv => kv.Key == sceneName);
			if (index < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return null; }
			// progress is 0.9 from the start here; in Unity it rises from 0 while loading and
			// holds at 0.9 until activation is allowed.
			var op = new AsyncOperation { progress = 0.9f };
			var data = new SceneData { name = sceneName, buildIndex = index + 1 };
			scenes.Add(data);
			void Step()
			{
				if (!op.allowSceneActivation) { pending.Add(Step); return; }
				if (mode == LoadSceneMode.Single)
					foreach (var s in scenes.ToArray()) if (s != data) Unload(s);
				var prev = building;
				building = data;
				// Scene content comes from running the registered builder, not from scene data in
				// the build as in Unity.
				try { builders[index].Value(); } catch (Exception e) { World.Report(e); }
				finally { building = prev; }
				data.loaded = true;
				if (mode == LoadSceneMode.Single) active = data;
				op.Complete();
			}
			// Built on the second frame, so a frame's Update runs while it loads.
			pending.Add(() => pending.Add(Step));
			return op;
		}
		/// <summary>
		/// Loads the scene before returning by running the pending steps twice; Unity's LoadScene
		/// finishes on the next frame.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); World.RunPendingScenes(); World.RunPendingScenes(); }
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var d = scene.Data;
			if (d == null || !d.valid || !scenes.Contains(d) || scenes.Count == 1) { Debug.LogError("Unloading the last loaded scene or an invalid scene is not supported."); return null; }
			var op = new AsyncOperation();
			pending.Add(() => { Unload(d); op.Complete(); });
			return op;
		}
		static void Unload(SceneData d)
		{
			foreach (var go in d.roots.ToArray()) World.DestroyNow(go);
			d.loaded = false; d.valid = false;
			scenes.Remove(d);
			if (active == d) active = scenes.Count > 0 ? scenes[0] : null;
		}
	}
}
