/*
 * A MonoBehaviour that ties together the level, entity, AI and progress managers. Init must run
 * before DoStart: it initializes the entity, level and AI managers in that order and subscribes to
 * main-character changes. DoStart then either loads saved progress or uses the defaults, and in
 * the editor it can jump straight into a level. DoFixedUpdate forwards to the AI manager, and
 * OnLevelSceneActivated starts the current level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Dalsato.TimelineTransformBlender;

public class GameManagement : MonoBehaviour
{
    [SerializeField] public LevelManagement LevelManager;
    [SerializeField] public EntityManagement EntityManager;
    [SerializeField] public AIManagement AiManager;
    [SerializeField] public GameProgressManagement GameProgressManager;


    [SerializeField] public Transform GameContainer;

    // ------------------------------------------------------------

    /// <summary>
    /// Initializer method
    /// </summary>
    public void Init() {
        EntityManager.Init();
        LevelManager.Init();
        AiManager.Init();

        EntityManager.Characters.AddListener_CurMainCharacterChanged(onMainCharacterChanged);
    }

    public void DoStart() {
        // Saved progress is skipped only when this is a debug build and the bypass flag is also
        // set. In a release build the flag is ignored and the save is always loaded.
        if (!(Debug.isDebugBuild && Main.Instance.GameConfig.DebugConfig.BypassLoadSaveProgress)) GameProgressManager.LoadGameStatus();
        else GameProgressManager.UseDefaultGameStatus();


        // This checks Application.isEditor rather than isDebugBuild, so the shortcut never applies
        // in a player build, not even a development one.
        if (Application.isEditor && Main.Instance.GameConfig.DebugConfig.BypassMainMenuOnStart) {
            Main.Instance.LoadManager.LoadLevel();
        }
    }

    public void DoFixedUpdate() {
        AiManager.DoFixedUpdate();
    }

    #region EVENTS

    public void OnLevelSceneActivated(System.Object sender, EventArgs args) {

        // Its signature fits an EventHandler. The first argument is fixed at 0, and the zone index
        // comes from the debug config only in the editor; otherwise it is zone 0.
        Main.Instance.GameManager.LevelManager.StartCurrentLevel(0, Application.isEditor ? Main.Instance.GameConfig.DebugConfig.Start_ZoneIndex : 0);
    }

    #endregion




    private void onMainCharacterChanged(System.Object sender, EntityManagement_Characters.EventArgs_MainCharChanged e) {

    }
    public class EnventArgs_TargetObject : EventArgs
    {
        public UnityEngine.Object TargetObject;

        public EnventArgs_TargetObject(UnityEngine.Object targetObject) {
            TargetObject = targetObject;
        }
    }

    public enum SiblingPosEnum { None, First, Last };
}
