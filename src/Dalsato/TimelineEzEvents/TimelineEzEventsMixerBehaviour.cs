/*
 * Mixes an event track: each frame it finds the clip under the playhead, invokes that clip's
 * events, and records the last invoked clip index so one-shot events fire once per pass. During
 * play it also fires clips the playhead skipped past. On a loop it fires the clips remaining up to
 * the end, then resets. A pending index set through TimeJumpNewLastClipIndex is applied at the
 * start of the next frame. Clips whose container enables ClipTimeSnap move the director time back
 * to the clip start. When that happens, other event tracks get their stored time updated so they
 * do not mistake the move for a loop.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Dalsato.TimelineEzEvents
{
    public class TimelineEzEventsMixerBehaviour : PlayableBehaviour
    {
        [System.NonSerialized]
        public TimelineEzEventsTrack LinkedToTrack;

        /// <summary>
        /// Resolved when the playable is created; null if the graph's resolver is not a
        /// PlayableDirector.
        /// </summary>
        PlayableDirector director;
        /// <summary>
        /// Holds the director time of the previous frame. A smaller current time signals a loop.
        /// </summary>
        double directorLastTime;

        [System.NonSerialized]
        public int LastInvokedClipIndex = -1;

        [System.NonSerialized]
        public int? TimeJumpNewLastClipIndex;

        public override void OnPlayableCreate(Playable playableTrack)
        {
            base.OnPlayableCreate(playableTrack);

            director = (playableTrack.GetGraph().GetResolver() as PlayableDirector);
            DoReset();
        }

        private void DoReset()
        {
            LastInvokedClipIndex = -1;
            TimeJumpNewLastClipIndex = null;
        }

        public override void ProcessFrame(Playable playableTrack, FrameData info, object playerData)
        {
            base.ProcessFrame(playableTrack, info, playerData);

            TimelineEzEventsBehaviour workingBehaviour = null;

            // The jump index is applied first, and a pending jump also blocks the loop branch
            // below, because a backward jump lowers director.time just as a loop does.
            if (TimeJumpNewLastClipIndex.HasValue)
            {
                LastInvokedClipIndex = TimeJumpNewLastClipIndex.Value;
            }

            // handle current loop
            if (director.time < directorLastTime && !TimeJumpNewLastClipIndex.HasValue)
            {
                // Handles a wrap without a jump. With duration 10, last time 9.8 and current time
                // 0.1, clips after LastInvokedClipIndex that end at or before 10 are fired before
                // the index resets to -1.
                handleSkippedClips(director.duration, true, playableTrack, info);

                DoReset();
            }
            // a jump made before this frame is applied above; only a jump made by this frame's events sets LastInvokedClipIndex in InvokeClipEvents
            TimeJumpNewLastClipIndex = null;

            // search for working behaviour
            workingBehaviour = handleSkippedClips(director.time, false, playableTrack, info);

            if (workingBehaviour != null)
            {
                InvokeClipEvents(workingBehaviour, info);
            }
            else
            {
                // gizmos visualizer uses LastInvokedClipIndex
                if (!Application.isPlaying) LastInvokedClipIndex = -1;
            }

            // gizmos visualizer uses directorLastTime
            directorLastTime = director.time;

            // A jump requested by this frame's events has already been written into
            // LastInvokedClipIndex by InvokeClipEvents, so it is dropped here.
            TimeJumpNewLastClipIndex = null;
        }

        /// <summary>
        /// Walks every input in track order. It returns the last input at full weight, or a skipped
        /// clip that snapped time back. In play mode while playing, each clip past
        /// LastInvokedClipIndex whose end lies before curTime is fired. Because InvokeClipEvents
        /// raises LastInvokedClipIndex, each clip fires at most once per pass.
        /// </summary>
        private TimelineEzEventsBehaviour handleSkippedClips(double curTime, bool justLooped, Playable playableTrack, FrameData info)
        {
            int inputPlayables = playableTrack.GetInputCount();

            TimelineEzEventsBehaviour lastHandledBehaviour = null;

            bool isLastHandledClip = false;
            for (int i = 0; i < inputPlayables; i++)
            {
                float weight = playableTrack.GetInputWeight(i);
                ScriptPlayable<TimelineEzEventsBehaviour> inputPlayable = (ScriptPlayable<TimelineEzEventsBehaviour>)playableTrack.GetInput(i);
                TimelineEzEventsBehaviour input = inputPlayable.GetBehaviour();

                TimelineEzEventsClip ezClip = input.LinkedEzClip;

                // Full weight means the playhead is inside this clip. Once a skipped clip has
                // snapped time, later inputs no longer replace it.
                if (!isLastHandledClip && weight == 1f)
                {
                    lastHandledBehaviour = input;
                }

                if (Application.isPlaying && director.state == PlayState.Playing && LastInvokedClipIndex < ezClip.IndexOnTrack)
                {
                    // After a loop, curTime is the duration, so a clip ending exactly at the end
                    // also counts as skipped; for example, end 10 with duration 10.
                    if (
                        (!justLooped && curTime > ezClip.LinkedTimelineClip.end) ||
                        (justLooped && (curTime > ezClip.LinkedTimelineClip.end || Mathf.Approximately((float)curTime, (float)ezClip.LinkedTimelineClip.end)))
                    )
                    {
                        Debugging.TimelineEzEventsDebugger.ConsoleLogClipSkipped(director.name, input.LinkedClip.displayName);

                        isLastHandledClip = InvokeClipEvents(input, info);
                        if (isLastHandledClip)
                        {
                            lastHandledBehaviour = input;
                            // After a snap, later clips are compared against the new director
                            // time, so they are not treated as skipped.
                            curTime = director.time;
                        }
                    }
                }
            }

            return lastHandledBehaviour;
        }

        /// <summary>
        /// Fires a clip's enabled events and returns true when ClipTimeSnap moved the director
        /// time.
        /// </summary>
        public bool InvokeClipEvents(TimelineEzEventsBehaviour behaviour, FrameData info)
        {
            bool isLastClipInvoked = false;

            // A snap happens only when the clip is first reached, not while it remains the last
            // invoked clip.
            if (Application.isPlaying && director.state == PlayState.Playing && behaviour.EventsContainer.ClipTimeSnap && behaviour.LinkedEzClip.IndexOnTrack != LastInvokedClipIndex)
            {
                director.time = behaviour.LinkedClip.start;
                isLastClipInvoked = true;

                // fix PREVIOUS timeline timestamp after time adjustment
                for (int t = 0; t < LinkedToTrack.timelineAsset.outputTrackCount; t++)
                {
                    TimelineEzEventsTrack track = (LinkedToTrack.timelineAsset.GetOutputTrack(t) as TimelineEzEventsTrack);

                    // Other event tracks take the snapped time as their previous time, so their
                    // next frame does not see the backward move as a loop.
                    if (track != null && track != LinkedToTrack && track.MixerBehaviour != null)
                    {
                        track.MixerBehaviour.directorLastTime = director.time;
                    }
                }
            }

            for (int i = 0; i < behaviour.EventsContainer.Events.Length; i++)
            {
                if (behaviour.EventsContainer.Events[i].IsEnabled)
                {
                    // Skips events that are not each-frame once this clip is already the last
                    // invoked. If a pending jump has set the last index to this same clip, those
                    // events run again.
                    if
                    (
                        LastInvokedClipIndex == behaviour.LinkedEzClip.IndexOnTrack &&
                        (!TimeJumpNewLastClipIndex.HasValue || (LastInvokedClipIndex != TimeJumpNewLastClipIndex.Value)) &&
                        behaviour.EventsContainer.Events[i].OnClipInvocationTime != EzEvent.OnClipInvocationTimeEnum.EachFrame
                    )
                    {
                        continue;
                    }
                    else if (Application.isPlaying || behaviour.EventsContainer.Events[i].EvaluateInEditMode)
                    {
                        behaviour.EventsContainer.Events[i].Invoke(info, director.time);
                    }
                }
            }

            // A jump requested while these events ran takes precedence over this clip's index.
            LastInvokedClipIndex = (!TimeJumpNewLastClipIndex.HasValue ? behaviour.LinkedEzClip.IndexOnTrack : TimeJumpNewLastClipIndex.Value);

            return isLastClipInvoked;
        }
    }
}
