/*
 * Tags a zone child with a plane type that Zone.GetZonePlane matches, and keeps its owning zone.
 */
using UnityEngine;

public class ZonePlane : MonoBehaviour
{
    public enum PlanesTypeEnum
    {
        Generic,
        Characters,
    }
    public PlanesTypeEnum PlaneType;

    //------------
    private Zone linkedZone;
    //------------

    public void Init(Zone zone)
    {
        linkedZone = zone;
    }
}
