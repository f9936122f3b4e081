/*
 * Picks Spine animations for an entity's states, plays them and reports on the one playing.
 * AnimationsConfiguration is given a StateConfig by Init, chooses one AnimEntry from its groups
 * and returns it as an AnimStruct. PlayStateAnim takes an AnimStruct from
 * StateConfig.GetAnimation, and setAnimState plays it on Spine track 0 and records it as current.
 * The getters read that record and give true, -1 or null when nothing is playing. For half a
 * second after each change, Update and LateUpdate keep asking the entity to refresh its super
 * state.
 */
using System;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

public class AnimController : MonoBehaviour
{
    public enum AnimEventsEnum
    {
        AnimClipFinished = 0
    }

    public enum AnimStateMachineGroupEnum
    {
        None,
        AnmGrp_Idle,
        AnmGrp_Move,
        AnmGrp_Run,
        AnmGrp_SlowWalk
    }

    public enum AnimStateMachineEnum
    {
        None,
        Anm_Idle,
        Anm_Move,
        Anm_Run,
        Anm_SlowWalk
    }

    /// <summary>
    /// Result of GetFinalAnimation: the chosen entry, the Group value of the group it came from,
    /// and that group's position in AnimStatesMachineGroups, not the entry's position inside the
    /// group.
    /// </summary>
    public class AnimStruct
    {
        public AnimStateMachineGroup.AnimEntry StateMachine;
        public AnimStateMachineGroupEnum AnimStateMachineGroup;
        public int AnimStateMachineIndex;
    }

    [Serializable]
    public class AnimationsConfiguration
    {
        /// <summary>
        /// Not serialized, so only Init sets it; GetFinalAnimation reads it for the warning and for
        /// the Direct-mode super-state lookup when no super state is passed.
        /// </summary>
        [NonSerialized] private StateConfig linkedStateConfig;

        public bool EvaluateGroupConditions;
        public AnimStateMachineGroup[] AnimStatesMachineGroups;

        public void Init(StateConfig sc)
        {
            linkedStateConfig = sc;

            foreach (AnimStateMachineGroup smg in AnimStatesMachineGroups)
            {
                smg.Init(sc);
            }
        }

