using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Dalsato.TimelineEzEvents
{
    /// <summary>
    ///     The playable behaviour of the TimelineEzEvent. This behaviour is used by the PlayableDirector to invoke the methods
    ///     enabled. This is NOT a MonoBehaviour.
    /// </summary>
    [System.Serializable]
    public class TimelineEzEventsBehaviour : PlayableBehaviour
    {
        /// <summary>
        ///     Target event (serialized).
        /// </summary>
        public TimelineEzEventsContainer EventsContainer;

        [System.NonSerialized]
        public TimelineClip LinkedClip;

        [System.NonSerialized]
        /// <summary>
        ///     The clip using this behaviours.
        /// </summary>
        public TimelineEzEventsClip LinkedEzClip;

        /// <summary>
        /// A clip whose data has no container gets an empty one here, so later loops over Events do
        /// not meet null.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            base.OnPlayableCreate(playable);
            if (EventsContainer == null)
            {
                EventsContainer = new TimelineEzEventsContainer();
            }
            if (EventsContainer.Events == null)
            {
                EventsContainer.Events = new EzEvent[0];
            }
        }
    }
}
