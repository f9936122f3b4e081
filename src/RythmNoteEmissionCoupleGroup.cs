/*
 * Collects every RythmNoteEmissionCouple below it, inactive ones included, when its pattern calls
 * Init, and links each one back to this group. GetCouples returns that array, which stays null
 * until Init.
 */
using System;
using UnityEngine;

public class RythmNoteEmissionCoupleGroup : MonoBehaviour
{
    [System.NonSerialized]
    RythmNoteEmissionCouple[] couples;

    RythmNoteEmissionPattern linkedPattern;

    public void Init(RythmNoteEmissionPattern rythmNoteEmissionPattern)
    {
        linkedPattern = rythmNoteEmissionPattern;

        couples = GetComponentsInChildren<RythmNoteEmissionCouple>(true);

        foreach (RythmNoteEmissionCouple noteEmissionCouple in couples)
        {
            noteEmissionCouple.Init(this);
        }


    }

    public RythmNoteEmissionCouple[] GetCouples()
    {
        return couples;
    }

}
