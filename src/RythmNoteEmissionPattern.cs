/*
 * Hands out its child couple groups one at a time, in an order that is either shuffled or kept in
 * hierarchy order. Init collects and links the groups and builds the order, and Begin reshuffles
 * and restarts. Each GetCoupleGroup call returns the next group; when the order runs out, it
 * notifies the sequence and starts over.
 */
using System;
using UnityEngine;

public class RythmNoteEmissionPattern : MonoBehaviour
{

    RythmNoteEmissionCoupleGroup[] coupleGroups;

    [System.NonSerialized]
    CutSceneRythmGame.EmissionManagement.Level.Sequence linkedSequence;
    public bool RandomGroup = true;

    /// <summary>
    /// Position in groupSuccessionArr of the next group to return.
    /// </summary>
    int curGroupSuccessionIndex;
    int[] groupSuccessionArr;

    public void Init()
    {
        coupleGroups = GetComponentsInChildren<RythmNoteEmissionCoupleGroup>(true);

        for (int i = 0; i < coupleGroups.Length; i++)
        {
            coupleGroups[i].Init(this);

        }

        generateSuccession(RandomGroup);
    }

    public void Begin()
    {
        generateSuccession(RandomGroup);
        curGroupSuccessionIndex = 0;
    }

    public RythmNoteEmissionCoupleGroup GetCoupleGroup(CutSceneRythmGame.EmissionManagement.Level.Sequence seq)
    {
        RythmNoteEmissionCoupleGroup group = null;

        // Once the order runs out, the sequence is told and indexing wraps to 0. The index is then
        // advanced, so the next call goes on with the second group of the order.
        if (curGroupSuccessionIndex >= groupSuccessionArr.Length)
        {
            seq.PatternFinished(this);

            curGroupSuccessionIndex = 0;

            group = coupleGroups[groupSuccessionArr[curGroupSuccessionIndex]];
            curGroupSuccessionIndex++;
        }
        else
        {
            group = coupleGroups[groupSuccessionArr[curGroupSuccessionIndex]];
            curGroupSuccessionIndex++;
        }

        return group;
    }

    /// <summary>
    /// The index array is rebuilt as 0..n-1 only when it is missing or the group count has changed;
    /// otherwise a reshuffle starts from the previous order. Without a shuffle, three groups come
    /// out as 0, 1, 2.
    /// </summary>
    void generateSuccession(bool random)
    {
        if (groupSuccessionArr == null || groupSuccessionArr.Length != coupleGroups.Length)
        {
            groupSuccessionArr = new int[coupleGroups.Length];

            for (int i = 0; i < groupSuccessionArr.Length; i++)
            {
                groupSuccessionArr[i] = i;
            }
        }

        if (random)
        {

            // Seeded from Unity's generator, so the shuffle follows Unity's random state.
            System.Random rng = new System.Random(UnityEngine.Random.Range(0, Int32.MaxValue));
            rng.Shuffle(groupSuccessionArr);
        }
    }

}
