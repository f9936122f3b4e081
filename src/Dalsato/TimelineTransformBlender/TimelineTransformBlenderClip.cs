/*
 * Timeline clip asset that creates the blender behaviour playable and initialises the blenders in
 * that behaviour's container with this clip, its track and the director. CreatePlayable records
 * the director and swaps the serialized template for the live behaviour in the graph, so a later
 * InitBlenders call works on that instance.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Dalsato.TimelineTransformBlender
{
    [Serializable]
    public class TimelineTransformBlenderClip : PlayableAsset, ITimelineClipAsset
    {
        //
        // Fields
        //
        [NonSerialized] public PlayableDirector LinkedPlayableDirector;
        [NonSerialized] public TimelineClip LinkedTimelineClip;
        [NonSerialized] public TimelineTransformBlenderTrack LinkedTrack;
        [NonSerialized] public int IndexOnTrack;
        [NonSerialized] public double TimeLine_StartTime;
        [NonSerialized] public double TimeLine_EndTime;
        [NonSerialized] public double TimeLine_Duration;

        public TimelineTransformBlenderClipBehaviour behaviourTemplate = new TimelineTransformBlenderClipBehaviour();
        
        //
        // Properties
        //
        public ClipCaps clipCaps { get { return
                (ClipCaps.Extrapolation | ClipCaps.Blending);
        } }

        //
        // Member Functions
        //
        public override
            Playable CreatePlayable( PlayableGraph graph, GameObject owner )
        {
            // Null when the graph's resolver is not a PlayableDirector.
            LinkedPlayableDirector = graph.GetResolver() as PlayableDirector;

            ScriptPlayable<TimelineTransformBlenderClipBehaviour> playable = ScriptPlayable<TimelineTransformBlenderClipBehaviour>.Create (graph, behaviourTemplate);

            // From here on, the asset's template field points at the graph's behaviour instance,
            // so later edits and InitBlenders reach the playing copy.
            behaviourTemplate = playable.GetBehaviour ();
            behaviourTemplate.BlendersContainer.LinkedDirector =
                LinkedPlayableDirector;

            return playable;
        }

        /// <summary>
        /// A null Blenders array is replaced by an empty one; otherwise each blender is initialised
        /// with its array position as its blender index.
        /// </summary>
        public void InitBlenders()
        {
            if( behaviourTemplate.BlendersContainer != null )
            {
                if( behaviourTemplate.BlendersContainer.Blenders == null )
                {
                    behaviourTemplate.BlendersContainer.Blenders = new TimelineTransformBlender[0];
                }
                else
                {
                    for( int i = 0; i < behaviourTemplate.BlendersContainer.Blenders.Length; i++ )
                    {
                        behaviourTemplate.BlendersContainer.Blenders[i].Init( behaviourTemplate.BlendersContainer, LinkedPlayableDirector, i , LinkedTrack, this );
                    }
                }
            }
        }
    }

}
