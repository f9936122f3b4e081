/*
 * Serializable data listing named music and sound-effect clips, where each sound effect also
 * carries an instance count and 3D audio settings.
 */
using System;
using UnityEngine;

[System.Serializable]
public class AudioConfigurationData
{
    [System.Serializable]
    public class AudioBaseConfiguration
    {
        public string Name;
        public AudioClip Clip;
    }

    [Serializable]
    public class CMusic : AudioBaseConfiguration
    {

    }

    [Serializable]
    public class CSoundEffects : AudioBaseConfiguration
    {
        public int NumberOfInstances = 1;
        /// <summary>
        /// Range keeps the inspector value between 0 and 1.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float SpatialBlend = 1.0f;
        public float Min3Ddistance = 2.0f;
        public float Max3Ddistance = 3.0f;
        public AudioRolloffMode VolumeRolloff = AudioRolloffMode.Linear;
        public float Spread3D = 120.0f;

    }

    public CSoundEffects[] SoundEffects;
    public CMusic[] Musics;

}
