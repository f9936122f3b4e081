/*
 * Holds the settings of one tween blender: which properties it tweens (activation, position,
 * rotation, scale, color, alpha and audio volume), their start and end values, and the easing
 * curve applied to normalised time. Init links the blender to its container, director, track and
 * clip. It then calls InitExposedReference, which renames each stored exposed object reference
 * from the current track, clip and blender indices and writes it into the PlayableDirector's
 * reference table. EvaluateCurrentCurve picks one of three built-in curves or the validated custom
 * curve. BlendData is a per-target working record that Reset returns to an unaffected state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using Object = UnityEngine.Object;

namespace Dalsato.TimelineTransformBlender
{
    /// <summary>
    /// Serializable, so Unity saves the public tween settings as part of whatever holds this
    /// object; the NonSerialized link fields are left out of that.
    /// </summary>
    [Serializable]
    public class TimelineTransformBlender
    {
        //
        // Constructors
        //
        public TimelineTransformBlender()
        {
            // This path leaves every link field null and CustomCurve at its linear field
            // initializer; Init supplies the links later.
            ObjectExposedReferenceManager = new ObjectExposedReferenceManagement();
        }

        /// <summary>
        /// Links to a clip and takes that clip's director, or null when no clip is given; the track
        /// and container links stay unset until Init runs.
        /// </summary>
        public TimelineTransformBlender(TimelineTransformBlenderClip clip)
        {
            LinkedToClip         = clip;
            LinkedToPlayableDirector  = LinkedToClip != null ? LinkedToClip.LinkedPlayableDirector : null;
            ObjectExposedReferenceManager = new ObjectExposedReferenceManagement();
            // Reassigns the same 0..1 linear curve that the field initializer already sets.
            CustomCurve          = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
        }
        
        /// <summary>
        /// The four links are NonSerialized, so they are null after deserialization until this
        /// runs. blenderIndex is the blender's position in its container, and it feeds the exposed
        /// reference names.
        /// </summary>
        public void Init( TimelineTransformBlenderContainer blendersContainer
                        , PlayableDirector director
                        , int blenderIndex
                        , TimelineTransformBlenderTrack track
                        , TimelineTransformBlenderClip clip )
        {
            LinkedToBlendersContainer = blendersContainer;
            LinkedToPlayableDirector = director;
            LinkedToTrack = track;
            LinkedToClip  = clip;
            
            // Reads the track and clip only from its own arguments, not from the link fields just
            // set.
            InitExposedReference( director, blenderIndex, track, clip );
        }

        //
        // Member Functions
        //
        public float EvaluateCurrentCurve( float time )
        {
            // Maps normalised time, expected in 0..1, to eased progress. Only the custom curve is
            // validated: a custom curve that is not normalised logs an error on every call and
            // yields 0.
            if( tweenType == TweenTypeEnum.Custom && !isCustomCurveNormalised() )
            {
                Debug.LogError( "Custom Curve is not normalised.  Curve must start at 0,0 and end at 1,1." );
                return 0.0f;
            }

            // Custom, and any value not listed, falls to CustomCurve. Worked example at time 0.5:
            // Linear gives 0.5, and Harmonic also gives 0.5. Deceleration gives about 0.7, because
            // its curve leaves 0 with a slope near 1.57 and reaches 1 with slope 0.
            switch( tweenType )
            {
                case TweenTypeEnum.Linear       : return m_LinearCurve     .Evaluate( time );
                case TweenTypeEnum.Deceleration : return m_DecelerationCurve.Evaluate( time );
                case TweenTypeEnum.Harmonic     : return m_HarmonicCurve   .Evaluate( time );
                default                         : return CustomCurve       .Evaluate( time );
            }
        }

        /// <summary>
        /// For each stored entry, recomputes the exposed name from the given track, clip and
        /// blender indices, plus the entry's own unchanged ArgIndex, then registers the object
        /// under that name on the director. A null track or clip contributes -1. Entries are
        /// rewritten in place; the list never grows here, because i stays below the count.
        /// </summary>
        public void InitExposedReference( PlayableDirector director
                                        , int blenderIndex
                                        , TimelineTransformBlenderTrack track = null
                                        , TimelineTransformBlenderClip clip = null )
        {
            for( int i = 0; i < ObjectExposedReferenceManager.GetCount(); i++ )
            {
                string                 ObjRefName = null;
                ObjectExposedReferenceManagement.ObjectExposedInfo exposedInfo = ObjectExposedReferenceManager.Get( i );
                int                    trackIndex = -1;
                int                    clipIndex = -1;
                int                    argIndex = -1;
                if( exposedInfo != null )
                {
                    // UpdateMatch overwrites the entry's indices and regenerates Name, so
                    // EventIndex now equals blenderIndex and the reassignment of blenderIndex
                    // below leaves it unchanged.
                    exposedInfo.UpdateMatch( track != null ? track.IndexOnTimeline : -1, clip != null ? clip.IndexOnTrack : -1, blenderIndex );
                    ObjRefName = exposedInfo.Name;
                    trackIndex = exposedInfo.TrackIndex;
                    clipIndex  = exposedInfo.ClipIndex;
                    blenderIndex  = exposedInfo.EventIndex;
                    argIndex   = exposedInfo.ArgIndex;
                }
                
                // Null entries, and entries whose generated name is empty, are skipped and never
                // written to the director.
                if( !string.IsNullOrEmpty(ObjRefName) )
                {
                    // Set also copies the new name into Reference.exposedName, which UpdateMatch
                    // leaves stale. It returns the same entry object and keeps its cached
                    // ResolvedObj.
                    exposedInfo = ObjectExposedReferenceManager.Set( i, ObjRefName, trackIndex, clipIndex, blenderIndex, argIndex, exposedInfo.ResolvedObj );
                    // With no cached object, the reference is resolved from the director under the
                    // new name; otherwise the cached object is written under that name. A null
                    // result clears that name in the director.
                    exposedInfo.Store( director, exposedInfo.ResolvedObj == null );
                }
            }
        }

        /// <summary>
        /// True only when the first key is approximately (0,0) and the last key approximately
        /// (1,1), within Mathf.Approximately's float tolerance; keys in between are not checked and
        /// may leave the 0..1 range.
        /// </summary>
        private bool isCustomCurveNormalised()
        {
            if( !Mathf.Approximately( CustomCurve[0].time, 0.0f ) )
            {
                return false;
            }

            if( !Mathf.Approximately( CustomCurve[0].value, 0.0f ) )
            {
                return false;
            }

            if( !Mathf.Approximately( CustomCurve[CustomCurve.length - 1].time, 1.0f ) )
            {
                return false;
            }

            return Mathf.Approximately( CustomCurve[CustomCurve.length - 1].value, 1.0f );
        }

        //
        // nested types
        //
        [Serializable]
        public class ObjectExposedReferenceManagement
        {
            //
            // Fields
            //
            [SerializeField]
            private List<ObjectExposedInfo> exposedInfoList = new List<ObjectExposedInfo>();
            
            //
            // Constructors
            //
            public ObjectExposedReferenceManagement()
            {
            }

            //
            // Member Functions
            //
            public bool Store( int index, PlayableDirector director, bool store )
            {
                // An index at or past the count finds no entry and returns false rather than
                // growing the list; Set is the only member that adds entries.
                var exposedInfo = index < exposedInfoList.Count ? exposedInfoList[index] : null;
                if( exposedInfo != null )
                {
                    // Returns false when the director is null or the entry has no name; otherwise
                    // it returns true, even when the value was cleared.
                    return exposedInfo.Store( director, store );
                }

                return false;
            }
            
            public ObjectExposedInfo Get( int index )
            {
                return index < exposedInfoList.Count ? exposedInfoList[index] : null;
            }
            
            /// <summary>
            /// Reads only the cached ResolvedObj and consults no director. Returns null when the
            /// index is out of range, nothing is cached, or the object is not a T.
            /// </summary>
            public T GetResolvedObject<T>( int index ) where T : Object
            {
                var exposedInfo = Get( index );
                if( exposedInfo != null )
                {
                    var objToCheck = exposedInfo.ResolvedObj;
                    if( objToCheck != null )
                    {
                        return objToCheck as T;
                    }
                }

                return null;
            }
            
            /// <summary>
            /// Returns the backing list itself, so edits made through it change the stored entries.
            /// </summary>
            public
                List<ObjectExposedInfo>
                Get()
            {
                return exposedInfoList;
            }

            /// <summary>
            /// Writes every identity field of one entry, first growing the list so that index is
            /// valid. obj defaults to null, which drops any cached object.
            /// </summary>
            public
                ObjectExposedInfo
                Set( int index
                   , string name
                   , int trackIndex
                   , int clipIndex
                   , int eventIndex
                   , int argIndex
                   , Object obj = null
                   )
            {
                updateObjectExposedCount( index );

                // The chained assignment keeps Name and the ExposedReference's exposedName
                // identical.
                exposedInfoList[index].Reference.exposedName = exposedInfoList[index].Name = name;
                exposedInfoList[index].TrackIndex            = trackIndex;
                exposedInfoList[index].ClipIndex             = clipIndex;
                exposedInfoList[index].EventIndex            = eventIndex;
                exposedInfoList[index].ArgIndex              = argIndex;
                exposedInfoList[index].ResolvedObj           = obj;

                return exposedInfoList[index];
            }

            public int GetCount()
            {
                return exposedInfoList.Count;
            }

            /// <summary>
            /// Pads the list with new empty entries up to index + 1. Example: with 2 entries and
            /// index 4, amountToAdd is 5 - 2 = 3, which gives entries 0..4. An index below the
            /// count adds nothing.
            /// </summary>
            private void updateObjectExposedCount( int index )
            {
                if( index >= exposedInfoList.Count )
                {
                    int amountToAdd = (index + 1) - exposedInfoList.Count;
                    for( int i = 0; i < amountToAdd; i++ )
                    {
                        exposedInfoList.Add( new ObjectExposedInfo() );
                    }
                }
            }

            /// <summary>
            /// Empties only this list; names already written into a director's reference table are
            /// not removed.
            /// </summary>
            public void Clear()
            {
                exposedInfoList.Clear();
            }

            //
            // nested types
            //
            [Serializable]
            public class ObjectExposedInfo
            {
                //
                // Fields
                //
                public string Name;
                /// <summary>
                /// These indices, together with ArgIndex, are the inputs UpdateMatch uses to build
                /// Name; -1 stands for a missing track or clip.
                /// </summary>
                public int    TrackIndex;
                public int    ClipIndex;
                public int    EventIndex;
                public int    ArgIndex;
                                                                       
                /// <summary>
                /// Reference carries the exposed name used for director lookups, and ResolvedObj
                /// caches the last object resolved or assigned.
                /// </summary>
                public ExposedReference<Object> Reference;
                public Object                   ResolvedObj;
                
                //
                // Constructors
                //
                public
                    ObjectExposedInfo()
                {
                }

                //
                // Member Functions
                //
                public void
                    UpdateMatch( int trackIndex
                               , int clipIndex
                               , int eventIndex
                               )
                {
                    // ArgIndex is kept as is; only the three positional indices are replaced
                    // before the name is regenerated. Reference.exposedName is not updated here.
                    this.TrackIndex = trackIndex;
                    this.ClipIndex  = clipIndex;
                    this.EventIndex = eventIndex;

                    this.Name = TimelineTransformBlenderHelper.GenerateObjectReferenceExposedName( this.TrackIndex
                                                                                          , this.ClipIndex
                                                                                          , this.EventIndex
                                                                                          , this.ArgIndex
                                                                                          );
                }
                
                /// <summary>
                /// Overwrites the cache with whatever Reference.Resolve returns for this director.
                /// </summary>
                public Object Resolve( PlayableDirector director )
                {
                    ResolvedObj = Reference.Resolve( director );
                    return ResolvedObj;
                }
                
                /// <summary>
                /// Requires a director and a non-empty Name on this entry, but looks up the name
                /// argument. Returns true only when the director holds a non-null object under that
                /// name.
                /// </summary>
                public bool
                    ObjIsStored( PlayableDirector director, string name )
                {
                    if( director != null && !(string.IsNullOrEmpty(Name)) )
                    {
                        bool found = false;
                        Object storedObj = director.GetReferenceValue( name, out found );
                        if( found && storedObj != null )
                        {
                            return true;
                        }
                    }

                    return false;
                }
                
                /// <summary>
                /// Pushes this entry into the director's reference table under Name. With resolve
                /// true, the object is first re-read through Reference, and the slot is cleared if
                /// that gives null. With resolve false, the cached ResolvedObj is written.
                /// </summary>
                public bool Store( PlayableDirector director, bool resolve )
                {
                    if( director != null )
                    {
                        if( !(string.IsNullOrEmpty(Name)) )
                        {
                            var objToSet = resolve ? Resolve( director ) : ResolvedObj;
                            if( objToSet == null )
                            {
                                director.ClearReferenceValue( Name );
                            }
                            else
                            {
                                director.SetReferenceValue( Name, objToSet );
                            }

                            // Reports that the table was updated, whether by a set or a clear.
                            return true;
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Per-target record of target component arrays, Support flags, per-property Affected flags
        /// and the values to apply. Reset clears the Affected flags and values but leaves FrameId,
        /// the container, the target arrays, the Support flags and TargetTransform untouched.
        /// </summary>
        public class BlendData
        {
            //
            // Fields
            //
            public long FrameId;
            public TimelineTransformBlenderContainer LinkedToBlenderContainer;
            public Spine.Unity.SkeletonAnimation[] TargetSkeletonAnims;
            public CanvasGroup[]       TargetCanvasGroups;
            public SpriteRenderer[]    TargetSpriteRenderers;
            public CameraEffectsManagement[] TargetCameraEffectsManagers;
            public SmallEntity[]       TargetSmallEntities;
            public AudioObjBase[]      TargetAudioObjects;

            public bool SupportColorOrAlpha;
            public bool SupportRecursion;
            public bool SupportSmallEntities;
            public bool SupportAudioObjects;

            public bool ActivationAffected;
            public bool DisablingAffected;
            public bool PositionAffected;
            public bool RotationAffected;
            public bool ScaleAffected;
            public bool ColorAffected;
            public bool AlphaAffected;
            public bool AudioVolumeAffected;

            //
            // Nested Types
            //
            public enum IsActiveStateEnum
            {
                /// <summary>
                /// Three states, so an unset value stays distinct from an explicit False.
                /// </summary>
                NotSet,
                False,
                True
            }
                                
            public IsActiveStateEnum IsActivated;
            public IsActiveStateEnum IsDisabled;
            public TimelineTransformBlenderHelper.Vector3StartEnd Position;
            public TimelineTransformBlenderHelper.Vector3StartEnd LocalScale;
            public TimelineTransformBlenderHelper.Vector3StartEnd LocalRotationAngles;
            public Color CColor;
            public float ColorLift;
            public float Alpha;
            public float AudioVolume;
            public Transform TargetTransform;
            
            //
            // Constructors
            //
            public
                BlendData( TimelineTransformBlenderContainer blenderContainer
                         , Transform targetTransform
                         )
            {
                // Only the container and transform are set here; the flags, color and scalar
                // fields start at the same defaults that Reset writes.
                LinkedToBlenderContainer = blenderContainer;
                TargetTransform          = targetTransform;
            }

            //
            // Member Functions
            //
            public void Reset()
            {
                ActivationAffected  = false;
                DisablingAffected   = false;
                PositionAffected    = false;
                RotationAffected    = false;
                ScaleAffected       = false;
                ColorAffected       = false;
                AlphaAffected       = false;
                AudioVolumeAffected = false;
                
                IsActivated         = IsActiveStateEnum.NotSet;
                IsDisabled          = IsActiveStateEnum.NotSet;
                // Each vector is zeroed and its three axis toggles switched off; only Position
                // also has its WorldSpace flag cleared.
                Position.Vector.x = Position.Vector.y = Position.Vector.z = 0.0f;
                Position.Xon = Position.Yon = Position.Zon = false;
                Position.WorldSpace = false;
                LocalScale.Vector.x              = LocalScale.Vector.y              = LocalScale.Vector.z              = 0.0f;
                LocalScale.Xon = LocalScale.Yon = LocalScale.Zon = false;
                LocalRotationAngles.Vector.x     = LocalRotationAngles.Vector.y     = LocalRotationAngles.Vector.z     = 0.0f;
                LocalRotationAngles.Xon = LocalRotationAngles.Yon = LocalRotationAngles.Zon = false;
                // new Color() is all zero, alpha included.
                CColor              = new Color();
                ColorLift = 0.0f;
                Alpha               = 0.0f;
                AudioVolume         = 0.0f;
            }
        }
        
        /// <summary>
        /// Position, rotation and scale share this mode type, color and alpha share the next one,
        /// and audio has its own; all three offer the same two options.
        /// </summary>
        public enum TransformOperatingModeEnum
        {
            StartToEnd,
            FixedValue
        }

        public enum AlphaOperatingModeEnum
        {
            StartToEnd,
            FixedValue
        }
        
        public enum AlphaTargetTypeEnum
        {
            CanvasGroup,
            SpriteRenderer
        }

        public enum AudioOperatingModeEnum
        {
            StartToEnd,
            FixedValue
        }

        /// <summary>
        /// Selects the curve used by EvaluateCurrentCurve; only Custom reads a user-editable curve,
        /// and only Custom is validated.
        /// </summary>
        public enum TweenTypeEnum
        {
            Linear,
            Deceleration,
            Harmonic,
            Custom
        }

        //
        // Fields
        //
        private const float k_RightAngleInRads = 1.5707964f;

        /// <summary>
        /// Runtime links filled by Init or by the clip constructor; NonSerialized, so they are not
        /// saved with the settings.
        /// </summary>
        [NonSerialized] public PlayableDirector LinkedToPlayableDirector;
        [NonSerialized] public TimelineTransformBlenderContainer LinkedToBlendersContainer;
        [NonSerialized] public TimelineTransformBlenderTrack LinkedToTrack;
        [NonSerialized] public TimelineTransformBlenderClip LinkedToClip;
        private TimelineTransformBlenderClip clip;
        
        /// <summary>
        /// Serialized list of exposed object references owned by this blender; InitExposedReference
        /// renames these references and registers them again.
        /// </summary>
        public ObjectExposedReferenceManagement ObjectExposedReferenceManager;

        [NonSerialized]
        private        Behaviour targetBehaviour;
        
        /// <summary>
        /// IsEnabled starts true, while each tween...Enable toggle below starts false.
        /// </summary>
        public bool IsEnabled         = true;
        public bool isActivated;
        public bool isDisabled;
        public TimelineTransformBlenderHelper.Vector3StartEnd StartEndPosition;

        public TimelineTransformBlenderHelper.Vector3StartEnd StartEndRotationAngles;

        /// <summary>
        /// Unlike position and rotation, scale gets explicit initial values, with Vector3.one for
        /// both of its first two vectors.
        /// </summary>
        public TimelineTransformBlenderHelper.Vector3StartEnd StartEndScale = new TimelineTransformBlenderHelper.Vector3StartEnd(Vector3.one, Vector3.one, Vector3.zero, false, false, false, false);

        /// <summary>
        /// Color defaults to opaque white at both ends with no lift, and alpha and audio volume
        /// default to 1 at both ends.
        /// </summary>
        public Color                  startColor       = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public Color                  endColor         = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public float                  startColorLift;
        public float                  endColorLift;
        
        public float                  startAlpha       = 1.0f;
        public float                  endAlpha         = 1.0f;

        public float                  startAudioVolume = 1.0f;
        public float                  endAudioVolume   = 1.0f;

        public bool                   tweenActivationEnable;
        public bool                   tweenDisablingEnable;
        public bool                   tweenPositionEnable;
        public bool                   tweenRotationEnable;
        public bool                   tweenScaleEnable;
        public bool                   tweenColorEnable;
        public bool                   tweenAlphaEnable;
        public bool                   tweenAudioEnable;

        public TransformOperatingModeEnum tweenPositionMode;
        public TransformOperatingModeEnum tweenRotationMode;
        public TransformOperatingModeEnum tweenScaleMode;
        public AlphaOperatingModeEnum     tweenColorMode;
        public AlphaOperatingModeEnum     tweenAlphaMode;
        public AudioOperatingModeEnum     tweenAudioMode;
        
        public bool tweenColorAlphaRecursiveTarget;
        /// <summary>
        /// Alpha targets default to CanvasGroup rather than SpriteRenderer.
        /// </summary>
        public AlphaTargetTypeEnum tweenAlphaTargetType = AlphaTargetTypeEnum.CanvasGroup;

        public TweenTypeEnum          tweenType;
        /// <summary>
        /// Only this curve is serialized and user-editable; the three built-in curves below are
        /// private, so their initializers rebuild them.
        /// </summary>
        public AnimationCurve         CustomCurve      = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        private AnimationCurve m_LinearCurve      = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        /// <summary>
        /// Starts at (0,0) with an outgoing slope of k_RightAngleInRads and ends at (1,1) with
        /// slope 0, so progress is fast early and flattens near the end.
        /// </summary>
        private AnimationCurve m_DecelerationCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0, -k_RightAngleInRads, k_RightAngleInRads),
                                                                                       new Keyframe(1, 1, 0                 , 0                  ) 
        } );

        /// <summary>
        /// EaseInOut uses zero slopes at both ends, which gives a symmetric S shape that passes 0.5
        /// at time 0.5.
        /// </summary>
        private AnimationCurve m_HarmonicCurve = AnimationCurve.EaseInOut( 0.0f, 0.0f, 1.0f, 1.0f );
    }
}
