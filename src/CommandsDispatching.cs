using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Cinemachine;

using Dalsato.TimelineEzEvents;
using Dalsato.TimelineTransformBlender;
using PixelCrushers.DialogueSystem;
using PixelCrushers;

/// <summary>
/// Behaviour intended to be added as a child of a PlayableDirector, so the SendCommand() method can be targeted in TECTimelineEventReceiverUnity clips
/// just because the object exists with this behaviour in the scene will make the behaviour work (console warnings shows that methods are being executed).
///
/// All the commands are intended to be called from TECTimelineEventReceiverUnity clips. Some of these command can have associated
/// EzEvents that looks like TECTimelineEventReceiverUnity clips but live in Empty objects to show some missing features in timeline editor like showing
/// EzEvent parameters, combobox, font colors, etc. in order to better understand what values are being fed to command.
///
/// Please notice the directive parameters order are normally positiond in the order that the called methods normally have their parameters.
/// EzEvents can also be called from commands methods like the specific commands for camera fades.
/// </summary>
public class CommandsDispatching : MonoBehaviour
{
    #region TimelineCommands_Declarations
    /// <summary>
    /// Action to be executed on timeline for Timeline_PlayControl command.
    /// </summary>
    public enum TimelinePlayStatusEnum
    {
        /// <summary>
        /// Pause keeps the playhead where it is so Resume continues from the same time.
        /// </summary>
        Pause,
        Resume,
        RewindAndStart,
    }
    #endregion
    #region ClassContent
    /// <summary>
    /// The Director that will have this behaviour that will listen events.
    /// </summary>
    public PlayableDirector Director;

    /// <summary>
    /// Empty and virtual so subclasses can extend start up.
    /// </summary>
    protected virtual void Awake()
    {
    }

