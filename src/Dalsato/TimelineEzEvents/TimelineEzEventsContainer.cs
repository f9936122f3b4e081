using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Events;

namespace Dalsato.TimelineEzEvents
{
    /// <summary>
    ///     An object that holds the events used by the <see cref="TimelineEzEventsClip" />
    /// </summary>
    [System.Serializable]
    public class TimelineEzEventsContainer
    {
        public enum OperatingOnEnum
        {
            None,
            TimelineClip,
            Manual
        }

        public OperatingOnEnum OperateMode = OperatingOnEnum.None;

        /// <summary>
        ///     The events associated with this container.
        /// </summary>
        public EzEvent[] Events;

        /// <summary>
        ///     The director to which the current container is linked to. If null, the timeline is not being played or this is not
        ///     a
        ///     valid timeline clip for this timeline event container.
        /// </summary>
        public PlayableDirector LinkedPlayableDirector;

        public GameObject TargetGameObject;

        /// <summary>
        ///     True if we want to snap at clip start the execution of this container.
        /// </summary>
        public bool ClipTimeSnap;

        private PlayState directorPreviousPlayState;
        private bool directorDidFirstPlay;
        private object[] results;

        public void Init()
        {
            // results is sized when Init runs; InvokeEvents resizes it for events added or removed
            // after that.
            results = new object[Events.Length];
            for (int i = 0; i < Events.Length; i++)
            {
                Events[i].Init(this, LinkedPlayableDirector, i, null, null);
            }
        }

        public object[] InvokeEvents()
        {
            if (results != null)
            {
                Array.Resize(ref results, Events.Length);
                for (int i = 0; i < Events.Length; i++)
                    if (Events[i].IsEnabled)
                        results[i] = Events[i].Invoke(new FrameData(), 0);
                    else
                        results[i] = null;
            }
            else
            {
                for (int i = 0; i < Events.Length; i++)
                    if (Events[i].IsEnabled)
                        Events[i].Invoke(new FrameData(), 0);
            }
            return results;
        }
    }
}
