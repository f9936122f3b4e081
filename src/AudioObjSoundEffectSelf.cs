/*
 * Scene-placed sound effect that links itself through the parameterless Init and, when
 * PlayOnEnable is set, plays through the audio manager at its own position each time it is
 * enabled.
 */
using UnityEngine;

public class AudioObjSoundEffectSelf : AudioObjSoundEffect
{
    public bool PlayOnEnable = true;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        source.playOnAwake = false;
    }

    private void Start()
    {
        Init();
    }

    void OnEnable()
    {
        Init();

        if (PlayOnEnable)
        {
            Main.Instance.AudioManager.PlaySoundFx(this, transform.position, source.loop, source.volume);
        }
    }
}
