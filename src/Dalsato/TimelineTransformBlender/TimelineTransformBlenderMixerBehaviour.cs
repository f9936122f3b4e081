/*
 * Playable mixer that, on each frame, feeds every enabled blender of each clip input into the
 * owning track's shared BlendData dictionary, then applies the combined result to the scene. It
 * relies on LinkedToTrack being set when the track creates it, and on that track's dictionary
 * already being filled.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Dalsato.TimelineTransformBlender
{
  public class TimelineTransformBlenderMixerBehaviour : PlayableBehaviour
  {
    // -------------------------------------------------------------------------
    // Attributes section
    // -------------------------------------------------------------------------
    [NonSerialized]
    public TimelineTransformBlenderTrack LinkedToTrack;
    
    // -------------------------------------------------------------------------
    // Methods Section
    // -------------------------------------------------------------------------
    public override void OnPlayableCreate(Playable playable)
    {
      base.OnPlayableCreate(playable);
    }
    
    // -------------------------------------------------------------------------
    public override void ProcessFrame(Playable playableTrack, FrameData info, object playerData)
    {      
      // Returns early for a disabled track, and in edit mode unless EvaluateDuringEdit is set,
      // leaving the scene as it is.
      if (LinkedToTrack.IsDisabled || (!Application.isPlaying && !LinkedToTrack.EvaluateDuringEdit))
      {
        return;
      }
      var numInputsPlayTrackMixer = playableTrack.GetInputCount();
      for (var i = 0; i < numInputsPlayTrackMixer; i++)
      {   
        var inputWeight = playableTrack.GetInputWeight(i);        
        var playableMixerClip = (ScriptPlayable<TimelineTransformBlenderClipBehaviour>)playableTrack.GetInput(i);        
        var timelineTransformBlenderClipBehaviour = playableMixerClip.GetBehaviour();  
        for (var j = 0; j < timelineTransformBlenderClipBehaviour.BlendersContainer.Blenders.Length; j++)
        {
          var blender = timelineTransformBlenderClipBehaviour.BlendersContainer.Blenders[j];
          var targetTransform = blender.ObjectExposedReferenceManager.GetResolvedObject<Transform>(0);
          if (blender.IsEnabled && targetTransform != null)
          {           
            // Normalized clip time is the director's time converted to the clip's local time,
            // divided by the clip's duration. For example, 1.5 s into a 3 s clip gives 0.5, which
            // the blender's curve then reshapes.
            var clipTime = (float)(blender.LinkedToClip.LinkedTimelineClip.ToLocalTime(LinkedToTrack.LinkedToPlayableDirector.time) / blender.LinkedToClip.TimeLine_Duration);
            var clipTimeCurved = blender.EvaluateCurrentCurve(clipTime);
            // Passing info.frameId makes the first blender for each target this frame call Reset
            // on its BlendData before adding.
            TimelineTransformBlenderHelper.ProcessBlenders(LinkedToTrack.TargetTransformsBlendDataDict, blender, targetTransform,
              inputWeight, clipTimeCurved, (long)info.frameId);      
          }
        }
      }       
      // Applied once after all inputs, so the summed contributions of every clip are written
      // together.
      TimelineTransformBlenderHelper.ApplyBlendData(LinkedToTrack.TargetTransformsBlendDataDict);
    }
  }
}