    #region Commands
    #region AI
    /// <summary>
    /// Cancels all current running AI sequences from a character or all sequences containing a character.
    /// </summary>
    /// <param name="charName">The name of the character associated to an AI sequence.</param>
    public virtual void AI_AbortRunningSequence(EntityManagement_Characters.CharactersNameEnum charName)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        // Looks the character up by name, then uses the object overload.
        AI_AbortRunningSequence(ch.gameObject);
    }

    /// <summary>
    /// Cancels all current running AI sequences from a character game object or all sequences containing it.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object of a character fed as an __ExposedParameter.</param>
    public virtual void AI_AbortRunningSequence(UnityEngine.Object characterObj)
    {
        // The object must be a GameObject holding a Character, or the cast or the call fails.
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        Main.Instance.GameManager.AiManager.AbortSequence(ch);
    }
    #endregion

    #region AnchorPoints
    /// <summary>
    /// Overrides or stops overriding the cur specific conditions that disables anchor points interaction.
    /// You may for example overrides an anchor point interaction when a conversation is playing (at the mote this is just to make properly interaction checks on AI navigation)
    /// </summary>
    public virtual void AnchorPoint_OverrideDisableStates(UnityEngine.Object anchorPoint, bool overrides)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        an.OverrideDisableStates = overrides;
    }

    /// <summary>
    /// Sets the interactible anchor point input type.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    /// <param name="interactionInput">The type of the interaction input.</param>
    public virtual void AnchorPoint_SetInteractInput(UnityEngine.Object anchorPoint, AnchorPointInteractible.InteractInputEnum interactionInput)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        an.InteractInputMode = interactionInput;
    }

    /// <summary>
    /// Changes the interactible anchor point character that is allowed to use it.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    /// <param name="interactionMode">The mode (intended to say which character must use it) or the type of the interaction.</param>
    public virtual void AnchorPoint_SetInteractMode(UnityEngine.Object anchorPoint, AnchorPointInteractible.InteractCharacterModeEnum interactionMode)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        an.InteractCharacterMode = interactionMode;
    }

    /// <summary>
    /// Executes the interaction of an anchor point, as if the player triggered it.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    public virtual void AnchorPoint_ExecuteInteraction(UnityEngine.Object anchorPoint)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        // Passing null runs the interaction with no interacting entity, as a scripted trigger.
        an.ExecuteInteraction(null);
    }

    /// <summary>
    /// Same of pressing the touch button, just used mostly for animated frames he can skip.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    public virtual void AnchorPoint_ClickBtnInteraction(UnityEngine.Object anchorPoint)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        an.ClickInteractButton();
    }

    /// <summary>
    /// Sets if an anchor point game object is active or not.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    /// <param name="active">The status.</param>
    public virtual void AnchorPoint_SetActiveStatus(UnityEngine.Object anchorPoint, bool active)
    {
        AnchorPoint an = ((GameObject)anchorPoint).GetComponent<AnchorPoint>();
        an.gameObject.SetActive(active);
    }

    /// <summary>
    /// Sets if an anchor point in interactible, will prevent click listeners from firing.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    /// <param name="enabled">If its interaction handling should be enabled or not.</param>
    public virtual void AnchorPoint_SetInputStatus(UnityEngine.Object anchorPoint, bool enabled)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        // The stored flag is the inverse of the parameter, so enabled true clears IsInputDisabled.
        an.IsInputDisabled = !enabled;
    }

    /// <summary>
    /// Pauses the timeline until something interacts with the anchor point.
    /// </summary>
    /// <param name="anchorPoint">The UnityEngine.Object that is the anchor (not game object)</param>
    public virtual void AnchorPoint_TimelinePauseUntilInteract(UnityEngine.Object anchorPoint)
    {
        AnchorPointInteractible an = ((GameObject)anchorPoint).GetComponent<AnchorPointInteractible>();
        // The pause comes before the listener is added, so an interaction during this call cannot
        // resume before the pause.
        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        an.AddListener_Interact(onSomethingBlockingTimelineCompleted);
    }
    #endregion
    #region Audio
    /// <summary>
    /// Sends a request to play a music in the audioManager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="restart">If audio is already playing, should it be restarted from the zero time.</param>
    /// <param name="fadeTime">Fade in time to make volume goes from 0 to initial, and the time 0, old a pitch to go from low to normal (0.3 or backwards).</param>
    /// <param name="volume">The volume.</param>
    public virtual void Audio_PlayMusic(string audioName, bool restart, float fadeTime, float volume)
    {
        // This overload always starts at time 0 and loops.
        Main.Instance.AudioManager.PlayMusic(audioName, 0, true, restart, fadeTime, volume);
    }
    /// <summary>
    /// Sends a request to play a music in the audioManager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="startTime">If the clip should start from a specific time.</param>
    /// <param name="loop">If it should loop.</param>
    /// <param name="restart">If audio is already playing: should it be restarted from the zero time. If false, it gets the custom start time again... should only be TRUE if a the same music namebe played with different start times or cutscene could run on it.</param>
    /// <param name="fadeTime">Fade in time to make volume goes from 0 to initial, and the time 0, old a pitch to go from low to normal (0.3 or backwards).</param>
    /// <param name="volume">The volume.</param>
    public virtual void Audio_PlayMusic(string audioName, float startTime, bool loop, bool restart, float fadeTime, float volume)
    {
        Main.Instance.AudioManager.PlayMusic(audioName, startTime, loop, restart, fadeTime, volume);
    }
    /// <summary>
    ///  Immediately changes the volume in the audio manager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="masterVolume">The volume.</param>
    public virtual void Audio_MusicSetMasterVolume(string audioName, float masterVolume)
    {
        Main.Instance.AudioManager.MusicSetMasterVolume(audioName, masterVolume);
    }
    /// <summary>
    ///  Immediately changes the volume in the audio manager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="volume">The volume.</param>
    public virtual void Audio_MusicSetVolume(string audioName, float volume)
    {
        Main.Instance.AudioManager.MusicSetVolume(audioName, volume);
    }
    /// <summary>
    /// Starts the fade in effect of an audio in the audioManager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="duration">Fade in duration to make volume goes from 0 to initial, and the time 0, old a pitch to go from low to normal (0.3 or backwards).</param>
    public virtual void Audio_MusicFadeIn(string audioName, float duration)
    {
        Main.Instance.AudioManager.MusicFadeIn(audioName, duration);
    }
    /// <summary>
    /// Starts the fade out effect of an audio in the audioManager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="duration">Fade in duration to make volume goes from 0 to initial, and the time 0, old a pitch to go from low to normal (0.3 or backwards).</param>
    /// <param name="stopAfterFade">Attempts to stop the audio when volume reaches 0 and time is paused.</param>
    public virtual void Audio_MusicFadeOut(string audioName, float duration, bool stopAfterFade)
    {
        Main.Instance.AudioManager.MusicFadeOut(audioName, duration, stopAfterFade);
    }
    /// <summary>
    /// Attempts to stop music in the audio manager.
    /// </summary>
    /// <param name="audioName">The name of the audio.</param>
    /// <param name="fadeTime">Fade out duration to make volume goes initial volume to 0, and the pitch time goes from 1 to 0.3.</param>
    public virtual void Audio_StopMusic(string audioName, float fadeTime)
    {
        Main.Instance.AudioManager.StopMusic(audioName, fadeTime);
    }

    public virtual void Audio_PlaySoundFx(UnityEngine.Object audioObj, float fadeTime, float volume)
    {
        AudioObjSoundEffect sfx = ((GameObject)audioObj).GetComponent<AudioObjSoundEffect>();
        Main.Instance.AudioManager.PlaySoundFx(sfx, fadeInTime: fadeTime, volume: volume);
    }
    public virtual void Audio_PlaySoundFx(string audioName, float fadeTime, float volume)
    {
        Main.Instance.AudioManager.PlaySoundFx(audioName, false, fadeInTime: fadeTime, volume: volume);
    }
    public virtual void Audio_StopSoundFx(UnityEngine.Object audioObj, float fadeTime)
    {
        AudioObjSoundEffect sfx = ((GameObject)audioObj).GetComponent<AudioObjSoundEffect>();
        Main.Instance.AudioManager.StopSoundFx(sfx, fadeTime);
    }
    public virtual void Audio_SetSoundFxVolume(UnityEngine.Object audioObj, float volume)
    {
        AudioObjSoundEffect sfx = ((GameObject)audioObj).GetComponent<AudioObjSoundEffect>();
        sfx.Volume = volume;
    }

    public virtual void Audio_SoundFxFadeOut(UnityEngine.Object audioObj, float fadeTime)
    {
        AudioObjSoundEffect sfx = ((GameObject)audioObj).GetComponent<AudioObjSoundEffect>();
        Main.Instance.AudioManager.SoundFxFadeOut(sfx, fadeTime);
    }
    public virtual void Audio_SoundFxFadeIn(UnityEngine.Object audioObj, float fadeTime)
    {
        AudioObjSoundEffect sfx = ((GameObject)audioObj).GetComponent<AudioObjSoundEffect>();
        Main.Instance.AudioManager.SoundFxFadeIn(sfx, fadeTime);
    }
    #endregion
    #region Camera
    /// <summary>
    /// Sets the background color of the camera logic in Camera manager.
    /// </summary>
    /// <param name="color">The color to be applied.</param>
    /// <param name="modifyAlpha">If color alpha should be also modified.</param>
    public virtual void Camera_SetFadeBgColor(Color color, bool modifyAlpha)
    {
        Main.Instance.CameraManager.GameCamera.cameraEffectsManager.SetBgColor(color, modifyAlpha);
    }

    /// <summary>
    /// Request a full screen fade in (fades to backgorund color).
    /// </summary>
    /// <param name="fadeTime">Fade time.</param>
    /// <param name="blockAndResumeTimeline">If commands dispatching should block</param>
    public virtual void Camera_FadeIn(float fadeTime, bool blockAndResumeTimeline)
    {
        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        }
        // The resume callback goes to the fade only when blocking, so a non-blocking fade never
        // resumes the timeline.
        Main.Instance.CameraManager.GameCamera.FadeIn(fadeTime, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null);
    }
    /// <summary>
    /// Request a full screen fade out (fades to backgorund color).
    /// </summary>
    /// <param name="fadeTime">Fade time.</param>
    /// <param name="blockAndResumeTimeline">If commands dispatching should block</param>
    public virtual void Camera_FadeOut(float fadeTime, bool blockAndResumeTimeline)
    {
        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        }
        // Same pattern as the fade in: pause first, then the fade completion resumes.
        Main.Instance.CameraManager.GameCamera.FadeOut(fadeTime, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null);
    }
    #endregion
    #region CutScene
    /// <summary>
    /// Checks if all specified gameplay aspects are finished or not, usually used to know if a cutscene can finish or still needs to wait.
    /// </summary>
    /// <param name="conversations">If checks if conversation is playing.</param>
    /// <param name="charactersAI">If checks if a character is doing a related AI sequence.</param>
    /// <param name="conversationName">The name of the conversation to check.</param>
    /// <param name="charName">The name of the character to check.</param>
    /// <returns></returns>
    public virtual bool CheckGameplayCompleted(bool conversations, bool charactersAI, bool none, bool none2, string conversationName, EntityManagement_Characters.CharactersNameEnum charName)
    {
        // Each check passes when its flag is false, so with both flags false this always returns
        // true; the none parameters are ignored.
        bool conv = conversations == false || !Dialogue_IsConversationPlaying(conversationName);
        // The AI check uses the same null-character fallback as MainChar_HasAiSequenceRunning, so
        // an unknown name waits on any running sequence.
        bool ai = charactersAI == false || !MainChar_HasAiSequenceRunning(charName);

        return conv && ai;
    }

    /// <summary>
    /// Executes a cutscene in the CutScenesManager.
    /// </summary>
    /// <param name="obj">The UnityEngine.Object of the cutscene to be executed.</param>
    /// <param name="resumeOnFinish">A UnityEngine.Object of another CutScene to be resumed after this one.</param>
    public virtual void CutScene_Execute(UnityEngine.Object obj, UnityEngine.Object resumeOnFinish)
    {
        CutSceneBase cs = ((GameObject)obj).GetComponent<CutSceneBase>();
        // A null resumeOnFinish means no cutscene is resumed afterwards.
        CutSceneBase resumeOnFinishObj = resumeOnFinish != null ? ((GameObject)resumeOnFinish).GetComponent<CutSceneBase>() : null;

        // The cutscene runs under the current level's index.
        Main.Instance.GameManager.LevelManager.CutScenesManager.ExecuteCutScene(Main.Instance.GameManager.LevelManager.CurLevel.Index, cs, resumeOnFinishObj);
    }

    /// <summary>
    /// Executes a rithym game cutscene in the CutScenesManager.
    /// </summary>
    /// <param name="resumeOnFinish">A UnityEngine.Object of another CutScene to be resumed after this one.</param>
    public virtual void CutScene_ExecuteRythmGame(UnityEngine.Object resumeOnFinish, bool blockAndResumeTimeline)
    {
        CutSceneBase resumeOnFinishObj = resumeOnFinish != null ? ((GameObject)resumeOnFinish).GetComponent<CutSceneBase>() : null;

        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        }

        // The rhythm game uses the current level's slide sprites, and resumes the timeline only
        // when blocking.
        Main.Instance.GameManager.LevelManager.CutScenesManager.ExecuteRythmGame(Main.Instance.GameManager.LevelManager.CurLevel.Index, resumeOnFinishObj, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null, Main.Instance.GameManager.LevelManager.CurLevel.SpritesSlidesRythmGame);
    }

    /// <summary>
    /// Executes a CutSceneExamine in the CutScenesManager.
    /// </summary>
    /// <param name="template">The CutSceneExamine UI template to be applied.</param>
    /// <param name="resumeOnFinish">A UnityEngine.Object of another CutScene to be resumed after this one.</param>
    /// <param name="imgIndex">The index of the image in the void sprites retrieved from the CurLevel.TexturesConfig.Misc texture sheet.</param>
    /// <param name="needDragToContinue">If is a drag image.</param>
    public virtual void CutScene_ExecuteExamine(CutSceneExamine.ExamineUITemplateEnum template, UnityEngine.Object resumeOnFinish, int imgIndex, bool needDragToContinue, bool blockAndResumeTimeline)
    {
        CutSceneBase resumeOnFinishObj = resumeOnFinish != null ? ((GameObject)resumeOnFinish).GetComponent<CutSceneBase>() : null;

        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        }

        // Pauses before the examine starts so its completion resumes.
        Main.Instance.GameManager.LevelManager.CutScenesManager.ExecuteExamine(template, resumeOnFinishObj, imgIndex, needDragToContinue, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null);
    }

    public virtual void CutScene_Resume(UnityEngine.Object obj)
    {
        CutSceneBase cs = ((GameObject)obj).GetComponent<CutSceneBase>();

        cs.Resume();
    }
    public virtual void CutScene_Pause(UnityEngine.Object obj)
    {
        CutSceneBase cs = ((GameObject)obj).GetComponent<CutSceneBase>();

        cs.Pause();
    }
    #endregion
    #region Dialogues
    /// <summary>
    /// Pause the Dialogue_System engine
    /// </summary>
    public virtual void Dialogue_Pause()
    {
        DialogueManager.Pause();
    }
    /// <summary>
    /// Unpause the Dialogue_System engine
    /// </summary>
    public virtual void Dialogue_Resume()
    {
        DialogueManager.Unpause();
    }
    /// <summary>
    /// Sets a dialogue system character to be the system player.
    /// </summary>
    /// <param name="charName">The name of the main character.</param>
    public virtual void Dialogue_SetCharacterAsPlayer(EntityManagement_Characters.CharactersNameEnum charName, bool unsetOthers)
    {
        Main.Instance.GuiManager.Dialogue_SetCharacterAsPlayer(charName, unsetOthers);
    }
    /// <summary>
    /// Starts a dialogue system conversation.
    /// </summary>
    /// <param name="conversationName">The name of the conversation to play.</param>
    /// <param name="dialogueEntryId">If not 0, skip to the DialogueEntry with this ID.</param>
    /// <param name="uiType">The type of dialog ui where the conversation will be played (canvas).</param>
    public virtual void Dialogue_StartConversation(string conversationName, int dialogueEntryId, GuiManagement.DialogConversationUiTypeEnum uiType, bool blockAndResumeTimeline)
    {
        if (blockAndResumeTimeline)
        {
            // The listener is registered before the conversation starts, so a conversation that
            // completes at once still resumes the timeline.
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(onSomethingBlockingTimelineCompleted);
        }
        Main.Instance.GuiManager.Dialogue_StartConversation(conversationName, dialogueEntryId, uiType);
    }
    /// <summary>
    /// Starts a dialogue system conversation.
    /// </summary>
    /// <param name="conversationName">The name of the conversation to play.</param>
    /// <param name="dialogueEntryId">If not 0, skip to the DialogueEntry with this ID.</param>
    /// <param name="uiType">The type of dialog ui where the conversation will be played (canvas).</param>
    /// <param name="fontColor">The color of the text, if it should be overriden, see Dialog_Manager default if setting a different color behind alpha.</param>
    public virtual void Dialogue_StartConversation(string conversationName, int dialogueEntryId, GuiManagement.DialogConversationUiTypeEnum uiType, Color fontColor, int fontSize, bool blockAndResumeTimeline)
    {
        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(onSomethingBlockingTimelineCompleted);
        }
        Main.Instance.GuiManager.Dialogue_StartConversation(conversationName, dialogueEntryId, uiType, fontColor: fontColor, fontSize:fontSize);
    }
    /// <summary>
    /// Starts a dialogue system conversation.
    /// </summary>
    /// <param name="conversationName">The name of the conversation to play.</param>
    /// <param name="dialogueEntryId">If not 0, skip to the DialogueEntry with this ID.</param>
    /// <param name="uiType">The type of dialog ui where the conversation will be played (canvas).</param>
    /// <param name="bgColor">the color of the choices, if it should be overriden, set alpha to 0 to use default UI.</param>
    /// <param name="fontColor">The color of the text, if it should be overriden, see Dialog_Manager default if setting a different color behind alpha.</param>
    public virtual void Dialogue_StartConversation(string conversationName, int dialogueEntryId, GuiManagement.DialogConversationUiTypeEnum uiType, Color bgColor, Color fontColor, int fontSize, bool blockAndResumeTimeline)
    {
        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(onSomethingBlockingTimelineCompleted);
        }
        Main.Instance.GuiManager.Dialogue_StartConversation(conversationName, dialogueEntryId, uiType, bgColor: bgColor, fontColor: fontColor, fontSize: fontSize);
    }

    /// <summary>
    /// Starts a dialogue system conversation.
    /// </summary>
    /// <param name="conversationName">The name of the conversation to play.</param>
    /// <param name="dialogueEntryId">If not 0, skip to the DialogueEntry with this ID.</param>
    /// <param name="uiType">The type of dialog ui where the conversation will be played (canvas).</param>
    /// <param name="uiControlType">If it should play all and stop (user input), or all like cutscene, or with a clock manual trigger.</param>
    /// <param name="templateIndex">The index of the template to be used.</param>
    /// <param name="templateSubIndex">The sub index of the template to be used.</param>
    public virtual void Dialogue_StartConversation(string conversationName, int dialogueEntryId, GuiManagement.DialogConversationUiTypeEnum uiType, GuiManagement.DialogConversationUiControlType uiControlType, int templateIndex, int templateSubIndex, int resumeLastMessages, bool blockAndResumeTimelineAfterCompleted)
    {
        if (blockAndResumeTimelineAfterCompleted)
        {
            // Same order as the other overloads: pause and listen before starting.
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(onSomethingBlockingTimelineCompleted);
        }
        Main.Instance.GuiManager.Dialogue_StartConversation(conversationName, dialogueEntryId, uiType, uiControlType, templateIndex: templateIndex, templateSubIndex: templateSubIndex, resumeLastMessages:resumeLastMessages);
    }

    /// <summary>
    /// Searches for an UnityEngine.UI.Text attached to an object fed as UnityEngine.Object, and sets the text of this component to be the text of the entry in the conversationName.
    /// </summary>
    /// <param name="conversationName">The name of the conversation to search the entry from.</param>
    /// <param name="entryIndex">The index of the entry to get the text. Should be the entry index that is triggering this call.</param>
    /// <param name="unityTextObject">The object containing the UnityEngine.UI.Text component.</param>
    public virtual void Dialogue_SetConversationTextToLabel(string conversationName, int entryIndex, UnityEngine.Object unityTextObject, UnityEngine.Object unityTextMeshProUGuiObject)
    {
        string convText = Main.Instance.GuiManager.Dialogue_GetConversationText(conversationName, entryIndex);

        Text uiLabel = null;
        TMPro.TextMeshProUGUI uiLabelTmpUgui = null;

        if (unityTextObject != null)
        {
            // The UI Text target wins; the TextMeshPro object is used only when no Text object is
            // given.
            uiLabel = (unityTextObject as GameObject).GetComponent<Text>();
            uiLabel.text = convText;
        }
        else if (unityTextMeshProUGuiObject != null)
        {
            uiLabelTmpUgui = (unityTextMeshProUGuiObject as GameObject).GetComponent<TMPro.TextMeshProUGUI>();
            uiLabelTmpUgui.text = convText;
        }
    }

    /// <summary>
    /// Pauses the current running timeline until the dialogue UI sends a conversation entry finished event.
    /// </summary>
    /// <param name="resumeAfter">If it should resume the timeline after the conversation entry line finish event.</param>
    public virtual void Dialogue_PauseTimelineUntilNextEntry(bool resumeAfter)
    {
        // The timeline always pauses; resumeAfter only decides whether the next clip resumes or
        // stays paused.
        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        if (resumeAfter)
        {
            Main.Instance.GuiManager.AddListener_DialogueConversationSubTitleCompleted(onSomethingBlockingTimelineCompletedGoNextClipAndResume);
        }
        else
        {
            Main.Instance.GuiManager.AddListener_DialogueConversationSubTitleCompleted(onSomethingBlockingTimelineCompletedGoNextClipAndPause);
        }
    }

    /// <summary>
    /// Sets the index of the template to be used on dialogue ui.
    /// </summary>
    /// <param name="templateIndex">The index of the main template in the list of template at ScriptableObjectDialogueUiTemplates.</param>
    /// <param name="templateSubIndex">The index of the sub template in the main template to be used.</param>
    public virtual void Dialogue_SetTemplate(int templateIndex, int templateSubIndex)
    {
        Main.Instance.GuiManager.Dialogue_SetTemplate(templateIndex, templateSubIndex, true);
    }

    /// <summary>
    /// Runs the conversation for the level title on convention.
    /// </summary>
    public virtual void Dialogue_StartLevelTitle(bool blockAndResumeTimeline)
    {
        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Main.Instance.GuiManager.AddListener_DialogueConversationAllCompleted(onSomethingBlockingTimelineCompleted);
        }
        // The level title always plays as an overlay driven by user input, from the first entry,
        // in black text.
        Main.Instance.GuiManager.Dialogue_StartConversation(Main.Instance.GameManager.LevelManager.CurLevel.TitleConversationName, 0, GuiManagement.DialogConversationUiTypeEnum.Overlay, GuiManagement.DialogConversationUiControlType.UserInput, fontColor:Color.black);
    }
    /// <summary>
    /// Stops the current conversation running. To be used as resume trigger for DIALOGUE_SYSTEM UI, as auto completing a conversation in timeline causes trouble
    /// </summary>
    public virtual void Dialogue_CurrentConversationClose()
    {
        Main.Instance.GuiManager.Dialogue_CurrentConversationClose();
    }
    /// <summary>
    /// Checks if the fed conversation name is being played.
    /// </summary>
    /// <param name="conversationName">The name of the conversation to check.</param>
    public virtual bool Dialogue_IsConversationPlaying(string conversationName)
    {
        return Main.Instance.GuiManager.Dialogue_IsConversationPlaying(conversationName);
    }
    #endregion
    #region DragAndDrops
    public virtual void DragGuiSetStatus(UnityEngine.Object draggingObj, bool status)
    {
        GuiDragAndDropElementBase dragComp = (draggingObj as GameObject).GetComponent<GuiDragAndDropElementBase>();
        dragComp.DragDisabled = !status;
    }

    public virtual void DragGui_CheckDragPosLimits(UnityEngine.Object draggingObj, bool top, bool bottom, bool right, bool left)
    {
        GuiDragAndDropElementBase dragComp = (draggingObj as GameObject).GetComponent<GuiDragAndDropElementBase>();

        // Pauses with no check on the flags, so calling this with all four false pauses with
        // nothing set to resume it.
        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);

        // All four flags together use a single any-limit listener so one reached edge resumes
        // once; any other mix adds a listener per chosen edge, each able to resume.
        if (top && bottom && right && left)
        {
            dragComp.AddDragPositionAnyLimitReachedListener(onSomethingBlockingTimelineCompleted);
        }
        else
        {
            if (top)
            {
                dragComp.AddDragPositionLimitTopReachedListener(onSomethingBlockingTimelineCompleted);
            }
            if (bottom)
            {
                dragComp.AddDragPositionLimitBottomReachedListener(onSomethingBlockingTimelineCompleted);
            }
            if (right)
            {
                dragComp.AddDragPositionLimitRightReachedListener(onSomethingBlockingTimelineCompleted);
            }
            if (left)
            {
                dragComp.AddDragPositionLimitLeftReachedListener(onSomethingBlockingTimelineCompleted);
            }
        }
    }

    public virtual void DragGui_CheckDragDistanceLimit(UnityEngine.Object draggingObj, float distanceThreshold)
    {
        GuiDragAndDropElementBase dragComp = (draggingObj as GameObject).GetComponent<GuiDragAndDropElementBase>();

        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);

        // The timeline resumes when the drag distance passes distanceThreshold.
        dragComp.AddDragDistanceThresholdReachedListener(distanceThreshold, onSomethingBlockingTimelineCompleted);
    }
    #endregion
    #region GameObjects
    /// <summary>
    /// Parents an object to another object.
    /// </summary>
    /// <param name="gameObject">The object gameObject to move.</param>
    /// <param name="toParent">Another object to set the UnityEngine Transform parent property.</param>
    /// <param name="worldPositionStay">If object position relative to the parent should be recalculated.</param>
    /// <param name="setSiblingIndex">Only if not ignore, set parent object as first or last sibling.</param>
    public virtual void GameObject_SetParent(UnityEngine.Object gameObject, UnityEngine.Object toParent, bool worldPositionStay, GameManagement.SiblingPosEnum setSiblingIndex)
    {
        // The cast throws when the object is not a GameObject, so the null check only covers a
        // null object; toParent must not be null.
        GameObject targetObj = gameObject != null ? (GameObject)gameObject : null;

        if (targetObj != null)
        {
            Transform transf = ((GameObject)gameObject).transform;
            if (transf != null)
            {
                transf.SetParent(((GameObject)toParent).transform, worldPositionStay);
                // None keeps the sibling order set by SetParent; any value other than First puts
                // the object last.
                if (setSiblingIndex != GameManagement.SiblingPosEnum.None)
                {
                    if (setSiblingIndex == GameManagement.SiblingPosEnum.First)
                    {
                        transf.SetAsFirstSibling();
                    }
                    else
                    {
                        transf.SetAsLastSibling();
                    }
                }
            }
        }
    }
    #endregion

    #region GameProgress
    public virtual bool GameProgress_IsFinalB()
    {
        // Sums every value of the responses percentage variable; any positive total counts as
        // true, and an empty value array gives false.
        float percentage = 0;
        GameProgressManagement.GameStatus.ProgressVariable percVar = Main.Instance.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.GameResponsesPercentage);
        for (int i = 0; i < percVar.Values.Length; i++)
        {
            percentage += percVar.Values[i].FloatValue;
        }
        return percentage > 0;
    }

    public virtual void GameProgress_SetVariable_Bool(GameProgressManagement.VariableEnum var, bool value, bool evaluate)
    {
        Main.Instance.GameManager.GameProgressManager.SetVariable(var, value, evaluate);
    }

    public virtual bool GameProgress_IsVariable_Bool(GameProgressManagement.VariableEnum var)
    {
        // Only the first value of the variable is read; a variable with no values would throw
        // here.
        return Main.Instance.GameManager.GameProgressManager.GetVariable(var).Values[0].BoolValue;
    }

    public virtual void GameProgress_SetVariable_Number(GameProgressManagement.VariableEnum var, float value, bool evaluate)
    {
        Main.Instance.GameManager.GameProgressManager.SetVariable(var, value, evaluate);
    }

    public virtual void GameProgress_SetVariableOperation_Number(GameProgressManagement.VariableEnum var, GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum op, float value, bool evaluate)
    {
        GameProgressManagement.GameStatus.ProgressVariable progressVariable = Main.Instance.GameManager.GameProgressManager.GetVariable(var);
        // The operation reads the first value, applies the operator and writes the result back, so
        // ADD 2 on 5 stores 7.
        float retVal = progressVariable.Values[0].FloatValue;
        switch (op)
        {
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.ADD: retVal += value; break;
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.SUB: retVal -= value; break;
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.MUL: retVal *= value; break;
            // Division by zero is skipped and the stored value is written back unchanged.
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableOperatorEnum.DIV: if (value != 0) retVal /= value; break;
        }
        Main.Instance.GameManager.GameProgressManager.SetVariable(var, retVal, evaluate);
    }

    public virtual bool GameProgress_IsVariable_Number(GameProgressManagement.VariableEnum var, GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum op, float value)
    {
        GameProgressManagement.GameStatus.ProgressVariable progressVariable = Main.Instance.GameManager.GameProgressManager.GetVariable(var);
        switch (op)
        {
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.EQUAL: return (progressVariable.Values[0].FloatValue == value);
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.LESS: return (progressVariable.Values[0].FloatValue < value);
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.GREATER: return (progressVariable.Values[0].FloatValue > value);
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.LESSEQUAL: return (progressVariable.Values[0].FloatValue <= value);
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.GREATEREQUAL: return (progressVariable.Values[0].FloatValue >= value);
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.DIFFERENT: return !(progressVariable.Values[0].FloatValue == value);
            // Odd and even test the float with modulo 2, so 3 is odd and 4 even, while a
            // fractional value like 2.5 is never even and always counts as odd.
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.ODD: return !(progressVariable.Values[0].FloatValue % 2 == 0);
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.EVEN: return (progressVariable.Values[0].FloatValue % 2 == 0);
            // Combined checks need both the comparison and the parity, so 7 with value 5 is
            // greater and odd.
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.GREATERANDODD: return (progressVariable.Values[0].FloatValue > value && !(progressVariable.Values[0].FloatValue % 2 == 0));
            case GameProgressManagement.ProgressArrangementManagement.ArrangementGroup.VariableConditionConfig.ConditionOperatorEnum.GREATERANDEVEN: return (progressVariable.Values[0].FloatValue > value && (progressVariable.Values[0].FloatValue % 2 == 0));
            default: return false;
        }
    }
    #endregion
    #region Gui
    /// <summary>
    /// Sets the status of a GuiPanel.
    /// </summary>
    /// <param name="obj">The UnityEngine.Object of the panel.</param>
    /// <param name="status">The status.</param>
    public virtual void GuiPanel_SetStatus(UnityEngine.Object obj, GuiComponent.StatusEnum status, bool blockAndResumeTimeline)
    {
        GuiPanel panel = ((GameObject)obj).GetComponent<GuiPanel>();
        // Pausing happens before the panel request, so a change that completes synchronously
        // resumes the timeline after it; the resume callback is passed only when blocking.
        if (blockAndResumeTimeline)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        }
        Main.Instance.GuiManager.SetPanelStatus(null, panel, status, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null);
    }

    public virtual void GuiTouchControls_SetState(TouchControlsManagement.VisualStateEnum visualState, TouchControlsManagement.InputStateEnum inputState, TouchControlsManagement.LockStateEnum lockState)
    {
        Main.Instance.GuiManager.SetTouchControlsState(visualState, inputState, lockState);
    }

    public virtual void Gui_Image_SetSprite(UnityEngine.Object imageObj, int sourceTextureFromActIndex)
    {
        Image image = ((GameObject)imageObj).GetComponent<Image>();

        // The index is read directly from the current level's Misc sprite sheet with no range
        // check.
        image.sprite = Main.Instance.GameManager.LevelManager.CurLevel.TexturesConfig.Misc.Sprites[sourceTextureFromActIndex];
    }

    public virtual void Gui_Image_SetSprite(UnityEngine.Object imageObj, GameProgressManagement.VariableEnum indexFromVar, int indexOffset)
    {
        Image image = ((GameObject)imageObj).GetComponent<Image>();

        // The float variable is truncated to an int and the offset added to index the sprite
        // sheet, so 2.9 with offset 1 selects sprite 3.
        int spriteIndex = (int)Main.Instance.GameManager.GameProgressManager.GetVariable(indexFromVar).Values[0].FloatValue + indexOffset;

        // An index outside the Misc sprite array throws.
        image.sprite = Main.Instance.GameManager.LevelManager.CurLevel.TexturesConfig.Misc.Sprites[spriteIndex];
    }
    #endregion
    #region GameObject
    /// <summary>
    /// Sets a game object active or not.
    /// </summary>
    /// <param name="obj">The object that is a game object.</param>
    /// <param name="status">The status to be set.</param>
    public virtual void GameObject_SetActiveStatus(UnityEngine.Object obj, bool status)
    {
        (obj as GameObject).SetActive(status);
    }
    #endregion
    #region InputConstraints
    public virtual void InputConstraints_Set(UnityEngine.Object requester, InputManagement.InputConstraints.ConstraintScopeEnum scope, bool charMovements, bool anchorPoints, bool cutScenes)
    {
        // With no requester given, this dispatcher's own game object owns the constraint, so it
        // must also be the one removed.
        Main.Instance.GameManager.LevelManager.InputConstraints_SetRequest(requester != null ? requester : base.gameObject, new InputManagement.InputConstraints(scope, charMovements, anchorPoints, cutScenes));
    }

    public virtual void InputConstraints_RemoveRequester(UnityEngine.Object requester)
    {
        // Uses the same fallback owner as InputConstraints_Set so a null requester removes the
        // constraint that a null requester set.
        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemove(requester != null ? requester : base.gameObject);
    }

    public virtual void InputConstraints_RemoveAllRequesters()
    {
        Main.Instance.GameManager.LevelManager.InputConstraints_RequesterRemoveAll();
    }
    #endregion
    #region Level
    public virtual void Level_Load(int levelIndex)
    {
        Main.Instance.LoadManager.LoadLevel(levelIndex);
    }

    public virtual void Level_CurrentCompleted()
    {
        Main.Instance.GameManager.LevelManager.CurLevel.OnCompleted();
    }

    public virtual void Level_GameFinished()
    {
        Main.Instance.LoadManager.UnloadCurrentLevel(onCurLevelUnloaded);
    }

    /// <summary>
    /// Runs after the current level has unloaded, then opens main menu screen 2.
    /// </summary>
    private void onCurLevelUnloaded(AsyncOperation obj)
    {
        Main.Instance.MainMenuManager.Open(2);
    }
    #endregion
    #region MainChar
    /// <summary>
    /// Sets a playable character as the current playable character.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="hideOthers">If it should hide all the other characters</param>
    /// <param name="blendTime">0 for instant in and out, > 0 for linear interpolation.</param>
    public virtual void MainChar_SetCurrent(EntityManagement_Characters.CharactersNameEnum charName, bool hideOthers, float blendTime)
    {
        Main.Instance.GameManager.EntityManager.Characters.SetMainCharacter(charName, hideOthers, blendTime);
    }
    /// <summary>
    /// Attached a character to another object.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="attachTo">The object that will be parent of the character.</param>
    /// <param name="worldPosStay">If moving the character to another parent will update its transform based in the new parent position, or it's abslute world space.</param>
    /// <param name="alignPosition">If should receive position lerp.</param>
    /// <param name="alignOrientation">If should receive facing lerp.</param>
    public virtual void MainChar_AttachTo(EntityManagement_Characters.CharactersNameEnum charName, UnityEngine.Object attachTo, bool worldPosStay, bool alignPosition, bool alignOrientation)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_AttachTo(ch.gameObject, attachTo, worldPosStay, alignPosition, alignOrientation);
    }
    /// <summary>
    /// Attached a character to another object.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object property of the character.</param>
    /// <param name="attachToObj">The UnityEngine.Object property of the object that will be parent of the character.</param>
    /// <param name="worldPosStay">If moving the character to another parent will update its transform based in the new parent position, or it's abslute world space.</param>
    /// <param name="alignPosition">If should receive position lerp.</param>
    /// <param name="alignOrientation">If should receive facing lerp.</param>
    public virtual void Char_AttachTo(UnityEngine.Object characterObj, UnityEngine.Object attachToObj, bool worldPosStay, bool alignPosition, bool alignOrientation)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        Transform pnt = ((GameObject)attachToObj).GetComponent<Transform>();
        ch.AttachTo(pnt, worldPosStay, alignPosition, alignOrientation);
    }
    /// <summary>
    /// Detaches a character from parent.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="newParent">The UnityEngine.Object property of the new parent object.</param>
    /// <param name="newParentSetAsFirstSibling">If the character should be set as first sibling after parenting.</param>
    /// <param name="newParentSetSiblingIndex">If character transform should be set as first or last transform index in the new parent.</param>
    /// <param name="activateGlobalState">If it should also wake up the entity state machine process.</param>
    public virtual void MainChar_Detach(EntityManagement_Characters.CharactersNameEnum charName, UnityEngine.Object newParent, bool newParentSetAsFirstSibling, GameManagement.SiblingPosEnum newParentSetSiblingIndex, bool activateGlobalState)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_Detach(ch.gameObject, newParent, newParentSetAsFirstSibling, newParentSetSiblingIndex, activateGlobalState);
    }
    /// <summary>
    /// Detaches a character from parent.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object property of the character.</param>
    /// <param name="newParent">The UnityEngine.Object property of the new parent object.</param>
    /// <param name="newParentSetAsFirstSibling">If the character should be set as first sibling after parenting.</param>
    /// <param name="newParentSetSiblingIndex">If character transform should be set as first or last transform index in the new parent.</param>
    /// <param name="activateGlobalState">If it should also wake up the entity state machine process.</param>
    public virtual void Char_Detach(UnityEngine.Object characterObj, UnityEngine.Object newParent, bool newParentSetAsFirstSibling, GameManagement.SiblingPosEnum newParentSetSiblingIndex, bool activateGlobalState)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        Transform pnt = newParent != null ? ((GameObject)newParent).GetComponent<Transform>() : null;
        // Detaching with a null new parent is allowed; newParentSetSiblingIndex is not used here.
        ch.Detach(pnt);
        if (activateGlobalState)
        {
            // Waking the entity restores state machine, AI and collisions together and forces Idle
            // so it resumes in a valid state.
            ch.SetGlobalState(stateMachine: true, ai: true, collisions: true, setState: StateMachineBase.StatesEnum.Character_Idle);
        }
        if (newParentSetAsFirstSibling)
        {
            ch.transform.SetAsFirstSibling();
        }
    }
    /// <summary>
    /// Changes the current character in the level to the wanted skin.
    /// </summary>
    /// <param name="charName">The name of the character to be changed.</param>
    /// <param name="skinName">The name of the skin that should be changed.</param>
    /// <param name="resetSlots">If should attempt to restore visibility of hidden slots.</param>
    public virtual void MainChar_SetCurrentSkin(EntityManagement_Characters.CharactersNameEnum charName, string skinName, bool resetSlots)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_SetCurrentSkin(ch.gameObject, skinName, resetSlots);
    }

    public virtual void Char_SetCurrentSkin(UnityEngine.Object characterObj, string skinName, bool resetSlots)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        ch.SetCurSkin(skinName, resetSlots);
    }
    /// <summary>
    /// Checks if the character in the timeline clip is the same main character as the one chosen in playgame.
    /// </summary>
    /// <param name="charName">The name of the character to be checked.</param>
    /// <returns>If its the current character or not.</returns>
    public virtual bool MainChar_IsCurrent(EntityManagement_Characters.CharactersNameEnum charName)
    {
        // Enum values 0 and 1 are never treated as the current main character and always return
        // false.
        if (charName > EntityManagement_Characters.CharactersNameEnum.CURRENT)
        {
            return (charName == Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.NameFromEnum);
        }
        else
        {
            return false;
        }
    }

    public virtual void MainChar_SetStateFillColor(EntityManagement_Characters.CharactersNameEnum charName, Color color)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Entity_SetFillColor(ch.gameObject, color);
    }
    public virtual void Entity_SetFillColor(UnityEngine.Object entityObj, Color color)
    {
        Entity ch = ((GameObject)entityObj).GetComponent<Entity>();

        ch.CurTintColor = color;
    }

    public virtual bool MainChar_HasAiSequenceRunning(EntityManagement_Characters.CharactersNameEnum charName)
    {
        Character character = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);

        // When no character is found for the name, the check widens to any AI sequence running at
        // all.
        if (character == null)
        {
            return Main.Instance.GameManager.AiManager.IsThereAnySequenceRunning();
        }
        else
        {
            // A character counts as busy only while the AI manager returns a sequence for it.
            return !(Main.Instance.GameManager.AiManager.GetSequence(character) == null);
        }
    }
    /// <summary>
    /// Sets the enabled status if the controller state and specific state that should enter OnEnable.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="enabled">The status of the controler state machine state in charcater's logic.</param>
    /// <param name="onEnabledState">The state it should fire.</param>
    public virtual void MainChar_SetStateControllerState(EntityManagement_Characters.CharactersNameEnum charName, bool enabled, StateMachineBase.StatesEnum onEnabledState)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        MainChar_SetStateControllerState(ch.gameObject, enabled, onEnabledState);
    }

    public virtual void MainChar_SetStateControllerState(UnityEngine.Object characterObj, bool enabled, StateMachineBase.StatesEnum onEnabledState)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();

        ch.SetControllerState(enabled, onEnabledState);
    }

    /// <summary>
    /// Sets the enabled status of the character state machine, ai, and collisions.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="stateMachine">The enable status of the state machine process.</param>
    /// <param name="ai">The enable status of the ai state machine process (only has effect over enemies).</param>
    /// <param name="collisions">The enable status of the collisions state machine process.</param>
    /// <param name="setState">The state to be forced when state is set (good to avoid troubles with controller being loaded/sleeped before having a valid state set).</param>
    public virtual void MainChar_SetGlobalState(EntityManagement_Characters.CharactersNameEnum charName, bool stateMachine, bool ai, bool collisions, StateMachineBase.StatesEnum setState)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_SetGlobalState(ch.gameObject, stateMachine, ai, collisions, setState, false);
    }

    public virtual void Char_SetGlobalState(UnityEngine.Object characterObjOrContainer, bool stateMachine, bool ai, bool collisions, StateMachineBase.StatesEnum setState, bool recursive)
    {
        // This Character lookup is not used by either branch; the Entity lookups drive the change.
        Character ch = ((GameObject)characterObjOrContainer).GetComponent<Character>();
        // Recursive applies to every Entity below, inactive ones included; otherwise only the
        // Entity on this object is changed.
        if (recursive)
        {
            Entity[] ents = ((GameObject)characterObjOrContainer).GetComponentsInChildren<Entity>(true);
            foreach(Entity e in ents)
            {
                e.SetGlobalState(stateMachine, ai, collisions, setState);
            }
        }
        else
        {
            Entity ent = ((GameObject)characterObjOrContainer).GetComponent<Entity>();
            ent.SetGlobalState(stateMachine: stateMachine, ai: ai, collisions: collisions, setState: setState);
        }
    }

    /// <summary>
    /// Sets the layer order of the character sprite.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="layerOrderID">The layer order in sprite renderers.</param>
    public virtual void MainChar_SetLayerOrderID(EntityManagement_Characters.CharactersNameEnum charName, int layerOrderID)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_SetLayerOrderID(ch.gameObject, layerOrderID);
    }

    public virtual void Char_SetLayerOrderID(UnityEngine.Object characterObj, int layerOrderID)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        ch.RendererLayerOrderID = layerOrderID;
    }

    /// <summary>
    /// Sets the state to be forced for a character without using logic of state machine transitions.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="state">The state to be forced.</param>
    /// <param name="forceStateChange">If should accept changing state when reach change</param>
    /// <param name="allowedDuration">Only used if forcing parameter is false, allowed duration inside forcing loop to check if state can be changed (may be significant in out animations).</param>
    public virtual void MainChar_SetCurState(EntityManagement_Characters.CharactersNameEnum charName, StateMachineBase.StatesEnum state, bool forceStateChange, float allowedDuration, bool blockAndResumeTimeline)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        // blockAndResumeTimeline is accepted but never pauses or resumes here.
        ch.SetCurState(state, forceStateChange, allowedDuration);
    }

    /// <summary>
    /// Sets the state to be forced for a character without using logic of state machine transitions.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="superStateName">The name of the state as a string.</param>
    public virtual void MainChar_SetCurSuperState(EntityManagement_Characters.CharactersNameEnum charName, string superStateName)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_SetCurSuperState(ch.gameObject, superStateName);
    }

    public virtual void Char_SetCurSuperState(UnityEngine.Object characterObj, string superStateName)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        ch.SetSuperState(superStateName);
    }

    /// <summary>
    /// Sets the direction for a character without using logic of state machine transitions.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="direction">The direction.</param>
    public virtual void MainChar_SetDirection(EntityManagement_Characters.CharactersNameEnum charName, Vector2 direction)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_SetDirection(ch.gameObject, direction);
    }

    public virtual void Char_SetDirection(UnityEngine.Object characterObj, Vector2 direction)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();

        ch.SetWantedRotation(direction);
    }

    /// <summary>
    /// Sets a character activeSelf status.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="active">The status to be set.</param>
    public virtual void MainChar_ActiveStatus(EntityManagement_Characters.CharactersNameEnum charName, bool active, bool parentToCurZone)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_ActiveStatus(ch.gameObject, active, parentToCurZone);
    }

    public virtual void Char_ActiveStatus(UnityEngine.Object characterObj, bool active, bool parentToCurZone)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        Main.Instance.GameManager.EntityManager.Characters.SetCharacterActiveState(ch, active);
        if (parentToCurZone)
        {
            // Parenting goes to the characters plane of the current zone after the active state is
            // set.
            ch.SetParent(Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform);
        }
    }

    /// <summary>
    /// Moves a Character from the level to a set anchor destination following AI rules.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="destObj">The UnityEngine.Object property of the destination anchor point.</param>
    /// <param name="teleport">False to use a movement, true to directly change character position into the destination anchor point.</param>
    /// <param name="destinationPos">A destination world position.</param>
    /// <param name="moveType">The motion type that should take effect.</param>
    /// <param name="blockAndResumeTimeline">If timeline playback should be paused and resumed after char reach destination.</param>
    public virtual void MainChar_GoTo(EntityManagement_Characters.CharactersNameEnum charName, UnityEngine.Object destObj, bool teleport, Vector3 destinationPos, Entity.MoveTypeEnum moveType, bool blockAndResumeTimeline)
    {
        AnchorPoint dest = ((GameObject)destObj).GetComponent<AnchorPoint>();
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_GoTo(ch.gameObject, dest.gameObject, teleport, destinationPos, moveType, blockAndResumeTimeline);
    }
    public virtual void Char_GoTo(UnityEngine.Object characterObj, UnityEngine.Object destObj, bool teleport, Vector3 destinationPos, Entity.MoveTypeEnum moveType, bool blockAndResumeTimeline)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        AnchorPoint dest = ((GameObject)destObj).GetComponent<AnchorPoint>();

        // Teleport is forced whenever the destination lies in another zone, even when teleport is
        // false, because the walking AI sequence is only started inside the current zone.
        if (teleport || dest.LinkedZone != Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone)
        {
            // The character is reparented onto the characters plane of the current zone before
            // positioning, so the zone comparison is made against the current zone and not the
            // destination's zone.
            if(dest.LinkedZone != Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone)
            {
                ch.SetParent(Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.GetZonePlane(ZonePlane.PlanesTypeEnum.Characters).transform);
            }
            ch.SetPosition(dest);
            if (blockAndResumeTimeline)
            {
                // Teleport finishes at once, so the resume callback is called directly; this
                // branch never pauses, so it resumes a timeline that was not paused by this call.
                onSomethingBlockingTimelineCompleted(this, null);
            }
        }
        else
        {
            // The character is activated before the walk so the AI sequence can drive it even if
            // it was hidden.
            ch.gameObject.SetActive(true);
            if (blockAndResumeTimeline)
            {
                Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            }
            AISequence aiSequenceToUse = Main.Instance.GameManager.AiManager.AddNewSequence(AISequence.AiSequenceTypeEnum.GoToDestination, dest, ignoreEntityBounds: true, moveType: moveType);
            aiSequenceToUse.AddActor(AISequence.AiActorCategoryEnum.A, ch);
            // The resume callback is passed only when blocking, so the timeline stays paused until
            // the sequence reports completion.
            aiSequenceToUse.Execute(blockAndResumeTimeline ? new EventHandler<GameManagement.EnventArgs_TargetObject>(onSomethingBlockingTimelineCompleted) : null);
        }
    }

    /// <summary>
    /// Sets if and what should be loaded into character popup.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="iconIndex">The index of the icon in the index list, 0.. negative number to hide it.</param>
    /// <param name="restartIfPlaying">If lifetime countdown should be restarted if popup is active at the moment.</param>
    /// <param name="lifeDuration">For how long in seconds the icon will stay shown... -1 for permanent.</param>
    /// <param name="hideOnClick">If the actor popup should be removed instanteneously if show suffers a click on it (good for skipping text).</param>
    /// <param name="blockAndResumeTimeline">if when bark is completed and hidden, the timeline should be resumed.</param>
    public virtual void MainChar_SetPopupIcon(EntityManagement_Characters.CharactersNameEnum charName, int iconIndex, bool restartIfPlaying, float lifeDuration, bool hideOnClick, bool blockAndResumeTimeline)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        if (blockAndResumeTimeline)
        {
            // Pauses before the popup is set, so the popup callback resumes a timeline that is
            // already paused.
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Char_SetPopupIcon(ch.gameObject, iconIndex, restartIfPlaying, lifeDuration, hideOnClick, blockAndResumeTimeline);
        }
        else
        {
            Char_SetPopupIcon(ch.gameObject, iconIndex, restartIfPlaying, lifeDuration, hideOnClick,blockAndResumeTimeline);
        }
    }
    /// <summary>
    /// Sets if and what should be loaded into character popup.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object property of the character.</param>
    /// <param name="iconIndex">The index of the icon in the index list, 0.. negative number to hide it.</param>
    /// <param name="restartIfPlaying">If lifetime countdown should be restarted if popup is active at the moment.</param>
    /// <param name="lifeDuration">For how long in seconds the icon will stay shown... -1 for permanent.</param>
    /// <param name="hideOnClick">If the actor popup should be removed instanteneously if show suffers a click on it (good for skipping text).</param>
    /// <param name="blockAndResumeTimeline">if when bark is completed and hidden, the timeline should be resumed.</param>
    public virtual void Char_SetPopupIcon(UnityEngine.Object characterObj, int iconIndex, bool restartIfPlaying, float lifeDuration, bool hideOnClick, bool blockAndResumeTimeline)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        // restartIfPlaying is not forwarded; true is always passed in its place.
        ch.SetPopupIcon(iconIndex, lifeDuration, true, hideOnClick, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null);
    }
    /// <summary>
    /// Removes whatever icon is showing from a character popup.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    public virtual void MainChar_HidePopupIcons(EntityManagement_Characters.CharactersNameEnum charName, bool skipAnims)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_HidePopupIcons(ch.gameObject, skipAnims);
    }
    /// <summary>
    /// Removes whatever icon is showing from a character popup.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object property of the character.</param>
    public virtual void Char_HidePopupIcons(UnityEngine.Object characterObj, bool skipAnims)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        ch.HidePopupIcons(skipAnims);
    }
    /// <summary>
    /// Sets if and what should be loaded into character popup.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="conversationName">The name of the conversation holding the bark entry.</param>
    /// <param name="dialogueEntryId">The ID of the DialogueEntry to show.</param>
    /// <param name="restartIfPlaying">If lifetime countdown should be restarted if popup is active at the moment.</param>
    /// <param name="lifeDuration">For how long in seconds the icon will stay shown... -1 for permanent.</param>
    /// <param name="hideOnClick">If the actor popup should be removed instanteneously if show suffers a click on it (good for skipping text).</param>
    /// <param name="blockAndResumeTimeline">If it should pause the timeline until CommandDispatching receives a resume timeline command.</param>
    public virtual void MainChar_SetBark(EntityManagement_Characters.CharactersNameEnum charName, string conversationName, int dialogueEntryId, bool restartIfPlaying, float lifeDuration, bool hideOnClick, bool blockAndResumeTimeline)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        if (blockAndResumeTimeline)
        {
            // Same ordering as the popup icon: pause, then set the bark whose completion resumes.
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
            Char_SetBark(ch.gameObject, conversationName, dialogueEntryId, restartIfPlaying, lifeDuration, hideOnClick, blockAndResumeTimeline);
        }
        else
        {
            Char_SetBark(ch.gameObject, conversationName, dialogueEntryId, restartIfPlaying, lifeDuration, hideOnClick, blockAndResumeTimeline);
        }
    }
    /// <summary>
    /// Sets if and what should be loaded into character popup.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object property of the character.</param>
    /// <param name="conversationName">The name of the conversation holding the bark entry.</param>
    /// <param name="dialogueEntryId">The ID of the DialogueEntry to show.</param>
    /// <param name="restartIfPlaying">If lifetime countdown should be restarted if popup is active at the moment.</param>
    /// <param name="lifeDuration">For how long in seconds the icon will stay shown... -1 for permanent.</param>
    /// <param name="hideOnClick">If the actor popup should be removed instanteneously if show suffers a click on it (good for skipping text).</param>
    /// <param name="blockAndResumeTimeline">If it should pause the timeline until CommandDispatching receives a resume timeline command.</param>
    public virtual void Char_SetBark(UnityEngine.Object characterObj, string conversationName, int dialogueEntryId, bool restartIfPlaying, float lifeDuration, bool hideOnClick, bool blockAndResumeTimeline)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        // restartIfPlaying is not forwarded here either; true is always passed.
        ch.SetBark(conversationName, dialogueEntryId, lifeDuration, true, hideOnClick, blockAndResumeTimeline ? new EventHandler(onSomethingBlockingTimelineCompleted) : null);
    }
    /// <summary>
    /// Removes whatever bark is showing from a character popup.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    public virtual void MainChar_HideBarks(EntityManagement_Characters.CharactersNameEnum charName, bool skipAnims)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        Char_HideBarks(ch.gameObject, skipAnims);
    }
    /// <summary>
    /// Removes whatever bark is showing from a character popup.
    /// </summary>
    /// <param name="characterObj">The UnityEngine.Object property of the character.</param>
    public virtual void Char_HideBarks(UnityEngine.Object characterObj, bool skipAnims)
    {
        Character ch = ((GameObject)characterObj).GetComponent<Character>();
        ch.HideBarks(skipAnims);
    }

    public virtual void MainChar_RefreshSuperState(EntityManagement_Characters.CharactersNameEnum charName)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        ch.SuperStateRefresh();
    }

    /// <summary>
    /// Parents a character the specified parent.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="toParent">The UnityEngine.Object parent.</param>
    /// <param name="worldPositionStay">If position and other transform details should be recalculated or just set.</param>
    /// <param name="setSiblingIndex">If char should be set as first or last index sibling in the new parent.</param>
    public virtual void MainChar_SetParent(EntityManagement_Characters.CharactersNameEnum charName, UnityEngine.Object toParent, bool worldPositionStay, GameManagement.SiblingPosEnum setSiblingIndex)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        GameObject_SetParent(ch.gameObject, toParent, worldPositionStay, setSiblingIndex);
    }

    /// <summary>
    /// Sets the input move type that it will be used while the character state machine is on its Idle state.
    /// </summary>
    /// <param name="charName">The name of the character.</param>
    /// <param name="lockedInputMoveType">Your preferred input move type for it's Idle state (MoveType atrribute on CmdInput).</param>
    public virtual void MainChar_LockInputMoveType(EntityManagement_Characters.CharactersNameEnum charName, Entity.MoveTypeEnum lockedInputMoveType)
    {
        Character ch = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(charName);
        ch.LockedInputMoveType = lockedInputMoveType;
    }

    public virtual void SendCommand(string cmd, double param)
    {
        // Only logs the command; it is the target that proves the dispatcher receives timeline
        // calls.
        Debug.LogWarning(transform.name + " - Received command: " + cmd + " param: " + param);
    }
    #endregion
    #region TimelineTransformBlender
    /// <summary>
    /// Called from TECTimelineEventReceiverUnity clips, attempts to disable a transform blender track, so an object parent property can be lerped from a position in timeline, without having to manually copy it's position without being jumpy.
    /// e.g. trackParenting.IsDisabled = true; object.transform.position = trackPosition.
    /// </summary>
    /// <param name="blenderTrackIndex">The index of the TimelineTransformBlenderTrack in the scenario, from 0 to X, in the order they appear.</param>
    public virtual void Track_TransformBlender_EnableState(int blenderTrackIndex, bool enabled)
    {
        int count = 0;

        // Counts only outputs whose source track is exactly TimelineTransformBlenderTrack, so
        // subclasses are skipped and the index is the order among blender tracks only.
        foreach (PlayableBinding pbin in Director.playableAsset.outputs)
        {
            if (pbin.sourceObject is TrackAsset && pbin.sourceObject.GetType() == typeof(TimelineTransformBlenderTrack))
            {
                // An index beyond the number of blender tracks matches nothing and the call does
                // nothing.
                if (count == blenderTrackIndex)
                {
                    TimelineTransformBlenderTrack blenderTrack = pbin.sourceObject as TimelineTransformBlenderTrack;

                    blenderTrack.IsDisabled = !enabled;
                    break;
                }
                ++count;
            }
        }
    }
    #endregion
    #region Timeline
    /// <summary>
    /// Changes the play status of the director.
    /// </summary>
    /// <param name="status">The status of execution of timeline.</param>
    public virtual void Timeline_PlayControl(TimelinePlayStatusEnum status)
    {
        // Without a Director every play control, and so every pause and resume command, does
        // nothing.
        if (Director != null)
        {
            switch (status)
            {
                case TimelinePlayStatusEnum.Pause:
                    Director.Pause();
                    break;
                case TimelinePlayStatusEnum.Resume:
                    Director.Resume();
                    break;
                // RewindAndStart jumps back to the start, as a time jump does, then plays.
                case TimelinePlayStatusEnum.RewindAndStart:
                    Timeline_GotoTime(0, false);
                    Director.Play();
                    break;
            }
        }
    }

    /// <summary>
    /// Jumps to an absolute or relative time in the director. It may stop the timeline after event execution.
    /// </summary>
    /// <param name="time">The time to lay the directore boots.</param>
    /// <param name="relative">If it is an abslute or relative time.</param>
    public virtual void Timeline_GotoTime(double time, bool relative)
    {
        TimelineEzEventsHelper.TimelineGoToTime(Director, time, relative);
    }

    /// <summary>
    /// Jumps to the next clip time.
    /// </summary>
    public virtual void Timeline_GotoNextClip(bool closestTime)
    {
        // Searches from the director's current time; when no further clip exists nothing happens
        // and the playhead stays put.
        TimelineClip firstClip = Helpers.GetNextClipInTimeline(Director, Director.time, closestTime);

        if (firstClip != null)
        {
            Timeline_GotoTime(firstClip.start, false);
        }
    }

    /// <summary>
    /// Pauses the timeline until an event from input manager fire.
    /// </summary>
    /// <param name="click">If any click (don't listen for UI) should resume.</param>
    /// <param name="move">If movement from the on viewport analogue should resume.</param>
    public virtual void Timeline_WaitForInput(bool click, bool move)
    {
        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        if (click)
        {
            Main.Instance.InputManager.AddListener_InputAnyClick(onWaitInputFired);
        }
        if (move)
        {
            Main.Instance.InputManager.AddListener_InputControlDirectionChanged(onWaitInputFired);
        }
    }

    public virtual void Timeline_WaitForButton(UnityEngine.Object buttonObj)
    {
        Button btn = ((GameObject)buttonObj).GetComponent<Button>();
        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);

        // The anonymous delegate calls the resume callback with its default arguments.
        Main.Instance.GuiManager.RegisterButtonPress(btn, delegate { onSomethingBlockingTimelineCompleted(); });
    }

    private void onWaitInputFired(object sender = null, EventArgs e = null)
    {
        // Every input listener is cleared, not just the two added here, so waiting for input drops
        // any other listener registered on the input manager.
        Main.Instance.InputManager.ClearListeners();
        onSomethingBlockingTimelineCompleted(this, e);
    }
    #endregion
    #region TypeWriters
    /// <summary>
    /// Executes a script to run and update required typewriter to fit the requested TimelineEzEvent.
    /// Better used when using a custom extended EzEvent to sync a label to an audio clip phrase.
    /// </summary>
    /// <param name="typeWriterObj">The object holding the typewriter to be configured.</param>
    /// <param name="ezEvent">The customized EzEvent to be played with available sync audio clip.</param>
    public virtual void TypeWriter_TimelineClipSet(UnityEngine.Object typeWriterObj, EzEvent ezEvent)
    {
        TypeWriter typeWriter = ((GameObject)typeWriterObj).GetComponent<TypeWriter>();
        // Normalized progress through the clip: local time divided by clip duration, so 1.5
        // seconds into a 3 second clip gives 0.5; a clip of zero duration would divide by zero.
        float timeOffset = (float)(ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) / ezEvent.LinkedEzClip.LinkedTimelineClip.duration);
        typeWriter.SetNormalizedTime(timeOffset);
    }

    public virtual void UI_AnimatedFramesTimelineClipSet(UnityEngine.Object typeWriterObj, EzEvent ezEvent, float timeScale)
    {
        GuiUiFrameAnimation frameAnimation = ((GameObject)typeWriterObj).GetComponent<GuiUiFrameAnimation>();
        // Same normalized progress as the typewriter, then scaled, so 0.5 through the clip with
        // timeScale 2 sets normalized time 1.0.
        float timeOffset = (float)(ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) / ezEvent.LinkedEzClip.LinkedTimelineClip.duration);
        frameAnimation.SetNormalizedTime(timeOffset * timeScale);
    }

    public virtual void UI_AnimatedFramesSetFrame(UnityEngine.Object typeWriterObj, int frameIndex)
    {
        GuiUiFrameAnimation frameAnimation = ((GameObject)typeWriterObj).GetComponent<GuiUiFrameAnimation>();
        frameAnimation.CurFrame = frameIndex;
    }
    #endregion
    #region VirtualCamera
    /// <summary>
    /// Sets the follow object for the virtual camera.
    /// </summary>
    /// <param name="camType">The virtual camera candidate to receive follow.</param>
    /// <param name="followObj">The UnityEngine.Object property of the follow transform.</param>
    /// <param name="blendDuration">The duration of the blend.</param>
    public virtual void VirtualCamera_SetFollowObject(CameraGame.VirtualCameraTypeEnum camType, UnityEngine.Object followObj, float blendDuration)
    {
        Transform followT = ((GameObject)followObj).GetComponent<Transform>();

        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetFollowObject(camType, followT, blendDuration);
    }
    /// <summary>
    /// Sets the follow character for the virtual camera.
    /// </summary>
    /// <param name="camType">The virtual camera candidate to receive follow.</param>
    /// <param name="characterName">The name of the character.</param>
    /// <param name="blendDuration">The duration of the blend.</param>
    public virtual void VirtualCamera_SetFollowCharacter(CameraGame.VirtualCameraTypeEnum camType, EntityManagement_Characters.CharactersNameEnum characterName, float blendDuration)
    {
        Character mainCharacter = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(characterName);
        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetFollowObject(camType, mainCharacter.transform, blendDuration);
    }
    /// <summary>
    /// Sets the follow character for the virtual camera.
    /// </summary>
    /// <param name="vCamObj">The script to the actual virtual camera scene object.</param>
    /// <param name="characterName">The name of the character.</param>
    /// <param name="blendDuration">The duration of the blend.</param>
    public virtual void VirtualCamera_SetFollowCharacter(UnityEngine.Object vCamObj, EntityManagement_Characters.CharactersNameEnum characterName, float blendDuration)
    {
        Character mainCharacter = Main.Instance.GameManager.EntityManager.Characters.GetCharacter(characterName);
        GameVirtualCamera vCam = ((GameObject)vCamObj).GetComponent<GameVirtualCamera>();
        // Resolves the character and camera objects, then reuses the object based overload.
        VirtualCamera_SetFollowObject(vCam.gameObject, mainCharacter.gameObject, blendDuration);
    }
    /// <summary>
    /// Sets the follow object for the virtual camera.
    /// </summary>
    /// <param name="vCamObj">The script to the actual virtual camera scene object.</param>
    /// <param name="followObj">The UnityEngine.Object property of the follow transform.</param>
    /// <param name="blendDuration">The duration of the blend.</param>
    public virtual void VirtualCamera_SetFollowObject(UnityEngine.Object vCamObj, UnityEngine.Object followObj, float blendDuration)
    {
        Transform followT = ((GameObject)followObj).GetComponent<Transform>();
        GameVirtualCamera vCam = ((GameObject)vCamObj).GetComponent<GameVirtualCamera>();

        Main.Instance.CameraManager.GameCamera.VirtualCamera_SetFollowObject(vCam, followT, blendDuration);
    }

    /// <summary>
    /// Updates virtual camera target directions to current follow object position, so when camera X priority is raised, followObject and lookAt properties direction will match.
    /// Usually used after cutscenes and before camera blend.
    /// </summary>
    /// <param name="camType">The virtual camera candidate to receive follow.</param>
    public virtual void VirtualCamera_TeleportToFollowPosition(CameraGame.VirtualCameraTypeEnum camType)
    {
        Main.Instance.CameraManager.GameCamera.TeleportToFollowPosition(Main.Instance.CameraManager.GameCamera.VirtualCamera_Get(camType), teleportFollowBlender: true);
    }

    /// <summary>
    /// Unlocks cams controlled by cutscenes and updates camera priority, so gameplay cam can be used.
    /// </summary>
    public virtual void VirtualCamera_AllCutScenesRemovePriority(float blendTime)
    {
        // Priority goes back to the default camera before the live camera is refreshed, so the
        // refresh sees the new priority.
        CameraGame.VirtualCamera_GivePriorityToDefault(blendTime);
        CameraGame.VirtualCamera_UpdateLiveCamera();
    }

    public virtual void VirtualCamera_SetConfinesActiveStatus(CameraGame.VirtualCameraTypeEnum camType, bool active)
    {
        CinemachineVirtualCamera vcam = Main.Instance.CameraManager.GameCamera.VirtualCamera_Get(camType).VirtualCamera;
        // The GameVirtualCamera is taken from the Cinemachine camera of the chosen type.
        CameraGame.VirtualCamera_SetConfinesActiveStatus(vcam.GetComponent<GameVirtualCamera>(), active);
    }

    public virtual void VirtualCamera_SetConfinesActiveStatus(bool active)
    {
        // A null camera is passed here to change confines without naming a single camera.
        CameraGame.VirtualCamera_SetConfinesActiveStatus(null, active);
    }
    #endregion
    #region Zone
    /// <summary>
    /// Sets if planes in curzone should be activated or disables too
    /// Useful when wanting to hide background of unitywater.
    /// </summary>
    /// <param name="visible">If the &quot;zone plane&quot; containing all other planes should be active or not.</param>
    public virtual void ZoneCurrentGraphics_VisibleState(bool visible)
    {
        // Only the current level is checked for null; its section and zone must exist.
        if (Main.Instance.GameManager.LevelManager.CurLevel != null)
        {
            Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone.ZonePlanesContainer.gameObject.SetActive(visible);
        }
    }

    public virtual void Zone_Travel(UnityEngine.Object anchorOrZoneObj, bool pauseMidway, bool blockAndResumeTimelineOnTravelMidway, bool overrideFadeDurations, float fadeInTime, float fadeOutTime)
    {
        // Pauses before travel starts so the midway callback always resumes a paused timeline.
        if (blockAndResumeTimelineOnTravelMidway)
        {
            Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
        }
        Zone targetZone = (anchorOrZoneObj as GameObject).GetComponent<Zone>();
        AnchorPoint anchor = (anchorOrZoneObj as GameObject).GetComponent<AnchorPoint>();

        // A Zone on the object is preferred; otherwise the object must hold an AnchorPoint.
        if (targetZone != null)
        {
            // -1 for a fade time leaves the travel's own fade durations in place.
            Main.Instance.GameManager.LevelManager.CurLevel.ZoneTravel_Start(null, Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone, targetZone, blockAndResumeTimelineOnTravelMidway ? new EventHandler(onSomethingBlockingTimelineCompleted) : null, pauseMidway, null, overrideFadeDurations? fadeInTime: -1f, overrideFadeDurations ? fadeOutTime : -1f);
        }
        else
        {
            Main.Instance.GameManager.LevelManager.CurLevel.ZoneTravel_Start(null, Main.Instance.GameManager.LevelManager.CurLevel.CurSection.CurZone, anchor, blockAndResumeTimelineOnTravelMidway ? new EventHandler(onSomethingBlockingTimelineCompleted) : null, pauseMidway, null, overrideFadeDurations ? fadeInTime : -1f, overrideFadeDurations ? fadeOutTime : -1f);
        }
    }

    public virtual void Zone_TravelResume()
    {
        // Continues a travel that was started with pauseMidway.
        Main.Instance.GameManager.LevelManager.CurLevel.ZoneTravel_Resume();
    }
    #endregion
    #endregion

    #region Events
    /// <summary>
    /// Shared resume callback for every blocking command: it only resumes the director, so a
    /// command that pauses and never hands this callback to something that fires leaves the
    /// timeline paused until another clip resumes it.
    /// </summary>
    protected virtual void onSomethingBlockingTimelineCompleted(object sender = null, EventArgs e = null)
    {
        Timeline_PlayControl(TimelinePlayStatusEnum.Resume);
    }

    /// <summary>
    /// Moves to the start of the next clip and evaluates once without resuming, so the timeline
    /// shows that frame but stays paused.
    /// </summary>
    protected virtual void onSomethingBlockingTimelineCompletedGoNextClipAndPause(object sender = null, EventArgs e = null)
    {
        Timeline_GotoNextClip(true);
        Director.DeferredEvaluate();
    }

    /// <summary>
    /// Moves to the start of the next clip and resumes playback from there.
    /// </summary>
    protected virtual void onSomethingBlockingTimelineCompletedGoNextClipAndResume(object sender = null, EventArgs e = null)
    {
        Timeline_GotoNextClip(true);
        Director.Resume();
    }
    #endregion
    #endregion
}
