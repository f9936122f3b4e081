/*
 * Serializable holder of a blender array, the director it works against, and a mode saying whether
 * a Timeline clip, manual use or nothing drives it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Dalsato.TimelineTransformBlender
{
    [Serializable]
    public class TimelineTransformBlenderContainer
    {
        //
        // Constructors
        //
        public TimelineTransformBlenderContainer()
        {
        }

        //
        // Nested Types
        //
        public enum OperatingOnEnum
        {
            None,
            TimelineClip,
            Manual
        }
        
        //
        // Fields
        //
        public TimelineTransformBlender[] Blenders;
        
        public UnityEngine.Playables.PlayableDirector LinkedDirector;

        public OperatingOnEnum OperateMode;

        //
        // Member Functions
        //
        public 
            void Init( Dictionary<Transform, TimelineTransformBlender.BlendData> transformBlendDataDict )
        {
            // Fills the transform-to-BlendData dictionary before the blenders are set up. Each
            // blender then gets its array index but no track or clip, so its exposed names are
            // built with -1 for both.
            TimelineTransformBlenderHelper.InitTransformBlenderObjectsDictionary( this, transformBlendDataDict, true );

            for( int i = 0; i < Blenders.Length; i++ )
            {
                Blenders[i].Init( this, LinkedDirector, i, null, null );
            }
        }
    }
}
