/*
 * Builds music and sound effect objects once from configuration data, parks them inactive under a
 * storage transform, and moves them under a playing transform and into a playing list while they
 * sound. Init must run first, since it creates the shared name-to-configuration table and the
 * sound effect pool before loading the common database through AddConfigurationsData. Audio
 * objects end through their manager's Dispose, which deactivates them, drops them from the playing
 * list and returns pooled sound effects to their pool. Update runs the per-frame check that stops
 * sound effects hidden while playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handle all the game audio system
/// </summary>
public class AudioManagement : MonoBehaviour
{
    /// <summary>
    /// Shared behaviour of the music and sound effect managers; Init must be called before
    /// GetConfiguration, which reads the owning AudioManagement's configuration table.
    /// </summary>
    [Serializable]
    public class ManagementBase
    {
        /// <summary>
        /// Objects currently sounding or waiting for their delayed dispose; Dispose removes them,
        /// so loops that may dispose at once either step back an index or iterate over a copy.
        /// </summary>
        public List<AudioObjBase> PlayingAudioList = new List<AudioObjBase>();
        /// <summary>
        /// PlayingContainer is where objects are parented while they play, StorageContainer where
        /// idle ones wait inactive; SoundFxManagement.DoUpdate tells the two states apart by this
        /// parent.
        /// </summary>
        public Transform PlayingContainer;
        public Transform StorageContainer;

        protected AudioManagement linkedAudioManager;
        public virtual void Init(AudioManagement audioManager)
        {
            linkedAudioManager = audioManager;
        }

        public virtual void DoReset()
        {
        }

        public virtual void AddConfigurationData(AudioConfigurationData.AudioBaseConfiguration[] confs)
        {
        }

        /// <summary>
        /// Looks the name up in the table filled by AddConfigurationsData; an unknown name is
        /// logged as an error and gives null, which the sound effect pool then returns as a null
        /// object.
        /// </summary>
        public AudioConfigurationData.AudioBaseConfiguration GetConfiguration(string name)
        {
            if (linkedAudioManager.audioAllConfDict.ContainsKey(name))
            {
                return linkedAudioManager.audioAllConfDict[name];
            }

            DEBUG.Log(DEBUG.TypeEnum.ERROR, "Audio configuration : " + name + " not found");
            return null;
        }

        /// <summary>
        /// A positive fade hands stopping to the object's fader; otherwise the source stops now but
        /// disposing waits for the object's next Update, so the playing list is not changed while a
        /// caller loops over it. A null object is ignored.
        /// </summary>
        public virtual void Stop(AudioObjBase audioObject, float fadeOutTime = 0)
        {
            if (audioObject != null)
            {
                if (fadeOutTime > 0)
                {
                    audioObject.FadeOut(fadeOutTime);
                }
                else
                {
                    audioObject.Stop(true);
                }
            }
        }

        /// <summary>
        /// Deactivates the object and takes it off the playing list; self-playing scene sound
        /// effects keep their place in the hierarchy instead of moving to storage.
        /// </summary>
        public virtual void Dispose(AudioObjBase audioObject)
        {
            audioObject.gameObject.SetActive(false);
            if (!(audioObject is AudioObjSoundEffectSelf))
            {
                audioObject.transform.SetParent(StorageContainer);
            }

            PlayingAudioList.Remove(audioObject);
        }

        /// <summary>
        /// Skips null and duplicates, so an object played twice shows up once in the list.
        /// </summary>
        public virtual void AddToAudioPlayingList(AudioObjBase audioObject)
        {
            if (audioObject != null && !PlayingAudioList.Contains(audioObject))
            {
                PlayingAudioList.Add(audioObject);
            }
        }

        public virtual void DoUpdate()
        {
        }
    }

    /// <summary>
    /// Holds one object per music name; music is not pooled, so playing a name always reuses the
    /// same object and a second Play while it sounds does not start another copy.
    /// </summary>
    [Serializable]
    public class MusicManagement : ManagementBase
    {
        /// <summary>
        /// Keyed by the object's GameObject name, which Create sets to the configuration name.
        /// </summary>
        private Dictionary<string, AudioObjBase> storedMusicDict = new Dictionary<string, AudioObjBase>();

        public override void Init(AudioManagement audioManager)
        {
            base.Init(audioManager);
        }

        public override void DoReset()
        {
            // A null name binds to Stop(string, float), which stops every playing music.
            Stop(null, 0);
        }

        /// <summary>
        /// Unknown names are logged and give null; each public method here that takes a name goes
        /// through this lookup and does nothing more on null.
        /// </summary>
        public AudioObjMusic Get(string musicName)
        {
            if (storedMusicDict.ContainsKey(musicName))
            {
                return storedMusicDict[musicName] as AudioObjMusic;
            }

            Debug.LogError("Music: " + musicName + " not found");
            return null;
        }

        public override void AddConfigurationData(AudioConfigurationData.AudioBaseConfiguration[] confs)
        {
            base.AddConfigurationData(confs);

            AudioConfigurationData.CMusic[] musics = confs as AudioConfigurationData.CMusic[];
            foreach (AudioConfigurationData.CMusic conf in musics)
            {
                AudioObjMusic newAo = AudioObjMusic.Create<AudioObjMusic>(this, conf);
                // Dictionary.Add throws if a music with this name was already loaded from an
                // earlier configuration set, unlike the shared table, which keeps the first entry.
                storedMusicDict.Add(newAo.name, newAo);
                // Disposing straight after creation parks the new music inactive under
                // StorageContainer until Play moves it out.
                Dispose(newAo);
            }
        }

        /// <summary>
        /// Volume and masterVolume use -1 to mean leave unchanged: any value above -1 is applied.
        /// If the music already sounds and restart is false, only its parent, list entry and master
        /// volume are touched; otherwise a fade is set up and the source is stopped and played
        /// again.
        /// </summary>
        public AudioObjMusic Play(
            string musicName, float startTime = 0, bool loop = true, bool restart = false,
            float fadeInDuration = 0, float volume = -1, float masterVolume = -1)
        {
            AudioObjMusic music = Get(musicName);

            if (music != null)
            {
                music.transform.SetParent(PlayingContainer);
                AddToAudioPlayingList(music);
                if (!music.IsPlaying() || restart)
                {
                    // The fade is set up before the source starts; with volume 0.7 and
                    // fadeInDuration 2 the fader is asked to go from 0 to 0.7 over 2 seconds,
                    // while without a volume FadeIn is called with a start volume of 0.
                    if (fadeInDuration > 0)
                    {
                        if (volume > -1)
                        {
                            music.Fade(0.0f, volume, fadeInDuration);
                        }
                        else
                        {
                            music.FadeIn(0, fadeInDuration);
                        }
                    }
                }

                // Stopping with a delayed dispose rather than Stop(false) keeps the music in
                // PlayingContainer and in the list, and play() then clears the pending dispose
                // flag again.
                if (!music.IsPlaying() || restart)
                {
                    // play() leaves a playing source as it is, so a restart stops it first.
                    music.Stop(true);
                    // With a fade the volume argument is -1, so play() reapplies the stored volume
                    // instead of overwriting what the fader controls; without a fade the given
                    // volume is passed on, and -1 again keeps the stored one.
                    music.Play(startTime, loop, fadeInDuration > 0 ? -1 : volume);
                }

                // Applied last so it multiplies whatever volume play() has just set.
                if (masterVolume > -1)
                {
                    SetMasterVolume(music, masterVolume);
                }
            }

            return music;
        }

        public void SetMasterVolume(string musicName, float masterVol)
        {
            AudioObjMusic music = Get(musicName);
            if (music != null)
            {
                music.MasterVolume = masterVol;
            }
        }

        /// <summary>
        /// No lookup and no null check; Play calls it only with a music it has found.
        /// </summary>
        public void SetMasterVolume(AudioObjMusic ao, float masterVol)
        {
            ao.MasterVolume = masterVol;
        }

        public void SetVolume(string musicName, float volume)
        {
            AudioObjMusic music = Get(musicName);
            if (music != null)
            {
                music.Volume = volume;
            }
        }

        public void FadeIn(string musicName, float fadeInDuration)
        {
            AudioObjMusic music = Get(musicName);
            if (music != null)
            {
                FadeIn(music, fadeInDuration);
            }
        }

        public void FadeIn(AudioObjMusic aoMusic, float fadeInDuration)
        {
            if (aoMusic != null)
            {
                aoMusic.FadeIn(fadeInDuration);
            }
        }

        public void FadeOut(string musicName, float fadeOutDuration, bool stopAfterFade = true)
        {
            AudioObjMusic music = Get(musicName);
            if (music != null)
            {
                FadeOut(music, fadeOutDuration, stopAfterFade);
            }
        }

        public void FadeOut(AudioObjMusic aoMusic, float fadeOutDuration, bool stopAfterFade = true)
        {
            if (aoMusic != null)
            {
                aoMusic.FadeOut(fadeOutDuration, stopAfterFade);
            }
        }

        /// <summary>
        /// A null or empty name means every music in the playing list; with no fade each stop is
        /// delayed, so the foreach below never sees the list change.
        /// </summary>
        public void Stop(string musicName, float fadeOutDuration)
        {
            AudioObjMusic music = null;
            if (!string.IsNullOrEmpty(musicName))
            {
                music = Get(musicName);
                if (music != null)
                {
                    if (fadeOutDuration > 0)
                    {
                        FadeOut(music, fadeOutDuration);
                    }
                    else
                    {
                        Stop(music);
                    }
                }
            }
            else
            {
                foreach (AudioObjBase audioObject in PlayingAudioList)
                {
                    music = audioObject as AudioObjMusic;
                    if (music != null)
                    {
                        if (fadeOutDuration > 0)
                        {
                            FadeOut(music, fadeOutDuration);
                        }
                        else
                        {
                            Stop(music);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pools sound effect objects per configuration name; a name may sound several times at once,
    /// each play taking its own object from the pool or a newly created one when the pool is empty.
    /// </summary>
    [Serializable]
    public class SoundFxManagement : ManagementBase
    {
        [SerializeField] private PoolManagement poolManager;

        public override void Init(AudioManagement audioManager)
        {
            base.Init(audioManager);

            poolManager = new PoolManagement(this);
        }

        public override void DoReset()
        {
            for (int i = 0; i < PlayingAudioList.Count; i++)
            {
                // Unity's null comparison also matches destroyed objects, so those entries are
                // dropped here too.
                if (PlayingAudioList[i] == null)
                {
                    PlayingAudioList.RemoveAt(i);
                    i--;
                }
                else if (!(PlayingAudioList[i] is AudioObjMusic))
                {
                    // A plain Stop disposes at once, which takes the object out of this list, so
                    // i is stepped back as well.
                    PlayingAudioList[i].Stop();
                    i--;
                }
            }
        }

        public override void AddConfigurationData(AudioConfigurationData.AudioBaseConfiguration[] confs)
        {
            base.AddConfigurationData(confs);

            // The cast only succeeds when the array really is a CSoundEffects array; each entry
            // pre-creates its configured number of pooled instances.
            AudioConfigurationData.CSoundEffects[] soundEffect = confs as AudioConfigurationData.CSoundEffects[];
            for (int i = 0; i < soundEffect.Length; i++)
            {
                generateInstances(soundEffect[i]);
            }
        }

        private void generateInstances(AudioConfigurationData.CSoundEffects conf)
        {
            poolManager.GenerateInstances(conf);
        }

        /// <summary>
        /// Self-playing scene objects never go into the pool, so Pop only hands out objects built
        /// by Create.
        /// </summary>
        public override void Dispose(AudioObjBase audioObject)
        {
            base.Dispose(audioObject);

            if (!(audioObject is AudioObjSoundEffectSelf))
            {
                poolManager.Push(audioObject as AudioObjSoundEffect);
            }
        }

        /// <summary>
        /// Finds listed sound effects that are out of storage yet inactive in the hierarchy, as
        /// when the transform one was attached to is disabled, and stops them. Iterating over a
        /// copy keeps the loop valid while Stop removes entries.
        /// </summary>
        public override void DoUpdate()
        {
            foreach (AudioObjSoundEffect ao in PlayingAudioList.ToArray())
            {
                if (ao != null && ao.transform.parent != StorageContainer)
                {
                    if (!ao.gameObject.activeInHierarchy)
                    {
                        // Disposed at once: the inactive object's own Update would never do it.
                        ao.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null, and lists nothing, when Pop finds no object for the name.
        /// </summary>
        public AudioObjSoundEffect Play(string name, bool? loop = null, float fadeDuration = 0, float volume = 1)
        {
            // Pop gives null for an unknown name, and otherwise an object already moved under
            // PlayingContainer.
            AudioObjSoundEffect ao = poolManager.Pop(name, PlayingContainer);
            if (ao != null)
            {
                // The sound effect Play ignores a start time and always starts at 0; the fade from
                // 0 to volume is set up right after starting.
                ao.Play(0, loop, volume);
                if (fadeDuration > 0)
                {
                    ao.Fade(0.0f, volume, fadeDuration);
                }
            }

            AddToAudioPlayingList(ao);
            return ao;
        }

        /// <summary>
        /// Places the object at pos in world space while it stays under PlayingContainer.
        /// </summary>
        public AudioObjSoundEffect Play(string name, Vector3 pos, bool? loop = null, float volume = 1)
        {
            AudioObjSoundEffect ao = poolManager.Pop(name, PlayingContainer);
            if (ao != null)
            {
                ao.Play(pos, loop, volume);
            }

            AddToAudioPlayingList(ao);
            return ao;
        }

        /// <summary>
        /// The object is reparented onto attachTo at zero local offset, so it follows that
        /// transform; if attachTo is later disabled, DoUpdate stops the effect.
        /// </summary>
        public AudioObjSoundEffect Play(string name, Transform attachTo, bool? loop = null, float volume = 1)
        {
            AudioObjSoundEffect ao = poolManager.Pop(name, PlayingContainer);
            if (ao != null)
            {
                ao.Play(attachTo, loop, volume);
            }

            AddToAudioPlayingList(ao);
            return ao;
        }

        /// <summary>
        /// The overloads taking an object play one the caller already holds, without the pool and,
        /// apart from attachTo, without reparenting it.
        /// </summary>
        public AudioObjSoundEffect Play(AudioObjSoundEffect ao, bool? loop = null, float fadeDuration = 0, float volume = 1)
        {
            if (ao != null)
            {
                ao.Play(0, loop, volume);
                if (fadeDuration > 0)
                {
                    ao.Fade(0.0f, volume, fadeDuration);
                }
            }

            AddToAudioPlayingList(ao);
            return ao;
        }

        public AudioObjSoundEffect Play(AudioObjSoundEffect ao, Vector3 pos, bool? loop = null, float volume = 1)
        {
            if (ao != null)
            {
                ao.Play(pos, loop, volume);
            }

            AddToAudioPlayingList(ao);
            return ao;
        }

        public AudioObjSoundEffect Play(AudioObjSoundEffect ao, Transform attachTo, bool? loop = null, float volume = 1)
        {
            if (ao != null)
            {
                ao.Play(attachTo, loop, volume);
            }

            AddToAudioPlayingList(ao);
            return ao;
        }

        /// <summary>
        /// A null object means every listed effect; the index loop is not disturbed because
        /// ManagementBase.Stop only delays disposal or hands it to a fade.
        /// </summary>
        public void Stop(AudioObjSoundEffect ao, float fadeDuration = 0)
        {
            if (ao != null)
            {
                base.Stop(ao, fadeDuration);
            }
            else
            {
                for (int i = 0; i < PlayingAudioList.Count; i++)
                {
                    base.Stop(PlayingAudioList[i], fadeDuration);
                }
            }
        }

        /// <summary>
        /// Passes false for stopAfterFade, so the objects are not asked to stop when the fade ends;
        /// a null object fades every listed effect.
        /// </summary>
        public void FadeOut(AudioObjSoundEffect ao, float fadeDuration)
        {
            if (ao != null)
            {
                ao.FadeOut(fadeDuration, false);
            }
            else
            {
                for (int i = 0; i < PlayingAudioList.Count; i++)
                {
                    PlayingAudioList[i].FadeOut(fadeDuration, false);
                }
            }
        }

        /// <summary>
        /// A null object applies the fade-in to every listed effect.
        /// </summary>
        public void FadeIn(AudioObjSoundEffect ao, float fadeDuration)
        {
            if (ao != null)
            {
                ao.FadeIn(fadeDuration);
            }
            else
            {
                for (int i = 0; i < PlayingAudioList.Count; i++)
                {
                    PlayingAudioList[i].FadeIn(fadeDuration);
                }
            }
        }

        /// <summary>
        /// One stack of idle objects per configuration name; objects go in through Dispose and come
        /// out through Pop, which builds a fresh one when that name's stack is empty, so the pool
        /// grows on demand instead of capping simultaneous sounds.
        /// </summary>
        public class PoolManagement
        {
            private SoundFxManagement linkedSoundfxManager;
            private Dictionary<string, Stack<AudioObjSoundEffect>> audioObjectsPoolDict;

            public PoolManagement(SoundFxManagement soundfxManager)
            {
                linkedSoundfxManager = soundfxManager;
                audioObjectsPoolDict = new Dictionary<string, Stack<AudioObjSoundEffect>>();
            }

            public void GenerateInstances(AudioConfigurationData.CSoundEffects conf)
            {
                // The stack must exist before the loop, because each Dispose below pushes onto it
                // by name.
                if (!audioObjectsPoolDict.ContainsKey(conf.Name))
                {
                    audioObjectsPoolDict.Add(conf.Name, new Stack<AudioObjSoundEffect>());
                }

                for (int i = 0; i < conf.NumberOfInstances; i++)
                {
                    AudioObjSoundEffect audioObject = createAudioObject(conf);
                    // Disposing the fresh instance deactivates it, moves it to storage and pushes
                    // it onto this stack; with NumberOfInstances 3, the stack holds three idle
                    // objects afterwards.
                    linkedSoundfxManager.Dispose(audioObject);
                }
            }

            public AudioObjSoundEffect Pop(string name, Transform playingContainer)
            {
                return pop(name, linkedSoundfxManager.GetConfiguration(name), playingContainer);
            }

            private AudioObjSoundEffect pop(string name, AudioConfigurationData.AudioBaseConfiguration conf, Transform playingContainer)
            {
                AudioObjSoundEffect ao = null;

                if (conf != null)
                {
                    // An empty stack does not fail: a new object is built from the configuration,
                    // and it joins the pool when it is later disposed.
                    if (audioObjectsPoolDict[name].Count <= 0)
                    {
                        ao = createAudioObject(conf);
                    }
                    else
                    {
                        ao = audioObjectsPoolDict[name].Pop();
                    }

                    if (ao != null)
                    {
                        ao.transform.SetParent(playingContainer);
                    }
                }

                return ao;
            }

            /// <summary>
            /// Keyed by the GameObject name, which Create set to the configuration name; an object
            /// whose name has no stack makes the indexer throw.
            /// </summary>
            public void Push(AudioObjSoundEffect audioObject)
            {
                audioObjectsPoolDict[audioObject.gameObject.name].Push(audioObject);
            }

            private AudioObjSoundEffect createAudioObject(AudioConfigurationData.AudioBaseConfiguration conf)
            {
                return AudioObjSoundEffect.Create<AudioObjSoundEffect>(linkedSoundfxManager, conf);
            }
        }
    }

    /// <summary>
    /// Every music and sound effect configuration by name, read by both managers' GetConfiguration;
    /// it is not serialized, so Init rebuilds it.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, AudioConfigurationData.AudioBaseConfiguration> audioAllConfDict;

    public AudioListenerManagement AudioListenerManager;
    [SerializeField] private AudioDatabase audioCommonDatabase;
    [SerializeField] private MusicManagement musicManager;
    [SerializeField] private SoundFxManagement soundFxManager;
    [SerializeField] private List<AudioConfigurationData> configurationsData = new List<AudioConfigurationData>();

    /// <summary>
    /// Order matters: the table and both managers must exist before AddConfigurationsData, because
    /// the sound effect pool is created in SoundFxManagement.Init and the common database is loaded
    /// right after.
    /// </summary>
    public void Init()
    {
        Main.Instance.MainMenuManager.AddListener_ChangedStatus(onMainMenuChangedStatus);

        audioAllConfDict = new Dictionary<string, AudioConfigurationData.AudioBaseConfiguration>();

        soundFxManager.Init(this);
        musicManager.Init(this);

        AddConfigurationsData(audioCommonDatabase.ConfigurationsData);

        AudioListenerManager.Init();
    }

    /// <summary>
    /// AudioListener.pause pauses all audio while the main menu is active and resumes it when the
    /// menu is deactivated; other statuses leave it as it is.
    /// </summary>
    private void onMainMenuChangedStatus(object sender, EventArgs e)
    {
        switch (Main.Instance.MainMenuManager.Status)
        {
            case GuiComponent.StatusEnum.Active:
                AudioListener.pause = true;
                break;
            case GuiComponent.StatusEnum.Deactivated:
                AudioListener.pause = false;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sound effects stop and return to storage at once; music stops with a delayed dispose through
    /// MusicManagement.DoReset.
    /// </summary>
    public void DoReset()
    {
        soundFxManager.DoReset();
        musicManager.DoReset();
    }

    /// <summary>
    /// Appends the data set, registers each music and sound effect name in the shared table, then
    /// lets the managers build their objects. A name already registered keeps its first
    /// configuration, so a later sound effect sharing a music's name is looked up as that music.
    /// </summary>
    public void AddConfigurationsData(AudioConfigurationData newData)
    {
        configurationsData.Add(newData);

        foreach (AudioConfigurationData.CMusic music in newData.Musics)
        {
            if (!audioAllConfDict.ContainsKey(music.Name))
            {
                audioAllConfDict.Add(music.Name, music);
            }
        }

        foreach (AudioConfigurationData.CSoundEffects soundEffect in newData.SoundEffects)
        {
            if (!audioAllConfDict.ContainsKey(soundEffect.Name))
            {
                audioAllConfDict.Add(soundEffect.Name, soundEffect);
            }
        }

        musicManager.AddConfigurationData(newData.Musics);
        soundFxManager.AddConfigurationData(newData.SoundEffects);
    }

    /// <summary>
    /// Returned as the base type; AudioObjBase.Init uses it to link scene-placed objects.
    /// </summary>
    public ManagementBase GetSoundFxManager()
    {
        return soundFxManager;
    }

    public AudioObjMusic GetMusic(string name)
    {
        return musicManager.Get(name);
    }

    #region Play
    /// <summary>
    /// Master volume is not forwarded, so it stays as it was.
    /// </summary>
    public AudioObjMusic PlayMusic(string name, float startTime = 0, bool loop = true, bool restart = false, float fadeDuration = 0, float volume = -1)
    {
        return musicManager.Play(name, startTime, loop, restart, fadeDuration, volume);
    }

    public AudioObjSoundEffect PlaySoundFx(string name, bool? loop = null, float fadeInTime = 0, float volume = 1)
    {
        return soundFxManager.Play(name, loop, fadeInTime, volume);
    }

    public AudioObjSoundEffect PlaySoundFx(string name, Vector3 pos, bool? loop = null, float volume = 1)
    {
        return soundFxManager.Play(name, pos, loop, volume);
    }

    public AudioObjSoundEffect PlaySoundFx(string name, Transform attachTo, bool? loop = null, float volume = 1)
    {
        return soundFxManager.Play(name, attachTo, loop, volume);
    }

    public void PlaySoundFx(AudioObjSoundEffect ao, bool? loop = null, float fadeInTime = 0, float volume = 1)
    {
        soundFxManager.Play(ao, loop, fadeInTime, volume);
    }

    /// <summary>
    /// Same as the overload with a fade time, with the fade fixed at 0.
    /// </summary>
    public void PlaySoundFx(AudioObjSoundEffect ao, bool? loop = null, float volume = 1)
    {
        soundFxManager.Play(ao, loop, 0, volume);
    }

    public void PlaySoundFx(AudioObjSoundEffect ao, Vector3 pos, bool? loop = null, float volume = 1)
    {
        soundFxManager.Play(ao, pos, loop, volume);
    }
    #endregion
    
    public void MusicSetMasterVolume(string audioName, float masterVolume)
    {
        musicManager.SetMasterVolume(audioName, masterVolume);
    }

    public void MusicSetVolume(string audioName, float volume)
    {
        musicManager.SetVolume(audioName, volume);
    }

    public void MusicFadeIn(string audioName, float duration)
    {
        musicManager.FadeIn(audioName, duration);
    }

    public void MusicFadeOut(string audioName, float duration, bool stopAfterFade)
    {
        musicManager.FadeOut(audioName, duration, stopAfterFade);
    }

    /// <summary>
    /// A null or empty name stops every playing music.
    /// </summary>
    public void StopMusic(string name, float fadeTime)
    {
        musicManager.Stop(name, fadeTime);
    }

    public void StopSoundFx(AudioObjSoundEffect ao, float duration)
    {
        soundFxManager.Stop(ao, duration);
    }

    /// <summary>
    /// A null object stands for every listed sound effect.
    /// </summary>
    public void StopAllSoundFx(float fadeTime)
    {
        soundFxManager.Stop(null, fadeTime);
    }

    public void SoundFxFadeOut(AudioObjSoundEffect ao, float duration)
    {
        soundFxManager.FadeOut(ao, duration);
    }

    public void SoundFxFadeIn(AudioObjSoundEffect ao, float duration)
    {
        soundFxManager.FadeIn(ao, duration);
    }

    // Update is called once per frame
    void Update()
    {
        // Only the sound effect manager does per-frame work; music's DoUpdate is the empty base
        // version.
        soundFxManager.DoUpdate();
        musicManager.DoUpdate();
    }
}
