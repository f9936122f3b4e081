/*
 * Coordinates a group of entities, kept in actor lists keyed by AiActorCategoryEnum, through the
 * phases of one AI sequence. Execute first has the manager abort other sequences holding the same
 * actors, then, at phase 0 of a GoToDestination sequence, sends every A actor a go-to command for
 * DestinationObject. Actors report back through ActorCompleted. Evaluate, called by the manager
 * each physics step, advances the phase once every listed actor of each category is completed.
 * Since every sequence type counts one phase, the first passing Evaluate completes the sequence,
 * fires the completion listeners once and removes it from the manager. Abort instead stops the
 * actors and drops the listeners without firing them.
 */
using System.Collections.Generic;
using UnityEngine;
using static GameManagement;
using static AIbase;



[System.Serializable]
public class AISequence
{
    public enum AiSequenceEventEnum
    {
        Completed
    }
    public EventManager eventManager;



    public enum AiSequenceTypeEnum
    {
        None,
        GoToDestination
    }

    [SerializeField]
    AiSequenceTypeEnum currentSequenceType;
    public AiSequenceTypeEnum SequenceType { get { return currentSequenceType; } }



    public enum AiActorCategoryEnum
    {
        None,
        A,
        B,
    }
    /// <summary>
    /// Actors are compared by reference, so AddActor checks the list by entity before adding one.
    /// </summary>
    public class Actor
    {
        public Entity Entity;

