/*
 * Loads level scenes additively, tracks the active one and hands its root Level to the level
 * manager. LoadLevel first adopts a Level already present in a loaded scene. Failing that, it
 * unloads the current level scene, resetting the other managers, and chains an additive load whose
 * completion activates the new scene. setCurLevel is where the level is published and both
 * handlers fire. While an unload or load operation is pending, IsLoading is true and the loading
 * panel is shown.
 */
using static GameConfiguration.SceneConfigurationManagement.LevelsConfiguration;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using static GameProgressManagement.GameStatus;

public class LoadManagement : MonoBehaviour {

	//
	AsyncOperation curLoadLevelSceneAsyncOperation;
	SceneConfigObject curSceneConfigObject;
	/// <summary>
	/// Loaded listeners accumulate through AddListener_LevelSceneLoaded, while the activated
	/// handler is replaced by a single callback on each LoadLevel call.
	/// </summary>
	EventHandler eventHandler_LevelSceneLoaded;
	EventHandler eventHandler_LevelSceneActivated;
	AsyncOperation curUnLoadLevelSceneAsyncOperation;

	//
	private Scene _curActiveLevelScene;
	/// <summary>
	/// Setting this makes the scene Unity's active scene and publishes its root Level.
	/// prepareLoadingLevelScene writes the backing field directly, which skips SetActiveScene.
	/// </summary>
	public Scene CurActiveLevelScene
	{
		get
		{
			return _curActiveLevelScene;
		}
		private set
		{
			//
			_curActiveLevelScene = value;

			//
			SceneManager.SetActiveScene(value);

			//
			setCurLevel(this.getLevelInScene(value, false));
		}
	}

	//
	void setCurLevel(Level level)
	{
		//
		Main.Instance.GameManager.LevelManager.CurLevel = level;
		// worldPositionStays is true, so the level keeps the world placement it had in its own
		// scene.
		Main.Instance.GameManager.LevelManager.CurLevel.transform.SetParent(Main.Instance.GameManager.GameContainer, true);

		//
		if (this.eventHandler_LevelSceneLoaded != null)
		{
			this.eventHandler_LevelSceneLoaded(this, null);
		}
		if (this.eventHandler_LevelSceneActivated != null)
		{
			this.eventHandler_LevelSceneActivated(this, null);
		}
	}

	//
	Level getLevelInScene(bool recurse)
	{
		//
		return null;
	}
	Level getLevelInScene(Scene scene, bool recurse)
	{
		//
		foreach (GameObject c in scene.GetRootGameObjects())
		{
			Level level = recurse ? c.GetComponentInChildren<Level>(true) : c.GetComponent<Level>();
			if (level != null)
				return level;
		}

		//
		return null;
	}

	//
	public void Init()
	{
		
	}
	public void AddListener_LevelSceneLoaded(EventHandler callback)
	{
		this.eventHandler_LevelSceneLoaded += callback;
	}

	//
	public GuiPanel Panel;
	void Update()
	{
		//
		Panel.gameObject.SetActive(IsLoading);
	}
	public bool IsLoading
    {
        get
        {
			return curUnLoadLevelSceneAsyncOperation != null || curLoadLevelSceneAsyncOperation != null;
		}
    }

	//
	public void LoadLevel(int? levelIndex = null)
	{
		//
		ProgressVariable.Value curLevelVar = Main.Instance.GameManager.GameProgressManager.CurGameStatus.GameDataVar;

		//
		this.prepareLoadingLevelScene(Main.Instance.GameConfig.SceneConfiguration.LevelsConfig.Atti[(levelIndex != null) ? levelIndex.Value : 0], new EventHandler(Main.Instance.GameManager.OnLevelSceneActivated));
	}
	void prepareLoadingLevelScene(SceneConfigObject sceneConfigObj, EventHandler callback)
	{
		//
		eventHandler_LevelSceneActivated = null;
		eventHandler_LevelSceneActivated += callback;

		//
		Level level = null;
		this.curSceneConfigObject = sceneConfigObj;
		// Suppose no active scene is set yet and Levels sit in two loaded scenes: the first
		// becomes current and the second is disabled. If an active scene was already set, every
		// Level found is disabled, so the current scene is unloaded and the configured scene is
		// loaded.
		for (int i = 0; i < SceneManager.sceneCount; i++) {
			Scene c = SceneManager.GetSceneAt (i);
			Level level_iter = this.getLevelInScene(c, false);
			if (level_iter != null)
			{
				//
				level_iter.transform.SetParent(Main.Instance.GameManager.GameContainer, true);

				if (!_curActiveLevelScene.IsValid()) {
					//
					_curActiveLevelScene = c;

					//
					level = level_iter;
				} else
				{
					level_iter.gameObject.SetActive(false);
				}
			}
		}
		// Passing loadLevelScene as the completion starts the new load only after the old scene is
		// gone, or at once when nothing is loaded.
		if (level == null) {
			this.UnloadCurrentLevel (this.loadLevelScene);
		} else {
			this.setCurLevel(level);
		}
	}
	void loadLevelScene(AsyncOperation obj)
	{
        //
        curLoadLevelSceneAsyncOperation = SceneManager.LoadSceneAsync(curSceneConfigObject.SceneName, LoadSceneMode.Additive);
		Helpers.Assert(this.curLoadLevelSceneAsyncOperation != null);
		this.curLoadLevelSceneAsyncOperation.completed += onLoadLevelSceneCompleted;
    }
	public void UnloadCurrentLevel(Action<AsyncOperation> completeAction)
	{
		//
		curUnLoadLevelSceneAsyncOperation = null;

		//
		if (CurActiveLevelScene.isLoaded)
		{
			//
			foreach (GameObject c in CurActiveLevelScene.GetRootGameObjects())
			{
				if (c != null)
				{
					c.gameObject.SetActive(false);
				}
			}

			//reset crt scene + dependencies
			Main.Instance.GuiManager.Dialogue_SystemDoReset();
			Main.Instance.AudioManager.DoReset();
			Main.Instance.CameraManager.GameCamera.DoReset();
			Main.Instance.GameManager.LevelManager.DoReset();
			Main.Instance.InputManager.DoReset();

			//
			curUnLoadLevelSceneAsyncOperation = SceneManager.UnloadSceneAsync(CurActiveLevelScene);
			Helpers.Assert(this.curUnLoadLevelSceneAsyncOperation != null);
			this.curUnLoadLevelSceneAsyncOperation.completed += completeAction;
			// Registered after completeAction, so the next load starts before this operation is
			// cleared and IsLoading stays true between unload and load.
			this.curUnLoadLevelSceneAsyncOperation.completed += onUnloadPreviousLevelSceneCompleted;

			//
			var level = getLevelInScene(SceneManager.GetSceneAt(0), true);
			if (level != null)
			{
				//
				Destroy(level.gameObject);
				// Destroy takes effect at the end of the frame, so level is still usable here.
				level.InputConstraintsManager.ClearRequesters();
			}
		}
		else
		{
			// With nothing to unload, the callback runs synchronously with a null operation, which
			// loadLevelScene ignores.
			completeAction(null);
		}
	}
	void onUnloadPreviousLevelSceneCompleted(AsyncOperation obj)
	{
		//
		curUnLoadLevelSceneAsyncOperation = null;

		//
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}
	void onLoadLevelSceneCompleted(AsyncOperation obj)
	{
		this.CurActiveLevelScene = SceneManager.GetSceneByName(this.curSceneConfigObject.SceneName);

		//
		curLoadLevelSceneAsyncOperation = null;
    }
}
