using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Dalsato.TimelineEzEvents
{
    /// <summary>
    ///     Main Timeline Clip Asset of the <see cref="TimelineEzEventsClip" />
    /// </summary>
    [System.Serializable]
    public class TimelineEzEventsClip : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        ///     The default clip behaviour template.
        /// </summary>
        public TimelineEzEventsBehaviour behaviourTemplate = new TimelineEzEventsBehaviour();

        /// <summary>
        ///     The track linked to this clip.
        /// </summary>
        [HideInInspector]
        public TimelineEzEventsTrack LinkedEzTrack;

        /// <summary>
        ///     The director linked to this clip. If not null then the timeline is currently played in a director component.
        /// </summary>
        [System.NonSerialized]
        public PlayableDirector LinkedPlayableDirector;

        /// <summary>
        /// Not set by this class; behaviours copy whatever value it holds when the playable is
        /// made.
        /// </summary>
        [System.NonSerialized]
        public TimelineClip LinkedTimelineClip;

        /// <summary>
        ///     Index on the UnityEventsTrack.
        /// </summary>
        [System.NonSerialized]
        public int IndexOnTrack;

        [HideInInspector]
        public string UniqueId;

        public TimelineEzEventsClip()
        {
        }

        public ClipCaps clipCaps
        {
            // Extrapolation only: no blending or clip-in for this clip.
            get { return ClipCaps.Extrapolation; }
        }

        /// <summary>
        ///     When we tell Timeline to play a clip, it will actually play a PlayableAsset. A PlayableAsset has a
        ///     CreatePlayable() method which will produce something called a Playable. Think of the Playable as an instance of
        ///     your PlayableAsset, set up to actually dish out the performance – to actually do the playing.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Null when the graph's resolver is not a PlayableDirector.
            LinkedPlayableDirector = graph.GetResolver() as PlayableDirector;
            var playable = ScriptPlayable<TimelineEzEventsBehaviour>.Create(graph, behaviourTemplate, 0);
            // The behaviour is copied into the playable; the template is then pointed at that
            // copy, so the links below land on the live instance.
            behaviourTemplate = playable.GetBehaviour();
            behaviourTemplate.LinkedClip = LinkedTimelineClip;
            behaviourTemplate.LinkedEzClip = this;
            behaviourTemplate.EventsContainer.LinkedPlayableDirector = LinkedPlayableDirector;
            // Events look up methods on the object bound to the track, so this must be assigned
            // before the Init loop.
            behaviourTemplate.EventsContainer.TargetGameObject = LinkedEzTrack.GenericBindingGameObject;


            for (int i = 0; i < behaviourTemplate.EventsContainer.Events.Length; i++)
            {
                behaviourTemplate.EventsContainer.Events[i].Init(behaviourTemplate.EventsContainer, LinkedPlayableDirector,
                    i, LinkedEzTrack, this);
            }
            return playable;
        }

        public void AssignUniqueId()
        {
            // A new GUID on every call, so calling this again breaks any references that rely on
            // the old id.
            UniqueId = Guid.NewGuid().ToString();
        }
    }
}
