/*
 * Holds the level title, rhythm game and examine cutscenes and starts them through one path that
 * tracks which ones are running. ExecuteCutScene registers the caller's finish callback and then
 * an internal one that drops the cutscene from the running list. It then executes the cutscene and
 * adds it to that list. The base finish clears its finish listeners before invoking them, so both
 * callbacks fire once per run. The Execute helpers prepare their specific cutscene before going
 * through that path, and DoReset resets all three and empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class manage the cutscenes of the game.
/// </summary>
[Serializable]
public class CutScenesManagement
{
    /////////////////////////////////////////////////////////////////////////
    public CutSceneBase CutScene_LevelTitle;

    /// <summary> CutScene that activates at the start of the game after a scoreboard level. </summary>
    public CutSceneRythmGame CutScene_RythmGame;

    /// <summary> CutScene that activates when the player reaches a point with an interactable item on the world map. </summary>
    public CutSceneExamine CutScene_Examine;

    /////////////////////////////////////////////////////////////////////////
    // Attributes
    /////////////////////////////////////////////////////////////////////////
    private List<CutSceneBase> runningCutScenes = new List<CutSceneBase>();

    /////////////////////////////////////////////////////////////////////////
    // Methods
    /////////////////////////////////////////////////////////////////////////
    public void Init()
    {
        CutScene_LevelTitle.Init();
        CutScene_RythmGame.Init();
        CutScene_Examine.Init();
    }

    /////////////////////////////////////////////////////////////////////////
    public void DoReset()
    {
        CutScene_LevelTitle.DoReset();
        CutScene_RythmGame.DoReset();
        CutScene_Examine.DoReset();

        // A new list replaces the old one rather than waiting for finish callbacks to remove the
        // entries.
        runningCutScenes = new List<CutSceneBase>();
    }

    /////////////////////////////////////////////////////////////////////////
    public void ExecuteCutScene(int levelIndex, CutSceneBase cutScene, CutSceneBase cutSceneResumeOnFinish = null, EventHandler finishCallback = null, UnityEngine.Object[] objs = null)
    {
        if (cutScene != null)
        {
            // Bind a delegate when this cutscene finish.
            if (finishCallback != null)
            {
                // Added before onCutsceneFinish, so the caller's callback runs first when the
                // cutscene finishes.
                cutScene.AddListener_Finish(finishCallback);
            }

            // Bind a delegate for when the cutscene finish.
            cutScene.AddListener_Finish(this.onCutsceneFinish);
            // Call the execute method.
            cutScene.Execute(levelIndex, cutSceneResumeOnFinish, objs);
            runningCutScenes.Add(cutScene);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void onCutsceneFinish(System.Object sender, EventArgs e)
    {
        // The base finish passes the cutscene itself as sender, so the matching entry is removed;
        // List.Remove drops only the first match.
        runningCutScenes.Remove(sender as CutSceneBase);
    }

    /////////////////////////////////////////////////////////////////////////
    public void ExecuteLevelTitleScene(CutSceneBase cutSceneResumeOnFinish = null, EventHandler finishCallback = null)
    {
        // In debug builds with the bypass flag on, no cutscene runs: the camera fade is set to 1
        // and the callback is called directly with a null argument.
        if (Debug.isDebugBuild && Main.Instance.GameConfig.DebugConfig.BypassCutsceneLevelStart)
        {
            Main.Instance.CameraManager.GameCamera.FadeSet(1);
            if (finishCallback != null)
            {
                finishCallback(this, null);
            }
            return;
        }

        // If the cutscene is not already being played.
        if (CutScene_LevelTitle != cutSceneResumeOnFinish)
        {
            // Execute CutScene
            ExecuteCutScene(Main.Instance.GameManager.LevelManager.CurLevel.Index, CutScene_LevelTitle, cutSceneResumeOnFinish, finishCallback);

        }
    }

    /////////////////////////////////////////////////////////////////////////
    public void ExecuteRythmGame(int levelIndex, CutSceneBase cutSceneResumeOnFinish = null, EventHandler finishCallback = null, UnityEngine.Object[] objs = null)
    {
        if (CutScene_RythmGame != null)
        {
            // Clears the finish listeners and button handlers left from an earlier run before new
            // ones are bound.
            CutScene_RythmGame.RemoveAllListeners();
            ExecuteCutScene(levelIndex, CutScene_RythmGame, cutSceneResumeOnFinish, finishCallback, objs);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public void ExecuteExamine(CutSceneExamine.ExamineUITemplateEnum template, CutSceneBase cutSceneResumeOnFinish, int imageIndex, Boolean needDragToContinue = false, EventHandler finishCallback = null)
    {
        if (CutScene_Examine != null)
        {
            // CutSceneExamine.Execute reads all three values, so they are set before
            // ExecuteCutScene; setting Template also selects the layout that Execute fills.
            CutScene_Examine.NeedDragToContinue = needDragToContinue;
            CutScene_Examine.ImgTextureIndex = imageIndex;
            CutScene_Examine.Template = template;
            ExecuteCutScene(Main.Instance.GameManager.LevelManager.CurLevel.Index, CutScene_Examine, cutSceneResumeOnFinish, finishCallback);
        }
    }
}
