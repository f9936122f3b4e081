/*
 * Keeps the list of queued AI sequences and advances them. AddNewSequence creates and queues a
 * sequence, and its actors report finished commands through AIActorCommandCompleted. DoFixedUpdate
 * evaluates each sequence every physics step. A sequence leaves the list when it completes,
 * through SequenceCompleted, or when it is aborted. Init must run first so that AISequence has its
 * static category list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AIManagement
{

    [SerializeField]
    List<AISequence> aiSequences;

    public AIManagement() { }


    public void Init()
    {
        AISequence.Init();
    }
    /// <summary>
    /// The sequence is only queued here. Its creator starts it with Execute, and DoFixedUpdate
    /// advances it once its phase conditions pass.
    /// </summary>
    public AISequence AddNewSequence(AISequence.AiSequenceTypeEnum seqType, Object destinationObj, bool ignoreEntityBounds, Entity.MoveTypeEnum moveType)
    {
        AISequence newSeq = new AISequence(this, seqType, destinationObj, ignoreEntityBounds, moveType);
        aiSequences.Add(newSeq);
        return newSeq;
    }
    public void RemoveDestroyedEntities()
    {
        foreach (AISequence seq in aiSequences)
        {
            seq.RemoveDestroyedEntities();
        }
    }
    public void DoFixedUpdate()
    {
        // Indexed loop, because a sequence that completes inside Evaluate removes itself from this
        // list during the pass; the index then steps back, so the sequence that moves into its
        // slot is still evaluated.
        for (int seqI = 0; seqI < aiSequences.Count; seqI++)
        {
            AISequence seq = aiSequences[seqI];
            // Execute runs only when Evaluate passed and that same pass did not complete the
            // sequence and remove it.
            if (seq.Evaluate() && aiSequences.Contains(seq))
            {
                seq.Execute(null);
            }
            else if (!aiSequences.Contains(seq))
            {
                seqI--;
            }
        }
    }
    public void SequenceCompleted(AISequence seq)
    {
        aiSequences.Remove(seq);
    }

    public void AbortSequence(AISequence.AiActorCategoryEnum curActorType, Entity entity, AISequence exclude = null)
    {
        AISequence seq = GetSequence(curActorType, entity);
        // The exclude sequence, which AISequence.Execute passes as itself, is not aborted here.
        if(exclude == null || seq != exclude)
        {
            AbortSequence(GetSequence(curActorType, entity));
        }
        
    }

    public void AbortSequence(AISequence seq)
    {
        if (seq != null)
        {
            seq.Abort();
            aiSequences.Remove(seq);
        }
    }

    public void AbortSequence(Character ch)
    {
        AISequence seq = Main.Instance.GameManager.AiManager.GetSequence(ch);
        if (seq != null)
        {
            seq.Abort();
            aiSequences.Remove(seq);
        }
    }

    public void AbortAllSequences()
    {
        // The decrement and increment cancel, so i stays 0: each pass aborts and removes the first
        // sequence until the list is empty.
        for (int i = 0; i < aiSequences.Count; i--, i++)
        {
            AISequence seq = aiSequences[i];
            AbortSequence(seq);
        }
    }

    public AISequence GetSequence(AISequence.AiActorCategoryEnum actorType, Entity entity)
    {
        for (int i = 0; i < aiSequences.Count; i++)
        {
            // A null entity never matches, so the result is null; only the first matching sequence
            // is returned when several hold the entity.
            if (entity != null && aiSequences[i].ContainsActor(actorType, entity))
            {
                return aiSequences[i];
            }

        }
        return null;
    }

    public AISequence GetSequence(Entity entity)
    {
        if(entity == null)
        {
            // With no entity given, the first sequence in the list is returned, or null if the
            // list is empty.
            if(aiSequences.Count>0) return aiSequences[0];
        }
        else
        {
            for (int i = 0; i < aiSequences.Count; i++)
            {
                if (entity != null && aiSequences[i].ContainsActor(entity))
                {
                    return aiSequences[i];
                }
            }
        }
        return null;
    }

    public bool IsThereAnySequenceRunning()
    {
        // Any listed sequence counts, whatever its phase.
        if(aiSequences.Count > 0)
        {
            return true;
        }
        return false;
    }
    public AISequence GetSequence(AnchorPoint anchorPoint)
    {
        for (int i = 0; i < aiSequences.Count; i++)
        {
            // Matches the sequence's DestinationObject by reference; a null anchor returns null.
            if ((anchorPoint != null) && (aiSequences[i].DestinationObject == anchorPoint))
            {
                return aiSequences[i];
            }

        }
        return null;
    }
    public AISequence GetSequence(AISequence.AiSequenceTypeEnum seqType)
    {
        for (int i = 0; i < aiSequences.Count; i++)
        {
            if (aiSequences[i].SequenceType == seqType)
            {
                return aiSequences[i];
            }

        }
        return null;
    }


    public void AIActorCommandCompleted(Entity entity, AISequence.AiActorCategoryEnum actorType)
    {
        AISequence seq = GetSequence(actorType, entity);
        if (seq != null)
        {
            // This only sets the actor's completed flag; the sequence moves on at a later
            // DoFixedUpdate, when Evaluate finds its lists complete. An entity with no sequence in
            // that category is ignored.
            seq.ActorCompleted(entity, actorType, true);
        }
    }
}
