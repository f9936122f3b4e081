/*
 * Component holding a destination Transform and, once its group's Init runs, a reference to that
 * group.
 */
using UnityEngine;

public class RythmNoteEmissionCouple: MonoBehaviour
{
    public Transform Dest;

    public RythmNoteEmissionCoupleGroup LinkedGroup;

    public void Init(RythmNoteEmissionCoupleGroup group)
    {
        LinkedGroup = group;
    }

}