        /// <summary>
        /// Only the first group that qualifies is used: with EvaluateGroupConditions false that is
        /// group 0, else the first whose EvaluateCondition returns true. The break after the switch
        /// ends the scan even if that group produced no entry.
        /// </summary>
        public AnimStruct GetFinalAnimation(string newSuperState = null)
        {
            AnimStruct finalAnimStruct = new AnimStruct();

            for (int i = 0; i < AnimStatesMachineGroups.Length; i++)
            {
                if (!EvaluateGroupConditions || AnimStatesMachineGroups[i].EvaluateCondition())
                {
                    int index = 0;

                    switch (AnimStatesMachineGroups[i].AnimSelectionMode)
                    {
                        case AnimStateMachineGroup.AnimSelectionModeEnum.Direct:

                            // Direct mode starts with the first entry, then takes the first entry
                            // whose CustomData equals the super state. Entries A (no CustomData)
                            // and B ("Angry") give B for "Angry" and A for "Calm" or an empty
                            // super state. A group with no entries leaves the struct empty.
                            if (AnimStatesMachineGroups[i].AnimEntries.Length > 0)
                            {
                                finalAnimStruct.StateMachine = AnimStatesMachineGroups[i].AnimEntries[0];

                                string s = newSuperState != null
                                    ? newSuperState
                                    : linkedStateConfig.LinkedStateMachine.ExtraStatesManager.CurSuperState;
                                if (!string.IsNullOrEmpty(s))
                                {
                                    for (index = 0; index < AnimStatesMachineGroups[i].AnimEntries.Length; index++)
                                    {
                                        if (!string.IsNullOrEmpty(AnimStatesMachineGroups[i].AnimEntries[index]
                                                                      .CustomData) &&
                                            AnimStatesMachineGroups[i].AnimEntries[index].CustomData == s)
                                        {
                                            finalAnimStruct.StateMachine =
                                                AnimStatesMachineGroups[i].AnimEntries[index];
                                            break;
                                        }
                                    }
                                }

                                finalAnimStruct.AnimStateMachineGroup = AnimStatesMachineGroups[i].Group;
                                finalAnimStruct.AnimStateMachineIndex = i;
                            }

                            break;

                        case AnimStateMachineGroup.AnimSelectionModeEnum.Random:
                            // The int overload of Random.Range excludes the maximum, so any index
                            // it returns is a valid entry, but the group needs at least one entry.
                            index = UnityEngine.Random.Range(0, AnimStatesMachineGroups[i].AnimEntries.Length);
                            finalAnimStruct.StateMachine = AnimStatesMachineGroups[i].AnimEntries[index];
                            finalAnimStruct.AnimStateMachineGroup = AnimStatesMachineGroups[i].Group;
                            finalAnimStruct.AnimStateMachineIndex = i;
                            break;

                        case AnimStateMachineGroup.AnimSelectionModeEnum.GlobalGroupCycle:
                            index = NumberCycler.Get(AnimStatesMachineGroups[i].Group,
                                AnimStatesMachineGroups[i].AnimEntries.Length);
                            finalAnimStruct.StateMachine = AnimStatesMachineGroups[i].AnimEntries[index];
                            finalAnimStruct.AnimStateMachineGroup = AnimStatesMachineGroups[i].Group;
                            finalAnimStruct.AnimStateMachineIndex = i;
                            break;
                    }

                    break;
                }
            }

            // The fallback runs only with condition evaluation on. It also runs when the chosen
            // group's own Group is None or a Direct group was empty, and it uses the first entry
            // of group 0.
            if (EvaluateGroupConditions && finalAnimStruct.AnimStateMachineGroup == AnimStateMachineGroupEnum.None)
            {
                DEBUG.Log(DEBUG.TypeEnum.WARNING,
                    "WARNING! ( " + linkedStateConfig.LinkedStateMachine.name +
                    " ) Tried to evaluate anim condition for " + linkedStateConfig.StateType +
                    " but didn't get any result. Playing first one by default");

                finalAnimStruct.StateMachine = AnimStatesMachineGroups[0].AnimEntries[0];
                finalAnimStruct.AnimStateMachineGroup = AnimStatesMachineGroups[0].Group;
                finalAnimStruct.AnimStateMachineIndex = 0;
            }

            return finalAnimStruct;
        }
    }

    [Serializable]
    public class AnimStateMachineGroup
    {
        [NonSerialized] private StateConfig linkedStateConfig;
        [NonSerialized] private StateMachineBase linkedStateMachine;

        public enum AnimSelectionModeEnum
        {
            Direct,
            Random,
            GlobalGroupCycle
        }

        public AnimSelectionModeEnum AnimSelectionMode;

        public AnimStateMachineGroupEnum Group;

        public AnimGroupCondition Condition;
        public bool RandomAnimState;

        public AnimEntry[] AnimEntries;

        [Serializable]
        public class AnimGroupCondition
        {
        }

        /// <summary>
        /// AnimName is the Spine animation passed to SetAnimation and Looped is its loop flag.
        /// CustomData is the super-state tag matched in Direct mode. State becomes the controller's
        /// current state, and PlayStateAnim never plays an entry whose State is None.
        /// </summary>
        [Serializable]
        public class AnimEntry
        {
            public AnimStateMachineEnum State;
            [SpineAnimation()] public string AnimName;
            public string CustomData;
            public bool Looped;
        }

        /// <summary>
        /// Caches the config and its state machine, then registers this group with that machine's
        /// entity.
        /// </summary>
        public void Init(StateConfig sc)
        {
            linkedStateConfig = sc;
            linkedStateMachine = sc.LinkedStateMachine;
            linkedStateMachine.LinkedEntity.AddAnimStateMachineGroupToDict(this);
        }

