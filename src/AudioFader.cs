/*
 * Fades the Volume of the AudioObjBase on the same object linearly, one step per frame in Update,
 * and can stop the sound when a fade out ends. Init must run before any fade.
 */
using UnityEngine;

public class AudioFader : MonoBehaviour
{
    AudioObjBase linkedAudioObj;

    float originalVolume;
    float destinationVolume;
    float fadeDuration;
    float fadeStep;
    bool fading;
    bool fadingOut;
    bool stopAfterFadeOut;

    public void Init()
    {
        linkedAudioObj = GetComponent<AudioObjBase>();
        // The volume read at Init, then the one a fade out starts from, is the target of FadeIn
        // and the volume restored after a faded stop.
        originalVolume = linkedAudioObj.Volume;
    }
    public void FadeIn(float startVolume, float duration)
    {
        linkedAudioObj.Volume = startVolume;
        Fade(originalVolume, duration);
    }
    public void FadeIn(float duration)
    {
        Fade(originalVolume, duration);
    }


    public void FadeOut(float duration, bool stopAfterFade = true)
    {
        originalVolume = linkedAudioObj.Volume;
        Fade(0.0f, duration);
        // Set after Fade, because Fade clears it.
        this.stopAfterFadeOut = stopAfterFade;
    }

    public void Fade(float destVolume, float duration)
    {
        // Only a fade out asked to stop stops the sound; any other fade clears the request.
        stopAfterFadeOut = false;
        // Equal start and destination count as a fade in, which ends on the first Update.
        fadingOut = (destVolume < linkedAudioObj.Volume);
        destinationVolume = destVolume;
        fadeDuration = duration;
        if (duration > 0.0f)
        {
            // The rate is one full volume unit per duration, not the distance to the target: with
            // duration 2 the step is 0.5 per second, so fading from 0.8 to 0 takes 1.6 seconds. A
            // zero or negative duration keeps the old step, and fadeUpdate then jumps straight to
            // the target.
            fadeStep = (1.0f) / fadeDuration;
        }
        if (fadingOut)
        {
            fadeStep = -fadeStep;

        }
        fading = true;
    }

    public void Fade(float startVolume, float destVolume, float duration)
    {
        linkedAudioObj.Volume = startVolume;
        Fade(destVolume, duration);
    }


    void fadeUpdate()
    {
        if (fadeDuration > 0.0f)
        {
            linkedAudioObj.Volume += fadeStep * Time.deltaTime;
        }
        else
        {
            linkedAudioObj.Volume = destinationVolume;
        }
    }


    void Update()
    {
        if (fading)
        {
            fadeUpdate();
            if (fadingOut)
            {
                if (linkedAudioObj.Volume <= destinationVolume)
                {
                    fading = false;
                    if (stopAfterFadeOut)
                    {

                        linkedAudioObj.Stop(true);
                        // After stopping, the volume returns to the level the fade out started
                        // from.
                        linkedAudioObj.Volume = originalVolume;
                    }
                }
            }
            else
            {
                if (linkedAudioObj.Volume >= destinationVolume)
                {
                    fading = false;
                }
            }
        }

    }


}
