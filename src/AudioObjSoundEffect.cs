/*
 * Sound effect object whose plays always start at time 0, with overloads that place it at a world
 * position or attach it to a transform at zero local offset; a null transform leaves its parent
 * unchanged.
 */
using UnityEngine;

public class AudioObjSoundEffect : AudioObjBase
{
    public virtual void Play(Transform attachToTransform, bool? loop = null, float volume = 1)
    {
        play(0, loop, volume);

        if (attachToTransform != null)
        {
            transform.SetParent(attachToTransform, false);
            transform.localPosition = Vector3.zero;
        }
    }

    public virtual void Play(Vector3 pos, bool? loop = null, float volume = 1)
    {
        play(0, loop, volume);

        transform.position = pos;
    }

    public override void Play(float startTime = 0, bool? loop = null, float volume = 1)
    {
        play(0, loop, volume);
    }
}
