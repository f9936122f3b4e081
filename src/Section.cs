/*
 * Groups zones: Init finds all child zones, including inactive ones, and initializes them; DoStart
 * activates the section and its zone container and selects a zone, and GetZone clamps IDs into
 * range.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

public class Section : MonoBehaviour
{
    public Transform    ZonesContainer;
    
    //------
    private Level       linkedLevel;
    private Zone[]      zones;


    private Zone _curZone;
    public Zone CurZone
    {
        get{
            return _curZone;
        }
        // Only deactivates the other zones; the chosen zone is activated by its own DoStart.
        set{
            foreach(var zone in zones)
            {
                if(value != zone) zone.gameObject.SetActive(false);
            }

            _curZone = value;
        }
    }

    //--------
    public void Init(Level level)
    {
        linkedLevel = level;
        zones       = GetComponentsInChildren<Zone>(true);
        foreach(var zone in zones)
        {
            zone.Init(this);
        }
    }

    public List<AnchorPoint> GetAnchorPoints()
    {
        List<AnchorPoint> returnList = new List<AnchorPoint>();

        foreach(var zone in zones)
        {
            returnList.AddRange(zone.AnchorPoints);
        }

        return returnList;
    }

    public void DoStart(int zoneID)
    {
        gameObject.SetActive(true);
        ZonesContainer.gameObject.SetActive(true);
        CurZone = GetZone(zoneID);        
    }

    public Zone GetZone(int zoneID)
    {
        // Example: with 4 zones, ID 9 gives zone 3 and -2 gives zone 0.
        return zones[Mathf.Clamp(zoneID, 0, zones.Length - 1)];
    }
}