        bool _completed;
        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                _completed = value;
            }
        }


        public Actor(Entity entity)
        {
            this.Entity = entity;
            if (entity == null)
            {
                DEBUG.Log(DEBUG.TypeEnum.ERROR, "Trying to assign an AI command to a null Entity");
            }
        }


    }


    /// <summary>
    /// Actor lists per category; a category gets its list the first time AddActor is called for it,
    /// even with a null entity.
    /// </summary>
    private Dictionary<AiActorCategoryEnum, List<Actor>> actorsDict;

    public Object DestinationObject;
    public bool IgnoreEntityBounds;
    public Entity.MoveTypeEnum MoveType;

    /// <summary>
    /// Filled once by the static Init from Helpers.EnumGetIterator&lt;AiActorCategoryEnum&gt;() and
    /// shared by every sequence.
    /// </summary>
    static List<AiActorCategoryEnum> catEnumList;

    [SerializeField]
    int _curPhaseIndex;
    /// <summary>
    /// Once true, Evaluate stops rechecking the A list until nextPhase clears the flag;
    /// PhaseConditionSet can also set it directly.
    /// </summary>
    [SerializeField]
    bool curPhaseConditions_A;  /// refers to actor list A
    [SerializeField]
    bool curPhaseConditions_B; /// refers to actor list B

    bool _isCompleted;

    [System.NonSerialized]
    AIManagement linkedAiManager;

    public AISequence(AIManagement aiManager, AiSequenceTypeEnum sequenceType, Object destinationObj, bool ignoreEntityBounds, Entity.MoveTypeEnum moveType)
    {
        linkedAiManager = aiManager;
        actorsDict = new Dictionary<AiActorCategoryEnum, List<Actor>>();
        eventManager = new EventManager();
        currentSequenceType = sequenceType;
        DestinationObject = destinationObj;
        IgnoreEntityBounds = ignoreEntityBounds;
        MoveType = moveType;
    }

    public static void Init()
    {
        catEnumList = Helpers.EnumGetIterator<AiActorCategoryEnum>();
    }

    public void Abort()
    {

        foreach (KeyValuePair<AiActorCategoryEnum, List<Actor>> pairs in actorsDict)
        {
            foreach (Actor actor in pairs.Value)
            {
                actor.Entity.AiCommandAbort();
            }
        }
        // Listeners are dropped without being invoked, so an aborted sequence never reports
        // completion; removing it from the manager's list is left to AIManagement.AbortSequence.
        eventHandlerSequenceCompleted = null;

    }

    /// <summary>
    /// Completion listeners; the IsCompleted setter invokes them with this sequence as sender and
    /// then clears them.
    /// </summary>
    System.EventHandler<EnventArgs_TargetObject> eventHandlerSequenceCompleted;
    public void AddListener_SequenceCompleted(System.EventHandler<EnventArgs_TargetObject> callback)    // for now args are null
    {
        eventHandlerSequenceCompleted += callback;
    }
    public void RemoveListener_SequenceCompleted(System.EventHandler<EnventArgs_TargetObject> callback)
    {
        eventHandlerSequenceCompleted -= callback;
    }



    public void AddActor(AiActorCategoryEnum actorCategory, Entity entity)
    {
        if (!actorsDict.ContainsKey(actorCategory))
        {
            actorsDict.Add(actorCategory, new List<Actor>());
        }
        // An Actor is built even for a null entity, which logs an error, but only a non-null
        // entity not already in that category is added.
        Actor newActor = new Actor(entity);
        if (newActor.Entity != null && !ContainsActor(actorCategory, entity))
        {
            actorsDict[actorCategory].Add(newActor);
        }
    }

    public Actor GetActor(AiActorCategoryEnum actorCategory, Entity entity)
    {
        if (actorsDict.ContainsKey(actorCategory))
        {
            for (int i = 0; i < actorsDict[actorCategory].Count; i++)
            {
                // Entities are compared with ==, and AddActor keeps each entity at most once per
                // category, so the first match is the only one.
                if (actorsDict[actorCategory][i].Entity == entity)
                {
                    return actorsDict[actorCategory][i];
                }
            }
        }
        return null;
    }

    public bool ContainsActor(AiActorCategoryEnum actorCategory, Entity entity)
    {
        if (actorsDict.ContainsKey(actorCategory))
        {
            if (actorsDict[actorCategory] != null)
            {
                for (int i = 0; i < actorsDict[actorCategory].Count; i++)
                {
                    if (actorsDict[actorCategory][i].Entity == entity)
                    {
                        return true;
                    }
                }
            }

        }
        return false;
    }

    /// <summary>
    /// Searches every category; true if the entity is in any of them.
    /// </summary>
    public bool ContainsActor(Entity entity)
    {
        foreach (KeyValuePair<AiActorCategoryEnum, List<Actor>> pair in actorsDict)
        {
            for (int i = 0; i < pair.Value.Count; i++)
            {
                if (pair.Value[i].Entity == entity)
                {
                    return true;
                }
            }

        }
        return false;
    }



    public bool Evaluate()
    {
        bool canGo_A = true;
        bool canGo_B = true;
        if (curPhaseConditions_A == false)
        {
            // The A list is read without a key check, so a sequence needs at least one AddActor
            // call for category A before it is evaluated; a missing B list counts as satisfied.
            for (int i = 0; i < actorsDict[AiActorCategoryEnum.A].Count; i++)
            {
                if (actorsDict[AiActorCategoryEnum.A][i].Completed == false)
                {
                    canGo_A = false;
                    break;
                }
            }
        }
        if (curPhaseConditions_B == false && actorsDict.ContainsKey(AiActorCategoryEnum.B))
        {
            for (int i = 0; i < actorsDict[AiActorCategoryEnum.B].Count; i++)
            {
                if (actorsDict[AiActorCategoryEnum.B][i].Completed == false)
                {
                    canGo_B = false;
                    break;
                }
            }
        }
        // Suppose A actor X is completed and Y is not: canGo_A is false and Evaluate returns
        // false. Once Y reports completion, both flags are true and the phase advances.
        curPhaseConditions_A = canGo_A;
        curPhaseConditions_B = canGo_B;

        if (curPhaseConditions_A && curPhaseConditions_B)
        {
            nextPhase();
            return true;
        }
        return false;
    }

    public void Execute(System.EventHandler<EnventArgs_TargetObject> completionCallback)
    {
        foreach (KeyValuePair<AiActorCategoryEnum, List<Actor>> pair in actorsDict)
        {
            foreach (Actor actor in pair.Value)
            {
                // The manager aborts and removes the first sequence holding this actor under the
                // same category, unless that sequence is this one.
                linkedAiManager.AbortSequence(pair.Key, actor.Entity, this);   //first abort any sequence in which is present this character
            }
        }
        // Adding a null callback adds nothing; a real one fires when the sequence completes.
        AddListener_SequenceCompleted(completionCallback);
        switch (currentSequenceType)
        {
            case AiSequenceTypeEnum.GoToDestination:
                switch (_curPhaseIndex)
                {
                    // Phase 0 is started by the sequence's creator. DoFixedUpdate runs Execute
                    // only after nextPhase, for the phases that follow.
                    case 0:
                        // Every A actor gets the same destination, bounds flag and move type; B
                        // actors get no command in this phase.
                        for (int i = 0; i < actorsDict[AiActorCategoryEnum.A].Count; i++)
                        {
                            actorsDict[AiActorCategoryEnum.A][i].Entity.SetAiCommand(AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination, AiActorCategoryEnum.A, DestinationObject, IgnoreEntityBounds, MoveType);
                        }
                        break;
                }
                break;



        }
    }

    public void RemoveDestroyedEntities()
    {
        foreach (KeyValuePair<AiActorCategoryEnum, List<Actor>> pair in actorsDict)
        {
            List<Actor> actors = pair.Value;
            for (int i = 0; i < actors.Count; i++)
            {
                if (actors[i].Entity == null)
                {
                    // The index steps back after RemoveAt, so the actor shifted into this slot is
                    // checked too.
                    actors.RemoveAt(i);
                    Debug.Log("AIRemoved Actor: " + i);
                    i--;
                }
            }
        }
    }
    public void ActorCompleted(Entity entity, AiActorCategoryEnum actorType, bool status)
    {
        Actor actor = GetActor(actorType, entity);
        // This flag is what Evaluate checks for the actor's category.
        actor.Completed = status;
        DEBUG.Log(DEBUG.TypeEnum.AI, "AiSequence (" + currentSequenceType + ") Actor : " + actorType + " ( " + entity.name + " )  is completed = " + status + "  on phase: " + CurPhaseIndex + " set to: " + status);
    }
    public void PhaseConditionSet(AiActorCategoryEnum actorType, bool status)
    {
        switch (actorType)
        {
            // Setting a flag to true lets that category pass Evaluate without checking its actors.
            case AiActorCategoryEnum.A: curPhaseConditions_A = status; break;
            case AiActorCategoryEnum.B: curPhaseConditions_B = status; break;
        }
        DEBUG.Log(DEBUG.TypeEnum.AI, "AiSequence (" + currentSequenceType + ") Condition: " + actorType + " on phase: " + CurPhaseIndex + " set to: " + status);
    }
    public void PhaseConditionSet(bool status)
    {
        curPhaseConditions_A = status;
        curPhaseConditions_B = status;
        DEBUG.Log(DEBUG.TypeEnum.AI, "AiSequence (" + currentSequenceType + ") Condition: AB  on phase: " + CurPhaseIndex + " set to: " + status);
    }
    void nextPhase()
    {
        DEBUG.Log(DEBUG.TypeEnum.AI, "AiSequence (" + currentSequenceType + ") phase: " + _curPhaseIndex + " completed!");
        _curPhaseIndex++;
        curPhaseConditions_A = false;
        curPhaseConditions_B = false;


        // Every sequence type counts one phase, so the first nextPhase, from index 0 to 1,
        // completes the sequence.
        int seqTotalPhases = 1;
        switch (currentSequenceType)
        {
            case AiSequenceTypeEnum.None:
            case AiSequenceTypeEnum.GoToDestination:
                break;
        }

        if (CurPhaseIndex >= seqTotalPhases)
        {
            IsCompleted = true;
        }

    }


    public int CurPhaseIndex { get { return _curPhaseIndex; } }

    public bool IsCompleted
    {
        get
        {
            return _isCompleted;
        }
        private set
        {
            // Setting the flag to true fires the listeners once, clears them, and removes the
            // sequence from the manager.
            _isCompleted = value;
            if (value == true)
            {
                eventHandlerSequenceCompleted?.Invoke(this, null);
                eventHandlerSequenceCompleted = null;
                linkedAiManager.SequenceCompleted(this);
            }
        }
    }

    public bool IsInterruptableBy(AiSequenceTypeEnum bySeqType, bool byDirectControl)
    {
        // Both defined sequence types answer true whatever the arguments; only a value outside the
        // enum gives false.
        switch (currentSequenceType)
        {
            case AiSequenceTypeEnum.None:
                return true;

            case AiSequenceTypeEnum.GoToDestination:
                AnchorPoint anchor = DestinationObject as AnchorPoint;
                if (anchor != null)
                {

                }
                return true;
        }
        return false;
    }











}
