/*
 * Asset that holds one AudioConfigurationData of music and sound-effect entries.
 */
using UnityEngine;

public class AudioDatabase : ScriptableObject
{
    public AudioConfigurationData ConfigurationsData;
}
