/*
 * Builds the mixer for event clips. While doing so it links each clip to this track, numbers the
 * clips in order, makes sure each has a unique id within the track, and labels each clip.
 * OnTimeJump turns a new time into a pending last-clip index on the mixer, which the mixer applies
 * on its next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Dalsato.TimelineEzEvents
{
    [TrackColor(0.7f, 1f, 0.7f)] // give the track a green-ish color
    // our track takes TimelineEzEventsClips
    [TrackClipType(typeof(TimelineEzEventsClip))]
    // we want this track to only accept gameObjects
    [TrackBindingType(typeof(GameObject))]
    public class TimelineEzEventsTrack : TrackAsset
    {
        [System.NonSerialized]
        public GameObject GenericBindingGameObject;

        [System.NonSerialized]
        public PlayableDirector LinkedPlayableDirector;

        [System.NonSerialized]
        public TimelineEzEventsMixerBehaviour MixerBehaviour;

        /// <summary>
        /// Holds -1 until assigned. It appears in each clip's display name.
        /// </summary>
        [System.NonSerialized]
        public int IndexOnTimeline = -1;
        [System.NonSerialized]
        public int PrevIndexOnTimeline = -1;

        /// <summary>
        /// Holds the ids seen during the current build and is recreated on every CreateTrackMixer
        /// call.
        /// </summary>
        List<string> clipGuids;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            clipGuids = new List<string>();
            // make the mixer use TimelineEzEventsMixerBehaviour
            ScriptPlayable<TimelineEzEventsMixerBehaviour> scriptPlayable = ScriptPlayable<TimelineEzEventsMixerBehaviour>.Create(graph, inputCount);
            MixerBehaviour = scriptPlayable.GetBehaviour();
            MixerBehaviour.LinkedToTrack = this;

            LinkedPlayableDirector = graph.GetResolver() as PlayableDirector;

            GenericBindingGameObject = LinkedPlayableDirector.GetGenericBinding(this) as GameObject;

            // Runs before the clip loop, whose labels read IndexOnTimeline.
            TimelineEzEventsHelper.AssignTracksIndex(this.timelineAsset);

            int clipCounter = 0;

            // foreach clip
            foreach (TimelineClip clip in GetClips())
            {
                var ezClip = clip.asset as TimelineEzEventsClip;

                // An existing id is regenerated if another clip on this track already uses it, or
                // if the clip names a different track while its template has no linked clip.
                if (!string.IsNullOrEmpty(ezClip.UniqueId))
                {
                    if (
                            clipGuids.Contains(ezClip.UniqueId)
                            ||
                            (
                                ezClip.behaviourTemplate.LinkedEzClip == null
                                &&
                                ezClip.LinkedEzTrack != null && ezClip.LinkedEzTrack != this
                            )
                    )
                    {
                        ezClip.AssignUniqueId();
                    }
                }
                else
                {
                    ezClip.AssignUniqueId();
                }

                if (!clipGuids.Contains(ezClip.UniqueId))
                {
                    clipGuids.Add(ezClip.UniqueId);
                }

                ezClip.LinkedEzTrack = this;
                // Numbering follows GetClips order. The mixer compares these numbers with
                // LastInvokedClipIndex.
                ezClip.IndexOnTrack = clipCounter;
                ezClip.LinkedTimelineClip = clip;

                // For example, track 2, third clip, with 4 events gives "Event [2,2]  (4)". A
                // missing container or event array counts as 0.
                clip.displayName = "Event [" + IndexOnTimeline + "," + clipCounter + "]  (" + ((ezClip.behaviourTemplate.EventsContainer != null && ezClip.behaviourTemplate.EventsContainer.Events != null) ? ezClip.behaviourTemplate.EventsContainer.Events.Length : 0) + ")";

                clipCounter++;
            }

            return scriptPlayable;
        }

        /// <summary>
        /// Needs MixerBehaviour, which is set by CreateTrackMixer. When no clip precedes newTime,
        /// -1 is stored so every clip counts as not yet invoked.
        /// </summary>
        public void OnTimeJump(double newTime)
        {
            var previousClip = TimelineEzEventsHelper.GetPreviousEzClipInTimeline(this, newTime);

            if (previousClip != null)
            {
                MixerBehaviour.TimeJumpNewLastClipIndex = previousClip.IndexOnTrack;
            }
            else
            {
                MixerBehaviour.TimeJumpNewLastClipIndex = -1;
            }
        }
    }
}