        public bool EvaluateCondition()
        {
            return true;
        }
    }

    private Entity linkedEntity;

    private EventManager eventManager;

    Dictionary<AnimStateMachineGroupEnum, AnimStateMachineGroup> animStateMachineGroupsDict;

    /// <summary>
    /// Only setAnimState writes currentAnimState and currentTrackEntry; the getters treat None or a
    /// null entry as nothing playing.
    /// </summary>
    private AnimStateMachineEnum currentAnimState;
    private AnimStruct currentAnimStruct;
    private TrackEntry currentTrackEntry;

    private float lastAnimChangeTime;

    /// <summary>
    /// The event manager is created only when the entity has a SkeletonAnim, so AddListener and
    /// AnimStateClipFinished need such an entity and an earlier Init.
    /// </summary>
    public void Init(Entity entity)
    {
        linkedEntity = entity;

        if (linkedEntity.SkeletonAnim != null)
        {
            linkedEntity.SkeletonAnim.AnimationName = "<None>";
            eventManager = new EventManager();
        }
    }

    public void AddListener(AnimController.AnimEventsEnum anmEvt, Action<AnimEventsEnum, AnimStateMachineEnum> a)
    {
        eventManager.AddListener<AnimEventsEnum, AnimStateMachineEnum>(
            (int)anmEvt, a);
    }

    public void AnimStateClipFinished(AnimStateMachineEnum anm, AnimatorStateInfo stateInfo,
        AnimatorClipInfo[] animatorClipInfo)
    {
        DEBUG.Log(DEBUG.TypeEnum.Anims, "(<b>" + this.name + "</b>) AnimStateClipFinished: " + anm, linkedEntity, false, null, false);

        eventManager.Broadcast<AnimEventsEnum, AnimStateMachineEnum>((int)AnimEventsEnum.AnimClipFinished, AnimEventsEnum.AnimClipFinished, anm);
    }

    public AnimStateMachineEnum GetCurrentAnimState()
    {
        return this.currentAnimState;
    }

    /// <summary>
    /// With a state and a track entry present, this returns the Spine entry's IsComplete flag.
    /// </summary>
    public bool GetCurrentAnimHasFinished()
    {
        return this.currentAnimState == AnimStateMachineEnum.None || this.currentTrackEntry == null
            ? true
            : this.currentTrackEntry.IsComplete;
    }

    public float GetCurrentAnimCurrentTime()
    {
        return this.currentAnimState == AnimStateMachineEnum.None || this.currentTrackEntry == null
            ? -1
            : this.currentTrackEntry.TrackTime;
    }

    /// <summary>
    /// Returns Spine AnimationTime as a 0 to 1 fraction of the animation's duration; -1 when idle.
    /// </summary>
    public float GetCurrentAnimCurrentNormalizedTime()
    {
        return this.currentAnimState == AnimStateMachineEnum.None || this.currentTrackEntry == null
            ? -1
            : this.currentTrackEntry.AnimationTime / this.currentTrackEntry.Animation.duration;
    }

