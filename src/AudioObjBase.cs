/*
 * Wraps one AudioSource with an AudioFader: plays it, tracks loops, applies a per-object volume
 * times a master volume, and returns itself to its manager when it stops. Objects come either from
 * Create, which builds and links them to a manager, or from the scene, where the parameterless
 * Init links them to the sound effect manager. Stop(true) defers the manager's Dispose to the next
 * Update, which keeps playing lists unchanged while callers iterate over them.
 */
using UnityEngine;

[RequireComponent(typeof(AudioFader))]
public class AudioObjBase : MonoBehaviour
{
    protected AudioManagement.ManagementBase linkedManager;
    protected AudioSource source;
    protected float clipLength;
    private AudioFader audioFader;

    /// <summary>
    /// Loop tracking: curNormalizedTime is position over clip length, nloop counts wraps, and
    /// curNormalizedLoopedTime is their sum.
    /// </summary>
    protected float playStartTime;
    protected float curNormalizedTime;
    protected float curNormalizedLoopedTime;
    protected int nloop;

    private float _masterVolume = 1;
    private float _volume = 1;

    /// <summary>
    /// Set by Stop(true) and cleared by play(); while set, the next Update disposes.
    /// </summary>
    protected bool delayedDisposing;
    protected bool initialized;

    /// <summary>
    /// Named after the configuration, the key used by the music table and the sound effect pool.
    /// Only the exact AudioObjSoundEffect type gets the 3D source settings; AddComponent also adds
    /// the required AudioFader.
    /// </summary>
    public static T Create<T>(AudioManagement.ManagementBase manager, AudioConfigurationData.AudioBaseConfiguration conf) where T : AudioObjBase
    {
        GameObject goAudioObj = new GameObject();
        AudioSource audioSource = goAudioObj.AddComponent<AudioSource>();
        audioSource.clip = conf.Clip;
        goAudioObj.transform.SetParent(manager.StorageContainer);
        goAudioObj.name = conf.Name;

        if (typeof(T) == typeof(AudioObjSoundEffect))
        {
            AudioConfigurationData.CSoundEffects confSt = conf as AudioConfigurationData.CSoundEffects;
            audioSource.spatialBlend = confSt.SpatialBlend;
            audioSource.rolloffMode = confSt.VolumeRolloff;
            audioSource.minDistance = confSt.Min3Ddistance;
            audioSource.maxDistance = confSt.Max3Ddistance;
            audioSource.spread = confSt.Spread3D;

            AudioObjSoundEffect newAo = goAudioObj.AddComponent<AudioObjSoundEffect>();
            newAo.Init(manager, audioSource);
            return newAo as T;
        }
        else
        {
            AudioObjMusic newAo = goAudioObj.AddComponent<AudioObjMusic>();
            newAo.Init(manager, audioSource);
            return newAo as T;
        }
    }

    /// <summary>
    /// For objects placed in the scene; the initialized guard makes repeated calls from OnEnable
    /// and Start harmless, and the source's own volume becomes the stored volume.
    /// </summary>
    public virtual void Init()
    {
        if (initialized)
        {
            return;
        }

        linkedManager = Main.Instance.AudioManager.GetSoundFxManager();
        source = GetComponent<AudioSource>();
        _volume = source.volume;
        clipLength = source.clip.length;
        audioFader = GetComponent<AudioFader>();
        audioFader.Init();

        initialized = true;
    }

    public virtual void Init(AudioManagement.ManagementBase manager, AudioSource audioSource)
    {
        linkedManager = manager;
        source = audioSource;
        source.playOnAwake = false;
        clipLength = source.clip.length;

        audioFader = GetComponent<AudioFader>();
        audioFader.Init();
    }

    public virtual bool IsPlaying()
    {
        return source.isPlaying;
    }

    public virtual void Play(float startTime = 0, bool? loop = null, float volume = 1)
    {
        play(startTime, loop, volume);
    }

    /// <summary>
    /// Reactivates a pooled object and cancels a pending dispose even when the source is already
    /// playing; timing, volume and start time change only when it is not playing.
    /// </summary>
    protected virtual void play(float startTime = 0, bool? loop = null, float volume = 1)
    {
        gameObject.SetActive(true);

        delayedDisposing = false;

        if (loop.HasValue)
        {
            source.loop = loop.Value;
        }

        if (!source.isPlaying)
        {
            playStartTime = Time.time;
            curNormalizedTime = 0;
            nloop = 0;

            // Any volume above -1 replaces the stored one; -1 reapplies the stored volume with the
            // current master volume.
            if (volume > -1)
            {
                Volume = volume;
            }
            else
            {
                Volume = _volume;
            }

            source.Play();

            // The start time is set after Play has started the source.
            if (startTime > 0)
            {
                source.time = startTime;
            }
        }
    }

    public virtual void FadeIn(float startVolume, float duration)
    {
        audioFader.FadeIn(startVolume, duration);
    }

    public virtual void FadeIn(float duration)
    {
        audioFader.FadeIn(duration);
    }

    public virtual void FadeOut(float duration, bool stopAfterFade = true)
    {
        audioFader.FadeOut(duration, stopAfterFade);
    }

    public virtual void Fade(float destVolume, float duration)
    {
        audioFader.Fade(destVolume, duration);
    }

    public virtual void Fade(float startVolume, float destVolume, float duration)
    {
        audioFader.Fade(startVolume, destVolume, duration);
    }

    public virtual void Stop(bool delayedDispose = false)
    {
        delayedDisposing = delayedDispose;

        stop();
    }

    protected void stop()
    {
        source.Stop();

        if (!delayedDisposing)
        {
            dispose();
        }
    }

    private void dispose()
    {
        linkedManager.Dispose(this);
        delayedDisposing = false;
    }

    /// <summary>
    /// The source gets volume times master volume: Volume 0.5 with MasterVolume 0.8 sets the source
    /// to 0.4.
    /// </summary>
    public float Volume
    {
        get
        {
            return _volume;
        }
        set
        {
            _volume = value;
            source.volume = value * _masterVolume;
        }
    }

    public float MasterVolume
    {
        set
        {
            _masterVolume = value;
            Volume = _volume;
        }
    }

    /// <summary>
    /// Disposes at once, so the manager's playing list drops the object.
    /// </summary>
    private void OnDestroy()
    {
        Stop(false);
    }

    /// <summary>
    /// Runs only while the object is active, which is why inactive sound effects are stopped by
    /// their manager instead.
    /// </summary>
    protected virtual void Update()
    {
        if (delayedDisposing)
        {
            dispose();
        }
        else if (clipLength > 0 && source != null)
        {
            // A drop in normalized time counts as a wrap: with a 10 second clip, going from 9.8 s
            // (0.98) to 0.2 s (0.02) raises nloop to 1 and the looped time to 1.02.
            float curCroppedNormalizedTime = source.time / clipLength;

            if (source.time >= 0 && curCroppedNormalizedTime < curNormalizedTime)
            {
                nloop++;
            }

            curNormalizedTime = curCroppedNormalizedTime;
            curNormalizedLoopedTime = curCroppedNormalizedTime + nloop;

            if (!source.loop)
            {
                // A non-looping clip ends once it reaches its end after the frame it started in,
                // or once its source stops playing; Stop(true) defers the dispose to the next
                // Update.
                if ((Time.time > playStartTime && curNormalizedTime >= 1) || !source.isPlaying)
                {
                    Stop(true);
                }
            }
        }
    }
}
