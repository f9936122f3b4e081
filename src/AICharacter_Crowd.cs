/*
 * Makes a crowd character wander: on a randomized timer it either idles or walks to a random point
 * of the walkable area that its zone returns for CurrentWalkableAreaIndex. The timer starts at
 * zero, so the first AI step picks an action at once.
 */
using UnityEngine;

public class AICharacter_Crowd : AICharacter
{
    public int CurrentWalkableAreaIndex;
    public float OnEnabled_MoveImmediatelyForTime;
    public float RandomActionDelayMin = 2f;
    public float RandomActionDelayRnd = 2f;
    float nextRandomActionTime;
    float randomActionLastTime;

    public AICharacter_Crowd() { }


    public override void Init(Entity e)
    {
        base.Init(e);
        // This replaces any area given earlier through SetWalkableArea.
        walkableArea = linkedCharacter.LinkedToZone.GetWalkableArea(CurrentWalkableAreaIndex);
    }
    public override void Start()
    {
        base.Start();
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        
    }
    public override void Update()
    {
        base.Update();

    }

    public override void SetCommand(AiCommandDefinition.AiCommnadEnum cmd, AISequence.AiActorCategoryEnum actorType, UnityEngine.Object destinationObj, bool ignoreEntityBounds, Entity.MoveTypeEnum moveType = Entity.MoveTypeEnum.Walk)
    {
        base.SetCommand(cmd, actorType, destinationObj, ignoreEntityBounds, moveType);
    }

    protected override void updateAi()
    {
        base.updateAi();

        if(Time.time>= nextRandomActionTime)
        {
            // For OnEnabled_MoveImmediatelyForTime seconds after enabling, every pick is a walk;
            // with no area, the coin toss below is used instead.
            if(walkableArea != null && Time.time - enabledAtTime < OnEnabled_MoveImmediatelyForTime)
            {
                SetCommand(AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination, walkableArea.GetRandomPoint(), false);
            }
            else
            {
                // A fair coin: idle, or walk if an area exists; with no area, a walk result issues
                // no new command.
                if (Random.value < 0.5f)
                {
                    SetCommand(AiCommandDefinition.AiCommnadEnum.AI_Character_Idle);
                }
                else if (walkableArea != null)
                {
                    SetCommand(AiCommandDefinition.AiCommnadEnum.AI_Character_GotoDestination, walkableArea.GetRandomPoint(), false);
                }
            }

            randomActionLastTime = Time.time;
            // With the defaults, the next pick comes 2 to 4 seconds later: 2 + Random.value × 2,
            // so 2 + 0.5 × 2 = 3.
            nextRandomActionTime = Time.time + RandomActionDelayMin + Random.value * RandomActionDelayRnd;
        }
    }
    public override void Abort()
    {
        base.Abort();
    }
}