    public Spine.Animation GetCurrentSpineAnim()
    {
        TrackEntry t = GetCurrentSpineTrackEntry();

        if (t != null && t.Animation != null)
        {
            return t.Animation;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Reads track 0 straight from the AnimationState, so unlike the getters above it ignores
    /// currentAnimState and may return null.
    /// </summary>
    public TrackEntry GetCurrentSpineTrackEntry()
    {
        return linkedEntity.SkeletonAnim.AnimationState.GetCurrent(0);
    }
    
    public void AnimStateEntered(AnimStateMachineEnum e, AnimatorStateInfo stateInfo)
    {
        DEBUG.Log(DEBUG.TypeEnum.Anims, "(<b>" + this.name + "</b>) AnimStateEntered: " + e, linkedEntity, false, null, false);
    }

    public void AnimStateExited(AnimStateMachineEnum e, AnimatorStateInfo stateInfo)
    {
        DEBUG.Log(DEBUG.TypeEnum.Anims, "(<b>" + this.name + "</b>) AnimStateExited: " + e, linkedEntity, false, null, false);
    }

    public bool UpdateCurrentAnimation(string newSuperState)
    {
        return false;
    }

    /// <summary>
    /// For 0.5 s after setAnimState, the entity's super state is refreshed here and again in
    /// LateUpdate, so twice per frame; a change at Time.time 10.0 keeps refreshing until just
    /// before 10.5.
    /// </summary>
    void Update()
    {
        if (Time.time - lastAnimChangeTime < 0.5f)
        {
            linkedEntity.SuperStateRefresh();
        }
    }

    void LateUpdate()
    {
        if (Time.time - lastAnimChangeTime < 0.5f)
        {
            linkedEntity.SuperStateRefresh();
        }
    }

    /// <summary>
    /// A null config, or an entry whose State is None, plays nothing and leaves the current state
    /// as it was.
    /// </summary>
    public void PlayStateAnim(StateConfig sc, float speedFactor = 1f)
    {
        if (sc != null)
        {
            var finalAnimation = sc.GetAnimation();

            if (finalAnimation.StateMachine.State != AnimStateMachineEnum.None)
            {
                this.setAnimState(finalAnimation, 0f, speedFactor);
            }
        }
    }

    private void setAnimState(AnimStruct anmStruct, float startTime = 0.0f, float speedFactor = 1f)
    {
        DEBUG.Log(DEBUG.TypeEnum.Anims, "(<b>" + this.name + "</b>) SetAnimState: " + anmStruct.StateMachine + " AnimGroup: " + anmStruct.AnimStateMachineGroup + " - Speed Factor: " + speedFactor, linkedEntity, false, null, false);
        
        // The state is recorded even without a skeleton, but the track entry, change time and
        // speed change only when a skeleton exists.
        currentAnimState = anmStruct.StateMachine.State;
        currentAnimStruct = anmStruct;

        if (linkedEntity.SkeletonAnim != null)
        {
            // The outgoing track-0 entry gets the same zero AttachmentThreshold as the new one, so
            // both entries follow one attachment rule during any transition.
            TrackEntry oldte = linkedEntity.SkeletonAnim.AnimationState.GetCurrent(0);

            if (oldte != null)
            {
                oldte.AttachmentThreshold = 0;
            }

            currentTrackEntry =
                this.PlayAnim(0, anmStruct.StateMachine.AnimName, false, anmStruct.StateMachine.Looped);
            currentTrackEntry.AttachmentThreshold = 0;
            
            this.lastAnimChangeTime = Time.time;
            // TimeScale is set on the whole AnimationState, so speedFactor affects every track,
            // not only track 0.
            linkedEntity.SkeletonAnim.AnimationState.TimeScale = speedFactor;
        }
    }

    /// <summary>
    /// With enqueue the animation is queued after the track's current entry with no extra delay;
    /// otherwise SetAnimation replaces that entry at once.
    /// </summary>
    public TrackEntry PlayAnim(int trackIndex, string animName, bool enqueue, bool loop)
    {
        TrackEntry te = null;
        
        if (enqueue)
        {
            te = linkedEntity.SkeletonAnim.AnimationState.AddAnimation(trackIndex, animName, loop, 0);
        }
        else
        {
            te = linkedEntity.SkeletonAnim.AnimationState.SetAnimation(trackIndex, animName, loop);
        }
        
        return te;
    }

    public void AddAnimStateMachieGroupToDict(AnimStateMachineGroup animStateMachineGroup)
    {
        if (this.animStateMachineGroupsDict == null)
        {
            this.animStateMachineGroupsDict = new Dictionary<AnimStateMachineGroupEnum, AnimStateMachineGroup>();
        }

        // Dictionary.Add throws on a second group with the same Group value, so each value can be
        // registered only once per controller; the dictionary is created on the first call.
        this.animStateMachineGroupsDict.Add(animStateMachineGroup.Group, animStateMachineGroup);
    }
}
