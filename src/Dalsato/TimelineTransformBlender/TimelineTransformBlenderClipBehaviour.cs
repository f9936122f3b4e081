/*
 * Playable behaviour that carries the serialized blender container into the graph; both frame
 * callbacks are empty, so it does no per-frame work.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;

namespace Dalsato.TimelineTransformBlender
{
    [Serializable]
    public class TimelineTransformBlenderClipBehaviour : PlayableBehaviour
    {
        public TimelineTransformBlenderContainer BlendersContainer;

        public override void PrepareFrame    (Playable playable   , FrameData info)
        {
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }
    }

}
