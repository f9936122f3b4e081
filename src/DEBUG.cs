/*
 * Holds debug settings and logging helpers: serializable config classes for start-up bypasses and
 * per-category message switches, a message category enum, and static formatting and logging
 * helpers. getMessageEnable decides per category whether a message is enabled. It reads either the
 * given entity's debugParams or the global switches under
 * Main.Instance.GameConfig.DebugConfig.Messages. getMessageColor picks a rich-text color tag per
 * category. The vector Log overloads format the vector and forward it to Log under GENERIC.
 */
using System;
using UnityEngine;


public class DEBUG
{
    /// <summary>
    /// Serializable so that Unity stores it as part of the game config; DoStart, DoUpdate and
    /// DoDisable have empty bodies.
    /// </summary>
    [Serializable]
    public class DebugConfig
    {
        public bool BypassMainMenuOnStart;
        public bool BypassCutsceneLevelStart;
        public bool BypassLoadSaveProgress;
        public bool BypassAndLaunchRythmGame;
        public int Start_ZoneIndex;


        /// <summary>
        /// Global switches read by getMessageEnable for categories not tied to an entity:
        /// CommunicationMessages, Listeners and Audio, plus AImanager when an AI message has no
        /// entity.
        /// </summary>
        public MessageDebug Messages;

        [Serializable]
        public class MessageDebug
        {
            public bool DISABLE_ALL;

            public bool Warnings;
            public bool CommunicationMessages;
            public bool Listeners;
            public bool AImanager;
            public bool Audio;
        }

        public void DoStart()
        {

        }

        public void DoUpdate()
        {

        }

        public void DoDisable()
        {

        }
    }


    /// <summary>
    /// Per-entity switches read through an entity's debugParams for Initializations, Anims,
    /// MachineStates, AI, Skins (via SkinManagers) and Effects messages.
    /// </summary>
    [Serializable]
    public class DebugEntityParameters
    {
        public bool OverlayData;
        public bool Initializations;
        public bool MachineStates;
        public bool Anims;
        public bool AI;
        public bool SkinManagers;
        public bool Effects;
    }

    public enum TypeEnum
    {
        GENERIC,
        ERROR,
        WARNING,
        Initializations,
        CommunicationMessages,
        Anims,
        MachineStates,
        Listeners,
        AI,
        Skins,
        Effects,
        Audio,
        InputConstraints,
    }



    /// <summary>
    /// Joins the components with " , ", so (1.5, 2) gives "1.5 , 2"; number formatting follows the
    /// current culture.
    /// </summary>
    public static string Vector(Vector2 v)
    {
        return (v.x + " , " + v.y);
    }
    public static string Vector(Vector3 v)
    {
        return (v.x + " , " + v.y + " , " + v.z);
    }

    public static void Log(Vector2 v)
    {
        Log(TypeEnum.GENERIC, Vector(v));
    }

    public static void Log(Vector3 v)
    {
        Log(TypeEnum.GENERIC, Vector(v));
    }


    public static void Log(TypeEnum msgType, string msg, Entity e = null, bool forcedView = false, UnityEngine.Object context = null, bool pauseEditor = false)
    {
    }

    /// <summary>
    /// Prefixes the message with the frame count in brackets, for example "[120] msg", which lets
    /// entries from the same frame be matched up.
    /// </summary>
    static void logWarning(string msg, UnityEngine.Object context = null)
    {
        Debug.LogWarning("[" + Time.frameCount + "] " + msg, context);
    }
    static void logError(string msg, UnityEngine.Object context = null)
    {
        // Makes the development console visible before the error is logged.
        Debug.developerConsoleVisible = true;

        Debug.LogError("[" + Time.frameCount + "] " + msg, context);
    }

    /// <summary>
    /// Initializations, Anims and MachineStates need an entity: with a null entity they break out
    /// of the switch and reach the final false. AI instead falls back to the global AImanager
    /// switch. GENERIC and unlisted categories such as ERROR, WARNING and InputConstraints return
    /// true.
    /// </summary>
    static bool getMessageEnable(Entity e, TypeEnum msgType)
    {
        switch (msgType)
        {
            case TypeEnum.GENERIC:
                return true;

            case TypeEnum.Initializations:
                if (e != null)
                {
                    return e.debugParams.Initializations;
                }

                break;

            case TypeEnum.CommunicationMessages:
                return Main.Instance.GameConfig.DebugConfig.Messages.CommunicationMessages;

            case TypeEnum.Anims:
                if (e != null)
                {
                    return e.debugParams.Anims;
                }

                break;

            case TypeEnum.MachineStates:
                if (e != null)
                {
                    return e.debugParams.MachineStates;
                }

                break;

            case TypeEnum.Listeners:
                return Main.Instance.GameConfig.DebugConfig.Messages.Listeners;

            case TypeEnum.AI:
                if (e != null)
                {
                    return e.debugParams.AI;
                }

                return Main.Instance.GameConfig.DebugConfig.Messages.AImanager;

            case TypeEnum.Skins:
                return e.debugParams.SkinManagers;

            case TypeEnum.Effects:
                return e.debugParams.Effects;

            case TypeEnum.Audio:
                return Main.Instance.GameConfig.DebugConfig.Messages.Audio;

            default:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns only an opening rich-text color tag, without the closing tag. ERROR, WARNING, Audio
    /// and InputConstraints get an empty string, meaning no tag.
    /// </summary>
    static string getMessageColor(TypeEnum msgType)
    {
        string result = string.Empty;

        switch (msgType)
        {
            case TypeEnum.Initializations:
                result = "<color=lime>";
                break;

            case TypeEnum.GENERIC:
                result = "<color=grey>";
                break;

            case TypeEnum.CommunicationMessages:
                result = "<color=white>";
                break;

            case TypeEnum.Anims:
                result = "<color=yellow>";
                break;

            case TypeEnum.MachineStates:
                result = "<color=cyan>";
                break;

            case TypeEnum.Listeners:
                result = "<color=blue>";
                break;

            case TypeEnum.AI:
                result = "<color=teal>";
                break;

            case TypeEnum.Skins:
                result = "<color=purple>";
                break;

            case TypeEnum.Effects:
                result = "<color=maroon>";
                break;

        }

        return result;

    }

    public static void DrawOverlayData<T>(T o) where T : MonoBehaviour, IDebugable
    {

    }

}
