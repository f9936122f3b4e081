/*
 * Timeline track that owns the blender clips and the per-target BlendData dictionary their mixer
 * writes into. When the graph is built, CreateTrackMixer links the mixer, clips and director to
 * this track, renumbers blender tracks, initializes each clip's blenders and registers their
 * targets, then caches target components. UpdateDuration keeps each clip's TimelineClip link,
 * start, end and duration in step with the timeline, which the mixer uses to compute normalized
 * clip time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Dalsato.TimelineTransformBlender
{
  [TrackColor(0.2f, 1f, 0.2f)]
  [TrackClipType(typeof(TimelineTransformBlenderClip))]
  public class TimelineTransformBlenderTrack : TrackAsset
  {
    // -------------------------------------------------------------------------
    // Attributes section
    // -------------------------------------------------------------------------
    public const string TrackPrefix = "TransformBlenderTrack";
    
    /// <summary>
    /// Checked by the mixer every frame: while true the track evaluates nothing, and its generated
    /// name carries the disabled marker.
    /// </summary>
    [SerializeField]
    public bool IsDisabled;
    /// <summary>
    /// When false, the track blends only in play mode.
    /// </summary>
    [SerializeField]
    public bool EvaluateDuringEdit = true;
    
    /// <summary>
    /// Rebuilt in CreateTrackMixer, so it is null until the graph has been created.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<Transform, TimelineTransformBlender.BlendData> TargetTransformsBlendDataDict;
    [System.NonSerialized]
    public PlayableDirector LinkedToPlayableDirector;
    [System.NonSerialized]
    public int IndexOnTimeline;
    
    // -------------------------------------------------------------------------
    // Methods Section
    // -------------------------------------------------------------------------
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
      // Taken from the GameObject the graph is built for; GetComponent gives null if that object
      // has no director.
      LinkedToPlayableDirector = go.GetComponent<PlayableDirector>();
      
      var scriptPlayable = ScriptPlayable<TimelineTransformBlenderMixerBehaviour>.Create(graph, inputCount);
      var timelineTransformBlenderMixer = scriptPlayable.GetBehaviour();
      timelineTransformBlenderMixer.LinkedToTrack = this;
      
      TargetTransformsBlendDataDict = new Dictionary<Transform, TimelineTransformBlender.BlendData>();
      // Track indices are reassigned across the whole timeline before the clips below are
      // initialized.
      TimelineTransformBlenderHelper.AssignTracksIndex(timelineAsset); 
      var clipIndexOnTrack = 0;
      foreach (TimelineClip timelineClip in GetClips())
      {
        var timelineTransformBlenderClip = timelineClip.asset as TimelineTransformBlenderClip;
        timelineTransformBlenderClip.LinkedTrack = this;
        timelineTransformBlenderClip.IndexOnTrack = clipIndexOnTrack;
        timelineTransformBlenderClip.LinkedPlayableDirector = LinkedToPlayableDirector;        
        timelineTransformBlenderClip.InitBlenders();
        // Passing false records only which features each target needs; the mixer fills in the
        // values each frame.
        TimelineTransformBlenderHelper.InitTransformBlenderObjectsDictionary(
          timelineTransformBlenderClip.behaviourTemplate.BlendersContainer,
          TargetTransformsBlendDataDict, false);
        clipIndexOnTrack++;
      }
      // Runs once after all clips are registered, so component lookups see the combined Support
      // flags of every clip.
      TimelineTransformBlenderHelper.PopulateTransformBlenderObjectsInDictionary(TargetTransformsBlendDataDict);

      return scriptPlayable;
    }

    protected override void UpdateDuration()
    {
      base.UpdateDuration();
      
      foreach (TimelineClip timelineClip in GetClips())
      {
        var timelineTransformBlenderClip = timelineClip.asset as TimelineTransformBlenderClip;
        if (timelineTransformBlenderClip != null)
        {
          timelineTransformBlenderClip.LinkedTimelineClip = timelineClip;
          // These cached values are refreshed whenever the track's duration is recomputed, keeping
          // them in step when clips are moved or resized.
          timelineTransformBlenderClip.TimeLine_StartTime = timelineClip.start;
          timelineTransformBlenderClip.TimeLine_EndTime = timelineClip.end;
          timelineTransformBlenderClip.TimeLine_Duration = timelineClip.end - timelineClip.start;
        }
      }
    }
    
    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
      base.GatherProperties(director, driver);
    }
  }
}
