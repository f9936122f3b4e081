/*
 * Shared logic for the transform blender track: naming exposed references and tracks, editing
 * blender arrays while keeping their director references in step, and running the per-frame blend.
 * For each track, InitTransformBlenderObjectsDictionary first creates one BlendData per target
 * Transform and flags the features that target needs. PopulateTransformBlenderObjectsInDictionary
 * then caches the components those flags call for. Each frame, ProcessBlenders adds every weighted
 * blender contribution into the shared BlendData, and ApplyBlendData afterwards writes the
 * combined values onto the scene objects. The dictionary is the state all these steps share, so
 * population must follow initialization and applying must follow processing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Spine.Unity;

namespace Dalsato.TimelineTransformBlender
{
  public static class TimelineTransformBlenderHelper
  {
    // -------------------------------------------------------------------------
    // Constants
    // -------------------------------------------------------------------------
    public const string TimelineExposedReferencePrefix = "TimelineDrawBlenderObjRef";
    /// <summary>
    /// Clip-scoped names use this prefix and timeline-scoped names use the one above, so the two
    /// kinds of name cannot collide.
    /// </summary>
    public const string ClipExposedReferencePrefix = "TimelineDrawBlenderClipObjRef";
    
    
    // -------------------------------------------------------------------------
    // Various helpers methods
    // -------------------------------------------------------------------------
    public static string GenerateObjectReferenceExposedName(int trackIndexOnTimeline, int clipIndexOnTrack, int eventIndex, int argObjIndex)
    {
      
      // A name is clip-scoped only when both track and clip indices are zero or more; a -1 in
      // either drops the bracketed part. For example, (2,0,3,1) gives
      // "TimelineDrawBlenderClipObjRef[2,0](3,1)", while (-1,0,3,1) gives
      // "TimelineDrawBlenderObjRef(3,1)".
      var isClipScope = trackIndexOnTimeline > -1 && clipIndexOnTrack > -1;
      return (isClipScope ? ClipExposedReferencePrefix : TimelineExposedReferencePrefix)
        + (!isClipScope ? string.Empty : string.Format("[{0},{1}]", trackIndexOnTimeline, clipIndexOnTrack)) 
        + string.Format("({0},{1})", eventIndex, argObjIndex);
      
    }

    
    /// <summary>
    /// Numbers only blender tracks among the output tracks, in timeline order, so other track types
    /// use up no index. For example, [Animation, Blender, Blender] gives the two blender tracks 0
    /// and 1, and each track is renamed with its index.
    /// </summary>
    public static void AssignTracksIndex(TimelineAsset timelineAsset)
    {
      var trackIndexOnTimeline = 0;
      foreach (TrackAsset track in timelineAsset.GetOutputTracks())
      {
        if (track is TimelineTransformBlenderTrack blenderTrack)
        {
          UpdateTrackName(blenderTrack, trackIndexOnTimeline);
          blenderTrack.IndexOnTimeline = trackIndexOnTimeline;
          trackIndexOnTimeline++;
        }
      }
    }
    
    
    public static void UpdateTrackName(TimelineTransformBlenderTrack blenderTrack, int index)
    {
      // The name is rebuilt from scratch, so clearing IsDisabled drops the marker on the next
      // call. For example, a disabled track at index 2 becomes
      // "(DISABLED)TransformBlenderTrack_2".
      blenderTrack.name = (blenderTrack.IsDisabled ? "(DISABLED)" : string.Empty) 
        + TimelineTransformBlenderTrack.TrackPrefix + "_" + index;
    }
    

    public static UnityEngine.Object ResolveExposedReference(ExposedReference<UnityEngine.Object> reference, PlayableDirector director)
    {
      // An exposed reference resolves only through a resolver such as the director, so without one
      // the result is null.
      if (director != null)
      {
        return reference.Resolve(director);
      }
      return null;
    }
    
    // -------------------------------------------------------------------------
    // UI logic helpers
    // -------------------------------------------------------------------------
    public static TimelineTransformBlender[] AddBlender(TimelineTransformBlender[] blenders)
    {
      // Array.Resize allocates a new array, copies the old elements and leaves the extra slot at
      // its default value, so callers must keep the returned array.
      Array.Resize(ref blenders, blenders.Length + 1);
      return blenders;
    }
    
    /// <summary>
    /// Every blender after the removed one moves down one index. The removed blender and all later
    /// ones first have their director entries cleared. After the array shrinks, each blender with
    /// no LinkedToTrack has InitExposedReference called with its new position.
    /// </summary>
    public static TimelineTransformBlender[] DeleteBlender(TimelineTransformBlender[] blenders, PlayableDirector director, int blenderIndex)
    {
      ClearExposedRenference(director, blenders[blenderIndex]);
      if (blenderIndex + 1 < blenders.Length)
      {
        for (var i = blenderIndex + 1; i < blenders.Length; i++)
        {
          ClearExposedRenference(director, blenders[i]);          
        }
      }      
      // RemoveAt returns a new, shorter array and leaves the caller's array as it was, so only the
      // returned array reflects the deletion.
      blenders = blenders.RemoveAt(blenderIndex);      
      for (var i = 0; i < blenders.Length; i++)
      {
        if (blenders[i].LinkedToTrack == null)
        { 
          blenders[i].InitExposedReference(director, i);
        }
      }
      return blenders;
    }
    

    public static TimelineTransformBlender[] SwapBlender(TimelineTransformBlender[] blenders, PlayableDirector director, int curIndex, int newIndex)
    {
      // SwapElement reorders the passed array itself, so the caller's array changes as well as the
      // returned one.
      blenders = blenders.SwapElement(curIndex, newIndex);
      // Both swapped blenders now sit at different positions, so every blender with no
      // LinkedToTrack is re-initialized with its current index. Here no director entries are
      // cleared beforehand.
      for (var i = 0; i < blenders.Length; i++)
      {
        if (blenders[i].LinkedToTrack == null)
        { 
          blenders[i].InitExposedReference(director, i);
        }
      }
      return blenders;
    }
    

    /// <summary>
    /// Clears from the director every non-null exposed reference the blender's manager holds, by
    /// name. With a null director the loop runs but nothing is cleared.
    /// </summary>
    public static void ClearExposedRenference(PlayableDirector director, TimelineTransformBlender blender)
    {
      for (var j = 0; j < blender.ObjectExposedReferenceManager.GetCount(); j++)
      {
        var exposedReference = blender.ObjectExposedReferenceManager.Get(j);
        if (director != null && exposedReference != null)
        {
          director.ClearReferenceValue(exposedReference.Name);
        }
      }
    }   
    

    // -------------------------------------------------------------------------    
    // Transform / Tween helpers methods
    // -------------------------------------------------------------------------  
    [Serializable]
    public struct Vector3StartEnd
    {
      /// <summary>
      /// Start and end values for one tweened vector, with Vector as the working value that
      /// blending sums or sets and applying reads. Xon/Yon/Zon choose which axes are written, and
      /// WorldSpace chooses world over local position.
      /// </summary>
      public Vector3 StartVector;
      public Vector3 EndVector;
      public Vector3 Vector;
      public bool Xon;
      public bool Yon;
      public bool Zon;
      public bool WorldSpace;
      public Vector3StartEnd(Vector3 startVector, Vector3 endVector, Vector3 vector, bool xon, bool yon, bool zon, bool worldSpace)
      {
        this.StartVector = startVector;
        this.EndVector = endVector;
        this.Vector = vector;
        this.Xon = xon;
        this.Yon = yon;
        this.Zon = zon;
        this.WorldSpace = worldSpace; 
      }
    }
    
    // -------------------------------------------------------------------------
    public static void InitTransformBlenderObjectsDictionary(TimelineTransformBlenderContainer transformBlenderContainer, 
      Dictionary<Transform, TimelineTransformBlender.BlendData> dict, bool fixedValues)
    {
      // A null Blenders array leaves the dictionary untouched.
      if (transformBlenderContainer.Blenders != null)
      {
        for (var i = 0; i < transformBlenderContainer.Blenders.Length; i++)
        {
          var blender = transformBlenderContainer.Blenders[i];
          // Slot 0 of the blender's reference manager is taken as its target Transform; a blender
          // whose target does not resolve is skipped entirely.
          var targetTransform = blender.ObjectExposedReferenceManager.GetResolvedObject<Transform>(0);
          if (targetTransform != null)
          {
            // Several blenders can share one target, so its BlendData is created once. The Support
            // flags below are only ever switched on here, so they end up as the union over all
            // blenders for that target.
            if (!dict.ContainsKey(targetTransform))
            {
              dict.Add(targetTransform, new TimelineTransformBlender.BlendData(transformBlenderContainer, targetTransform));
            }
            if (blender.tweenDisablingEnable)
            {
              dict[targetTransform].SupportSmallEntities = true;
            }
            // SupportRecursion is set only here, yet PopulateTransformBlenderObjectsInDictionary
            // also uses it to decide whether small entities and audio objects are collected from
            // children.
            if (blender.tweenAlphaEnable || blender.tweenColorEnable)
            {
              dict[targetTransform].SupportColorOrAlpha = true;
              if (blender.tweenColorAlphaRecursiveTarget)
              {
                dict[targetTransform].SupportRecursion = true;
              } 
            }
            if (blender.tweenAudioEnable)
            {              
              dict[targetTransform].SupportAudioObjects = true;
            }            
            // With fixedValues, each blender overwrites the target's enable flags and start
            // values, so the last blender for a target wins. CreateTrackMixer passes false, so
            // there only the Support flags are gathered.
            if (fixedValues)
            {
              dict[targetTransform].ActivationAffected = blender.tweenActivationEnable;
              dict[targetTransform].IsActivated = blender.isActivated ? TimelineTransformBlender.BlendData.IsActiveStateEnum.True : TimelineTransformBlender.BlendData.IsActiveStateEnum.False;
              dict[targetTransform].DisablingAffected = blender.tweenDisablingEnable;
              dict[targetTransform].IsDisabled = blender.isDisabled ? TimelineTransformBlender.BlendData.IsActiveStateEnum.True : TimelineTransformBlender.BlendData.IsActiveStateEnum.False;
              dict[targetTransform].PositionAffected = blender.tweenPositionEnable;              
              dict[targetTransform].Position.Vector = blender.StartEndPosition.StartVector;
              dict[targetTransform].RotationAffected = blender.tweenRotationEnable;
              dict[targetTransform].LocalRotationAngles.Vector = blender.StartEndRotationAngles.StartVector;
              dict[targetTransform].ScaleAffected = blender.tweenScaleEnable;
              dict[targetTransform].LocalScale.Vector = blender.StartEndScale.StartVector;
              dict[targetTransform].ColorAffected = blender.tweenColorEnable;
              dict[targetTransform].CColor = blender.startColor;
              dict[targetTransform].ColorLift = blender.startColorLift;
              dict[targetTransform].AlphaAffected = blender.tweenAlphaEnable;
              dict[targetTransform].Alpha = blender.startAlpha;
              dict[targetTransform].AudioVolumeAffected = blender.tweenAudioEnable;
              dict[targetTransform].AudioVolume = blender.startAudioVolume;
            }
          }
        }
      }
    }
    
    // ------------------------------------------------------------------------- 
    public static void PopulateTransformBlenderObjectsInDictionary(Dictionary<Transform, TimelineTransformBlender.BlendData> dict)
    {  
      // Components are looked up once here so the per-frame apply needs no searching. With
      // recursion, GetComponentsInChildren(true) includes the target itself and inactive
      // descendants. Without recursion, a one-element or empty array is built from the target
      // alone, never null.
      foreach (var kv in dict)
      {   
        var blendData = kv.Value;
        if (blendData.SupportSmallEntities)
        {
          blendData.TargetSmallEntities = blendData.SupportRecursion ? blendData.TargetTransform.GetComponentsInChildren<SmallEntity>(true) :
            blendData.TargetTransform.GetComponent<SmallEntity>() != null ? new SmallEntity[] { blendData.TargetTransform.GetComponent<SmallEntity>() } : new SmallEntity[0];  
        }          
        if (blendData.SupportColorOrAlpha)
        {
          blendData.TargetSpriteRenderers = blendData.SupportRecursion ? blendData.TargetTransform.GetComponentsInChildren<SpriteRenderer>(true) :
            blendData.TargetTransform.GetComponent<SpriteRenderer>() != null ? new SpriteRenderer[] { blendData.TargetTransform.GetComponent<SpriteRenderer>() } : new SpriteRenderer[0];          
          blendData.TargetCanvasGroups = blendData.SupportRecursion ? blendData.TargetTransform.GetComponentsInChildren<CanvasGroup>(true) :
            blendData.TargetTransform.GetComponent<CanvasGroup>() != null ? new CanvasGroup[] { blendData.TargetTransform.GetComponent<CanvasGroup>() } : new CanvasGroup[0]; 
          // A target carrying a Main, Level, Section or Zone component also sends its color and
          // alpha to the CameraEffectsManagement found on the game camera through Main.Instance,
          // not to a component on the target itself.
          if (blendData.TargetTransform.GetComponent<Main>() != null || blendData.TargetTransform.GetComponent<Level>() || 
            blendData.TargetTransform.GetComponent<Section>() || blendData.TargetTransform.GetComponent<Zone>())
          {
            blendData.TargetCameraEffectsManagers = blendData.SupportRecursion ? Main.Instance.CameraManager.GameCamera.GetComponentsInChildren<CameraEffectsManagement>(true) :
              Main.Instance.CameraManager.GameCamera.GetComponent<CameraEffectsManagement>() != null ? new CameraEffectsManagement[] { Main.Instance.CameraManager.GameCamera.GetComponent<CameraEffectsManagement>() } : new CameraEffectsManagement[0];
          }
          // Skeletons are collected whenever color or alpha is supported, using the same recursion
          // rule as sprites and canvas groups.
          blendData.TargetSkeletonAnims = AcquireTargetSkeletons(blendData.TargetTransform, blendData.SupportRecursion);
        }
        if (blendData.SupportAudioObjects)
        {
          blendData.TargetAudioObjects = blendData.SupportRecursion ? blendData.TargetTransform.GetComponentsInChildren<AudioObjBase>(true) :
            blendData.TargetTransform.GetComponent<AudioObjBase>() != null ? new AudioObjBase[] { blendData.TargetTransform.GetComponent<AudioObjBase>() } : new AudioObjBase[0];
        }            
      }  
    }
    
    // -------------------------------------------------------------------------
    public static SkeletonAnimation[] AcquireTargetSkeletons(Transform transform, bool recursive)
    {
      // A null transform yields an empty array instead of null, so callers can loop over the
      // result without a check.
      if (transform != null)
      {
        return recursive ? transform.GetComponentsInChildren<SkeletonAnimation>(true) :
          transform.GetComponent<SkeletonAnimation>() != null ? new SkeletonAnimation[] { transform.GetComponent<SkeletonAnimation>() } : new SkeletonAnimation[0];
      }      
      return new SkeletonAnimation[0];
    }
    
    // -------------------------------------------------------------------------
    public static void ProcessBlenders(Dictionary<Transform, TimelineTransformBlender.BlendData> TargetTransformsBlendDataDict,
        TimelineTransformBlender blender, Transform targetTransform, float inputWeight, float clipTimeCurved, long frameId = -1)  
    {       
      // A blender whose target was not registered during initialization contributes nothing.
      if (TargetTransformsBlendDataDict.ContainsKey(targetTransform))
      {
        var blendData = TargetTransformsBlendDataDict[targetTransform];
        // The first call for a target in a new frame resets its data. FrameId is stored at the
        // end, so later blenders in the same frame add onto the same data. A frameId of -1 never
        // triggers a reset, so values keep adding up across such calls.
        if (frameId > -1 && blendData.FrameId != frameId)
        {         
          // Reset BlendData states at each frameId
          blendData.Reset();
        }
        // A zero-weight input adds nothing and sets no flags, but still stamps FrameId below.
        if (inputWeight > 0)
        {
          if (blender.tweenActivationEnable)
          {
            blendData.ActivationAffected = true;
            blendData.IsActivated = blender.isActivated ? TimelineTransformBlender.BlendData.IsActiveStateEnum.True : TimelineTransformBlender.BlendData.IsActiveStateEnum.False;
          }
          if (blender.tweenDisablingEnable)
          {
            blendData.DisablingAffected = true;
            blendData.IsDisabled = blender.isDisabled ? TimelineTransformBlender.BlendData.IsActiveStateEnum.True : TimelineTransformBlender.BlendData.IsActiveStateEnum.False;
          }
          if (blender.tweenColorEnable)
          {
            blendData.ColorAffected = true;
            switch (blender.tweenColorMode)
            {
              case TimelineTransformBlender.AlphaOperatingModeEnum.StartToEnd:
                // StartToEnd adds each input's interpolated value scaled by its weight, so
                // overlapping clips whose weights sum to 1 produce a full blend. For example,
                // start 0, end 1, curved time 0.5 and weight 0.5 add 0.25 per channel.
                blendData.CColor += Color.Lerp(blender.startColor, blender.endColor, clipTimeCurved) * inputWeight;
                blendData.ColorLift += Mathf.Lerp(blender.startColorLift, blender.endColorLift, clipTimeCurved) * inputWeight;
                break;
              case TimelineTransformBlender.AlphaOperatingModeEnum.FixedValue:
                // FixedValue assigns rather than adds, so a blender in this mode replaces whatever
                // earlier blenders summed for this target in the frame.
                blendData.CColor = blender.startColor * inputWeight;
                blendData.ColorLift = blender.startColorLift * inputWeight;
                break;
            }
          }
          if (blender.tweenAlphaEnable)
          {
            blendData.AlphaAffected = true;
            switch (blender.tweenAlphaMode)
            {
              case TimelineTransformBlender.AlphaOperatingModeEnum.StartToEnd:
                // For example, fading alpha from 1 to 0 at curved time 0.25 with weight 0.6 adds
                // 0.75 × 0.6 = 0.45.
                blendData.Alpha += Mathf.Lerp(blender.startAlpha, blender.endAlpha, clipTimeCurved) * inputWeight;               
                break;
              case TimelineTransformBlender.AlphaOperatingModeEnum.FixedValue:
                blendData.Alpha = blender.startAlpha * inputWeight;
                break;  
            }
          }
          if (blender.tweenPositionEnable)
          {
            blendData.PositionAffected = true;
            // Axis and space flags are overwritten by each blender that tweens position, so the
            // last one processed decides them.
            blendData.Position.Xon = blender.StartEndPosition.Xon;
            blendData.Position.Yon = blender.StartEndPosition.Yon;
            blendData.Position.Zon = blender.StartEndPosition.Zon;
            blendData.Position.WorldSpace = blender.StartEndPosition.WorldSpace;
            switch (blender.tweenPositionMode)
            {
              case TimelineTransformBlender.TransformOperatingModeEnum.StartToEnd:
                // In FixedValue mode, position, scale and rotation take the start vector without
                // weighting. Color, alpha and volume in the same mode are multiplied by the
                // weight.
                blendData.Position.Vector += Vector3.Lerp(blender.StartEndPosition.StartVector, blender.StartEndPosition.EndVector, clipTimeCurved) * inputWeight;
                break;
              case TimelineTransformBlender.TransformOperatingModeEnum.FixedValue:
                blendData.Position.Vector = blender.StartEndPosition.StartVector;
                break;
            }
          }
          if (blender.tweenScaleEnable)
          {
            blendData.ScaleAffected = true;
            // Scale is always applied in local space, so only the axis flags are copied.
            blendData.LocalScale.Xon = blender.StartEndScale.Xon;
            blendData.LocalScale.Yon = blender.StartEndScale.Yon;
            blendData.LocalScale.Zon = blender.StartEndScale.Zon;
            switch (blender.tweenScaleMode)
            {
              case TimelineTransformBlender.TransformOperatingModeEnum.StartToEnd:
                blendData.LocalScale.Vector += Vector3.Lerp(blender.StartEndScale.StartVector, blender.StartEndScale.EndVector, clipTimeCurved) * inputWeight;
                break;              
              case TimelineTransformBlender.TransformOperatingModeEnum.FixedValue:
                 blendData.LocalScale.Vector = blender.StartEndScale.StartVector;
                break;
            }
          }
          if (blender.tweenRotationEnable)
          {
            blendData.RotationAffected = true;
            blendData.LocalRotationAngles.Xon = blender.StartEndRotationAngles.Xon;
            blendData.LocalRotationAngles.Yon = blender.StartEndRotationAngles.Yon;
            blendData.LocalRotationAngles.Zon = blender.StartEndRotationAngles.Zon;
            switch (blender.tweenRotationMode)
            {
              case TimelineTransformBlender.TransformOperatingModeEnum.StartToEnd:
                // Angles are interpolated per component as Euler degrees. Going from 350 to 10 at
                // t = 0.5 gives 180 rather than crossing 0.
                blendData.LocalRotationAngles.Vector += Vector3.Lerp(blender.StartEndRotationAngles.StartVector, blender.StartEndRotationAngles.EndVector, clipTimeCurved) * inputWeight;
                break;             
              case TimelineTransformBlender.TransformOperatingModeEnum.FixedValue:
                blendData.LocalRotationAngles.Vector = blender.StartEndRotationAngles.StartVector;
                break;
            }
          }
          if (blender.tweenAudioEnable)
          {          
            blendData.AudioVolumeAffected = true;
            switch (blender.tweenAudioMode)
            {
              case TimelineTransformBlender.AudioOperatingModeEnum.StartToEnd:
                // Same weighted sum as alpha. In FixedValue mode a start volume of 0.8 at weight
                // 0.5 gives 0.4.
                blendData.AudioVolume += Mathf.Lerp(blender.startAudioVolume, blender.endAudioVolume, clipTimeCurved) * inputWeight;
                break;
              case TimelineTransformBlender.AudioOperatingModeEnum.FixedValue:
                blendData.AudioVolume = blender.startAudioVolume * inputWeight;
                break;
            }
          }          
        }         
        // Stamping the frame here lets the next blender for this target in the same frame skip the
        // reset and keep adding.
        blendData.FrameId = frameId;
      }
    }
    
    // -------------------------------------------------------------------------
    public static void ApplyBlendData(Dictionary<Transform, TimelineTransformBlender.BlendData> dict)
    {  
      // Writes every registered target, one BlendData at a time, in the dictionary's enumeration
      // order.
      foreach (var kv in dict)
      {   
        ApplyBlendData(kv.Value);
      }
    }
    
    // -------------------------------------------------------------------------
    public static void ApplyBlendData(TimelineTransformBlender.BlendData blendData)
    {
      // NotSet means no blender set the state this frame, so activation is left alone.
      if (blendData.ActivationAffected && blendData.IsActivated != TimelineTransformBlender.BlendData.IsActiveStateEnum.NotSet)
      {
        blendData.TargetTransform.gameObject.SetActive(blendData.IsActivated == TimelineTransformBlender.BlendData.IsActiveStateEnum.True);
      }      
      // Small entities exist only if population ran with SupportSmallEntities. NotSet leaves their
      // disabled state alone, as with activation above.
      if (blendData.DisablingAffected && blendData.TargetSmallEntities != null && blendData.IsDisabled != TimelineTransformBlender.BlendData.IsActiveStateEnum.NotSet)
      {
        foreach (var smallEntity in blendData.TargetSmallEntities)
        {
          if (smallEntity != null)
          {
            smallEntity.IsDisabled = blendData.IsDisabled == TimelineTransformBlender.BlendData.IsActiveStateEnum.True;
          }  
        }
      }
      if (blendData.ColorAffected)
      {        
        if (blendData.TargetCameraEffectsManagers != null)
        {
          foreach (var cameraEffectsManagement in blendData.TargetCameraEffectsManagers)
          {
            if (cameraEffectsManagement != null)
            {
              cameraEffectsManagement.SetBgColor(blendData.CColor, false);
              cameraEffectsManagement.SetLift(blendData.ColorLift);
            } 
          } 
        }        
        if (blendData.TargetSpriteRenderers != null)
        {
          foreach (var spriteRenderer in blendData.TargetSpriteRenderers)
          {
            if (spriteRenderer != null)
            {
              spriteRenderer.color = blendData.CColor;
            } 
          }
        }
        if (blendData.TargetSkeletonAnims != null)
        {
          foreach (var skeletonAnimation in blendData.TargetSkeletonAnims)
          {
            if (skeletonAnimation != null && skeletonAnimation.Skeleton != null)
            {
              skeletonAnimation.Skeleton.r = blendData.CColor.r;
              skeletonAnimation.Skeleton.g = blendData.CColor.g;
              skeletonAnimation.Skeleton.b = blendData.CColor.b;
              skeletonAnimation.Skeleton.a = blendData.CColor.a;
            }
          }
        }
      }
      // Alpha is applied after color. When both are enabled, sprites keep CColor's RGB with Alpha
      // replacing their alpha channel, and skeletons end with Alpha rather than CColor.a.
      if (blendData.AlphaAffected)
      { 
        if (blendData.TargetCanvasGroups != null)
        {
          foreach (var canvasGroup in blendData.TargetCanvasGroups)
          {
            if (canvasGroup != null)
            {
              canvasGroup.alpha = blendData.Alpha;
            }
          }
        }        
        if (blendData.TargetCameraEffectsManagers != null)
        {
          foreach (var cameraEffectsManagement in blendData.TargetCameraEffectsManagers)
          {
            if (cameraEffectsManagement != null)
            {
              cameraEffectsManagement.SetAlpha(blendData.Alpha); 
            }
          }
        }         
        if (blendData.TargetSpriteRenderers != null)
        {
          foreach (var spriteRenderer in blendData.TargetSpriteRenderers)
          {
            if (spriteRenderer != null)
            {
              spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, blendData.Alpha);
            }
          }
        }
        if (blendData.TargetSkeletonAnims != null)
        {
          foreach (var skeletonAnimation in blendData.TargetSkeletonAnims)
          {
            if (skeletonAnimation != null && skeletonAnimation.Skeleton != null)
            {
              skeletonAnimation.Skeleton.a = blendData.Alpha;
            }
          } 
        }
      }
      // Volumes are pushed only in play mode, so scrubbing in the editor leaves audio objects
      // alone.
      if (Application.isPlaying && blendData.AudioVolumeAffected && blendData.TargetAudioObjects != null)
      {   
        foreach (var audioObjBase in blendData.TargetAudioObjects)
        {
          audioObjBase.Volume = blendData.AudioVolume;
        }           
      }
      if (blendData.PositionAffected)
      {
        if (!blendData.Position.WorldSpace)
        {
          // An unselected axis keeps the transform's current value. A blender moving only X leaves
          // Y and Z wherever other code placed them.
          blendData.TargetTransform.localPosition = new Vector3(blendData.Position.Xon ? blendData.Position.Vector.x : blendData.TargetTransform.localPosition.x,
                                                                blendData.Position.Yon ? blendData.Position.Vector.y : blendData.TargetTransform.localPosition.y,
                                                                blendData.Position.Zon ? blendData.Position.Vector.z : blendData.TargetTransform.localPosition.z);
        }
        else
        {
          blendData.TargetTransform.position = new Vector3(blendData.Position.Xon ? blendData.Position.Vector.x : blendData.TargetTransform.position.x,
                                                           blendData.Position.Yon ? blendData.Position.Vector.y : blendData.TargetTransform.position.y,
                                                           blendData.Position.Zon ? blendData.Position.Vector.z : blendData.TargetTransform.position.z);          
        }
      }
      if (blendData.ScaleAffected)
      {
        blendData.TargetTransform.localScale = new Vector3(blendData.LocalScale.Xon ? blendData.LocalScale.Vector.x : blendData.TargetTransform.localScale.x,
                                                           blendData.LocalScale.Yon ? blendData.LocalScale.Vector.y : blendData.TargetTransform.localScale.y,
                                                           blendData.LocalScale.Zon ? blendData.LocalScale.Vector.z : blendData.TargetTransform.localScale.z);
      }
      if (blendData.RotationAffected)
      { 
        // Unlike position and scale, disabled rotation axes are zeroed, not preserved, and the
        // zeroed vector is stored back before building the quaternion. Angles (30,45,60) with only
        // Y on give Euler(0,45,0).
        blendData.LocalRotationAngles.Vector = new Vector3(blendData.LocalRotationAngles.Xon ? blendData.LocalRotationAngles.Vector.x : 0.0f,
                                                            blendData.LocalRotationAngles.Yon ? blendData.LocalRotationAngles.Vector.y : 0.0f,
                                                            blendData.LocalRotationAngles.Zon ? blendData.LocalRotationAngles.Vector.z : 0.0f);
        blendData.TargetTransform.localRotation = Quaternion.Euler(blendData.LocalRotationAngles.Vector);  
      }    
    }
  }
}
