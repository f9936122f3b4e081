/*
 * Holds an entity's navigation target and turns it into a horizontal direction. SetParameters
 * stores the destination, tolerance, bounds flag and optional arrival rotation. Setting the
 * destination recomputes the delta to the target and the normalized CurNavDir at once, and
 * UpdateNav repeats this on each AI step while a destination exists.
 */
using UnityEngine;
using System;
using static GameManagement;


 
public class NavigationSystem : MonoBehaviour
{
    Entity linkedEntity;

    Vector2? _destinationPos;
    Vector2? _destinationDir;
    [NonSerialized]
    public float DistanceTolerance;
    [NonSerialized]
    public bool IgnoreEntityBounds;

    public Vector2 CurNavDir;
    public Vector2 DeltaVectorToTargetXY;
    float destinationAssignmentTime;
    public NavigationSystem()
    {

    }
    public void Init(Entity e)
    {
        linkedEntity = e;
    }
    public void SetParameters(Vector3? destinationPos, float distanceTolerance, bool ignoreEntityBounds, Vector2? destRot)
    {
        // The Vector3 is converted to Vector2, so its z is dropped.
        DestinationPos = destinationPos == null ? null : (Vector2?)destinationPos;
        DestinationRotation = destRot;
        DistanceTolerance = distanceTolerance;
        IgnoreEntityBounds = ignoreEntityBounds;
    }

    /// <summary>
    /// Pathfinding position
    /// </summary>
    public Vector2? DestinationPos
    {
        get
        {
            return _destinationPos;
        }
        private set
        {
            destinationAssignmentTime = Time.time;
            // The log reads linkedEntity's name, so Init must run before a destination changes.
            if (value != _destinationPos)
            {
                DEBUG.Log(DEBUG.TypeEnum.AI, "(<b>" + linkedEntity.name + "</b>) AiNavigation set Destination: " + value + "  curTime: " + destinationAssignmentTime, linkedEntity);
            }
            _destinationPos = value;
            UpdateNav();
        }
    }
    /// <summary>
    /// Final local direction at arrival (if needed)
    /// </summary>
    public Vector2? DestinationRotation
    {
        get
        {
            return _destinationDir;
        }
        private set
        {
            _destinationDir = value;
        }
    }

    public void UpdateNav()
    {
        if (DestinationPos != null)
        {
            DeltaVectorToTargetXY = _destinationPos.Value - transform.position.ToVector2();
            // Only the horizontal offset is kept: destination (5, 2) from position (2, 7) gives
            // (3, 0).
            DeltaVectorToTargetXY.y = 0;
            calculateAndUpdatePath();
        }
    }



    void calculateAndUpdatePath()
    {
        if (!DestinationPos.HasValue)
        {
            return;
        }
        // Normalizing the horizontal delta gives (1, 0) or (-1, 0), or zero once the target x is
        // reached.
        CurNavDir = DeltaVectorToTargetXY.normalized;

    }



}
