/*
 * Drives a Character from AI commands on each physics step. SetCommand puts the entity into an
 * idle, move, slow-walk or run state and hands the destination to navSystem. FixedUpdate then
 * calls updateAi, which refreshes navigation and steers the character along navSystem.CurNavDir
 * until the base class reports the destination reached. On arrival it applies any arrival
 * rotation, clears the destination and completes the command. Init must run before any command,
 * since the steering writes to linkedCharacter.
 */
using UnityEngine;

public class AICharacter : AIbase
{

    /// <summary>
    /// The same entity as linkedEntity, cast to Character in Init; it stays null when the entity is
    /// not a Character.
    /// </summary>
    protected Character linkedCharacter;

    /// <summary>
    /// Assigned through SetWalkableArea or directly by derived classes such as AICharacter_Crowd,
    /// which picks random destinations from it.
    /// </summary>
    protected AiWalkableArea walkableArea;

    public AICharacter() { }





    public override void Init(Entity e)
    {
        base.Init(e);
        linkedCharacter = linkedEntity as Character;
    }
    public override void Start()
    {
        base.Start();
    }
    public override void Update()
    {
        base.Update();

    }
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        updateAi();
    }

    public virtual void SetWalkableArea(AiWalkableArea area)
    {
        walkableArea = area;
    }

    public override void SetCommand(AiCommandDefinition.AiCommnadEnum cmd, AISequence.AiActorCategoryEnum actorType, UnityEngine.Object destinationObj, bool ignoreEntityBounds, Entity.MoveTypeEnum moveType)
    {
        // When the object is not an AnchorPoint, the go-to branch below reads it as a Transform
        // instead.
        AnchorPoint anchorDest = destinationObj as AnchorPoint;
        Transform transfDest = destinationObj as Transform;
        base.SetCommand(cmd, actorType, destinationObj, ignoreEntityBounds, moveType);
        switch (cmd)
        {
            case AiCommandDefinition.AiCommnadEnum.AI_Character_Idle:
                {
                    linkedEntity.SetCurState(StateMachineBase.StatesEnum.Character_Idle, false, 1f);
                }
                break;

            case AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination:
                {
                    StateMachineBase.StatesEnum curState = StateMachineBase.StatesEnum.Character_Move;
                    // Walk keeps Character_Move, SlowWalk and Run pick their own states, and any
                    // other value also falls back to Character_Move.
                    switch (moveType)
                    {
                        case Entity.MoveTypeEnum.Walk: break;
                        case Entity.MoveTypeEnum.SlowWalk: curState = StateMachineBase.StatesEnum.Character_SlowWalk; break;
                        case Entity.MoveTypeEnum.Run: curState = StateMachineBase.StatesEnum.Character_Run; break;
                    }
                    linkedEntity.SetCurState(curState , false, 1f);
                    if (anchorDest != null)
                    {
                        // An anchor supplies its main point, its own distance tolerance, and its
                        // main-point direction as the rotation to face on arrival.
                        navSystem.SetParameters(anchorDest.MainPoint.position, anchorDest.MainPointDistanceTolerance, ignoreEntityBounds, anchorDest.GetMainPointDir());
                    }
                    else
                    {
                        // A Transform destination must be reached exactly (tolerance 0) and sets
                        // no arrival rotation.
                        navSystem.SetParameters(transfDest.position, 0f, ignoreEntityBounds, null);
                    }
                }
                break;
        }
    }
    /// <summary>
    /// A go-to from this overload always uses Character_Move with zero tolerance, does not ignore
    /// entity bounds, and sets no arrival rotation.
    /// </summary>
    public override void SetCommand(AiCommandDefinition.AiCommnadEnum cmd, Vector3 destPosition, bool running)
    {
        base.SetCommand(cmd);
        switch (cmd)
        {
            case AiCommandDefinition.AiCommnadEnum.AI_Character_Idle:
                {
                    linkedEntity.SetCurState(StateMachineBase.StatesEnum.Character_Idle, false, 1f);
                }
                break;

            case AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination:
                {
                    linkedEntity.SetCurState(StateMachineBase.StatesEnum.Character_Move, false, 1f);
                    navSystem.SetParameters(destPosition, 0f, false, null);
                }
                break;
        }
    }

    protected override void updateAi()
    {
        base.updateAi();
            

        if (CurCommand != null)
        {
            // An empty command does nothing, so the navigation is not updated either.
            if (CurCommand.Command == AiCommandDefinition.AiCommnadEnum.AI_Empty) return;

            navSystem.UpdateNav();  //correct command, calculate the nav from character position
            calculateDistanceAndDeltaVectorFromTarget();

            switch (CurCommand.Command)
            {
                case AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination:
                    {
                        linkedEntity.MoveType = CurCommand.MoveType;
                        if (!hasEntityReachedDest())
                        {
                            travelToDestination();
                        }
                        else
                        {
                            if (navSystem.DestinationRotation != null)
                            {
                                linkedEntity.SetWantedRotation(navSystem.DestinationRotation.Value, false);
                            }
                            if (navSystem.IgnoreEntityBounds)
                            {
                                // With bounds ignored, the character is snapped to the
                                // destination's x and keeps its current y.
                                linkedCharacter.SetPosition(new Vector2(navSystem.DestinationPos.Value.x,linkedCharacter.transform.position.y),true,false);
                            }
                            // Clearing the destination makes later UpdateNav calls do nothing
                            // until a new destination is set.
                            navSystem.SetParameters(null, 0f, false, null);
                            commandCompleted();
                        }
                    }
                    break;
            }
        }
    }
    protected override void travelToDestination()
    {
        base.travelToDestination();
        // The normalized horizontal direction from NavigationSystem becomes the character's wanted
        // direction.
        linkedCharacter.DirectControlWantedDir = navSystem.CurNavDir;
    }

    public override void Abort()
    {
        base.Abort();
    }
}
