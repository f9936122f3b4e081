/*
 * A Unity ScriptableObject asset that holds game-wide settings: a debug configuration, the
 * per-level scene table, the highest unlockable level index and four volume levels. Its DoStart,
 * DoUpdate and DoDisable methods only forward to DebugConfig, so whatever owns the asset must call
 * them for the debug configuration's lifecycle to run. Scene lookups go from
 * SceneConfigurationManagement.GetLevelIndex down to LevelsConfiguration, which matches a Scene
 * against the Atti array by name.
 */
using Dalsato;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "GameConfig", menuName = "ScriptableObjects/GameConfiguration", order = 1)]
public class GameConfiguration : ScriptableObject
{

    public DEBUG dbg;

    [SerializeField] public DEBUG.DebugConfig DebugConfig;

    [SerializeField] public SceneConfigurationManagement SceneConfiguration;

    public int MaxUnlockableLevelIndex = 6;
    /// <summary>
    /// The Range attributes bound these values to 0..1 in the Inspector only; code can still assign
    /// values outside that range.
    /// </summary>
    [Range(0, 1)] public float Volume = 1;
    [Range(0, 1)] public float Volume_Music = 1;
    [Range(0, 1)] public float Volume_InGameSounds = 1;
    [Range(0, 1)] public float Volume_Gui = 1;

    // ----------------------------------------------------------

    [Serializable]
    public class SceneConfigurationManagement
    {
        [Serializable]
        public class LevelsConfiguration
        {
            [Serializable]
            public class SceneConfigObject
            {
                [Serializable]
                public class RythmGameConfiguration
                {
                    public string ConversationName_Title = "GAME/TITLES/RYTHMGAME/ATTI/ATTO#_TITLE";
                    public string MusicName = "ATTO#_RYTHMGAME_MUSIC";
                    public string ConversationName_FinalScore = "GAME/TITLES/RYTHMGAME/FINALSCORE";
                    public string[] SlidesSubtitlesConversations;
                }
                public SceneCategoryEnum Category;

                public string SceneName;

                public string Title_DialogueName;

                [SerializeField] public RythmGameConfiguration RythmGameConfig;
            }

            public SceneConfigObject[] Atti;

            /// <summary>
            /// A linear scan that returns the index of the first Atti entry whose SceneName equals
            /// the scene's name, or -1 when none matches. With duplicate names, the lower index
            /// wins.
            /// </summary>
            public int GetLevelIndex(Scene scene) {
                for (int i = 0; i < Atti.Length; i++) {
                    if (Atti[i].SceneName == scene.name) return i;
                }
                return -1;
            }
        }

        public enum SceneCategoryEnum { Level };

        [SerializeField] public LevelsConfiguration LevelsConfig;

        public int GetLevelIndex(Scene scene) {
            return LevelsConfig.GetLevelIndex(scene);
        }
    }





    public void DoUpdate() {
        DebugConfig.DoUpdate();
    }
    public void DoStart() {
        DebugConfig.DoStart();
    }
    public void DoDisable() {
        DebugConfig.DoDisable();
    }
}
