/*
 * Starts and stops a set of particle and sound effects for an entity, driven either by
 * state-machine events or by a time window in an animation. Init caches the optional Spine
 * animation, subscribes to state events when the trigger is StateEnter, and initialises each
 * EffectExecutor. AnimTimeRange effects are checked in DoUpdate, which a caller must run
 * repeatedly. fx_execute and fx_stop run every executor and keep lastStateAnimExecutionNormTime,
 * which is -1 while the effect is stopped.
 */
using System;
using Spine;
using Spine.Unity;
using UnityEngine;

[Serializable]
public class EventEffectConfiguration
{
    [NonSerialized] private Entity linkedEntity;

    [NonSerialized] private EffectsManagement linkedEffectsManager;

    public float AnimTimeStart;
    public float AnimTimeEnd;

    public bool StopOnStateChange = true;

    public EffectTriggerTypeEnum EffectTriggerType;
    public StateMachineBase.StatesEnum State;

    [SpineAnimation()] public string SpineAnim;
    /// <summary>
    /// Resolved once in Init. When set, timing uses this animation's duration and the track-0
    /// TrackTime instead of the controller's getters.
    /// </summary>
    private Spine.Animation cachedSpineAnim;

    public AnimController.AnimStateMachineEnum Anim;

    [HideInInspector] public string SpineEventName;

    public EffectExecutor[] EffectExecutions;

    /// <summary>
    /// DoUpdate compares the integer part of this value to decide whether a new loop began; a state
    /// change and Init also set it to -1.
    /// </summary>
    private float lastStateAnimExecutionNormTime = -1;
    private int index;

    public void Init(Entity entity, EffectsManagement fxManager, int index)
    {
        this.linkedEntity = entity;
        this.linkedEffectsManager = fxManager;
        this.index = index;

        // An unknown name leaves the cache null, so timing falls back to the controller's
        // animation state.
        this.cachedSpineAnim = !string.IsNullOrEmpty(SpineAnim)
            ? entity.SkeletonAnim.Skeleton.Data.FindAnimation(SpineAnim)
            : null;

        switch (EffectTriggerType)
        {
            case EffectTriggerTypeEnum.StateEnter:
                this.linkedEntity.AddStateMachineListener(StateMachineBase.StateEventsEnum.StateEntered,
                    this.onStateMachineEntered);
                this.linkedEntity.AddStateMachineListener(StateMachineBase.StateEventsEnum.StateExited,
                    this.onStateMachineExited);
                this.linkedEntity.AddStateMachineListener(StateMachineBase.StateEventsEnum.StateChanged,
                    this.onStateMachineChanged);
                break;

            default:
                break;
        }

        foreach (EffectExecutor effectExecution in this.EffectExecutions)
        {
            effectExecution.Init(linkedEntity);
        }

        lastStateAnimExecutionNormTime = -1;
    }

    public void DoReset()
    {
        foreach (EffectExecutor effectExecution in EffectExecutions)
        {
            effectExecution.Stop();
        }
    }

    private void onStateMachineEntered(StateMachineBase.StateEventsEnum stEvt, StateMachineBase.StatesEnum st,
        float allowedDuration)
    {
        if (st == State)
        {
            if (EffectTriggerType == EffectTriggerTypeEnum.StateEnter)
            {
                // Entity activity is checked only when Anim is None; when Anim is set, a matching
                // current animation state is enough on its own.
                if ((linkedEntity.gameObject.activeInHierarchy &&
                     Anim == AnimController.AnimStateMachineEnum.None) ||
                    linkedEntity.GetCurrentAnimState() == Anim)
                {
                    fx_execute();
                }
            }
        }
    }

    private void onStateMachineExited(StateMachineBase.StateEventsEnum stEvt, StateMachineBase.StatesEnum st,
        float allowedDuration)
    {
        if (st == State)
        {
            if (StopOnStateChange && EffectTriggerType == EffectTriggerTypeEnum.StateEnter)
            {
                fx_stop();
            }
        }
    }

    private void onStateMachineChanged(StateMachineBase.StateEventsEnum stEvt, StateMachineBase.StatesEnum st,
        float allowedDuration)
    {
        // Resetting to -1 re-arms DoUpdate's newLoop check, so an AnimTimeRange effect can fire
        // again after any state change.
        lastStateAnimExecutionNormTime = -1;
    }

    private void onSpineStartAnimState(TrackEntry trackEntry)
    {
        if (SpineAnim == trackEntry.Animation.Name)
        {
            Debug.Log("START: " + trackEntry.Animation.Name);
            fx_execute();
        }
    }

    private void onSpineEndAnimState(TrackEntry trackEntry)
    {
        if (SpineAnim == trackEntry.Animation.Name)
        {
            Debug.Log("END: " + trackEntry.Animation.Name);
            fx_stop();
        }
    }

    private void onSpineEvent(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == SpineEventName)
        {
            fx_execute();
        }
    }

    private void fx_execute()
    {
        DEBUG.Log(DEBUG.TypeEnum.Effects, "(" + linkedEntity.name + ") Effect Executed [" + this.index + "] - Config: { " + EffectTriggerType + " - " + this.State + " - " + this.Anim + " }", linkedEntity, false, linkedEntity, false);

        // With a cached Spine animation the time wraps by its duration: TrackTime 5.0 on a 2 s
        // animation gives 1.0 / 2 = 0.5.
        lastStateAnimExecutionNormTime = cachedSpineAnim == null
            ? linkedEntity.GetCurrentAnimCurrentNormalizedTime()
            : (linkedEntity.SkeletonAnim.AnimationState.GetCurrent(0).TrackTime % cachedSpineAnim.duration) /
              cachedSpineAnim.duration;

        for (int i = 0; i < EffectExecutions.Length; i++)
        {
            EffectExecutions[i].Execute();
        }
    }

    private void fx_stop()
    {
        DEBUG.Log(DEBUG.TypeEnum.Effects, "(" + linkedEntity.name + ") Effect Stopped [" + this.index + "] - Config: { " + EffectTriggerType + " - " + this.State + " - " + this.Anim + " }", linkedEntity, false, linkedEntity, false);

        lastStateAnimExecutionNormTime = -1;

        for (int i = 0; i < EffectExecutions.Length; i++)
        {
            EffectExecutions[i].Stop();
        }
    }

    public void ApplyGameSpeed(float speed)
    {
        for (int i = 0; i < EffectExecutions.Length; i++)
        {
            EffectExecutions[i].ApplyGameSpeed(speed);
        }
    }

    public void DoUpdate()
    {
        switch (EffectTriggerType)
        {
            case EffectTriggerTypeEnum.StateEnter:
                break;

            case EffectTriggerTypeEnum.AnimTimeRange:

                // Runs only while the configured animation is current. Without a Spine animation,
                // Anim None matches any state. With one, it must be the animation on track 0 and
                // have a positive duration, so the modulo below never uses zero.
                if ((cachedSpineAnim == null &&
                     (Anim == AnimController.AnimStateMachineEnum.None ||
                      linkedEntity.GetCurrentAnimState() == Anim)) ||
                    (cachedSpineAnim != null && cachedSpineAnim.duration > 0 &&
                     cachedSpineAnim == linkedEntity.GetCurrentSpineAnim()))
                {
                    float curTime = cachedSpineAnim == null
                        ? linkedEntity.GetCurrentAnimCurrentTime()
                        : linkedEntity.SkeletonAnim.AnimationState.GetCurrent(0).TrackTime;

                    float normalizedTime = cachedSpineAnim == null ? linkedEntity.GetCurrentAnimCurrentNormalizedTime() :
                        (linkedEntity.SkeletonAnim.AnimationState.GetCurrent(0).TrackTime % cachedSpineAnim.duration) /
                        cachedSpineAnim.duration;

                    // On the Spine path the normalised time stays in [0, 1), so its int is 0 and
                    // newLoop is true only while the recorded time is -1.
                    bool newLoop = (int)normalizedTime != (int)lastStateAnimExecutionNormTime;

                    // The stop check runs first. With AnimTimeStart 0.2 and AnimTimeEnd 0.6, the
                    // effect starts on the first frame in [0.2, 0.6) and stops at 0.6. It starts
                    // again only when the next loop re-enters the window. A set State the entity
                    // has left also stops it.
                    if (lastStateAnimExecutionNormTime > -1)
                    {
                        if ((normalizedTime >= AnimTimeEnd || newLoop ||
                             (State != StateMachineBase.StatesEnum.None && linkedEntity.CurState != State)))
                        {
                            fx_stop();
                        }
                    }

                    // Starting needs the entity to be in the configured State, unless a Spine
                    // animation is cached.
                    if ((State != StateMachineBase.StatesEnum.None && linkedEntity.CurState == State) ||
                        cachedSpineAnim != null)
                    {
                        // Fires at most once per loop, because newLoop turns false as soon as
                        // fx_execute records the current time.
                        if (newLoop && normalizedTime >= AnimTimeStart && normalizedTime < AnimTimeEnd)
                        {
                            fx_execute();
                        }
                    }
                }

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// A bundle of particle systems and sounds that start, stop and change speed together. Null
    /// particle entries are skipped, but every sound configuration must exist.
    /// </summary>
    [Serializable]
    public class EffectExecutor
    {
        public ParticleSystem[] ParticleSystems;
        public SoundConfiguration[] SoundConfigs;

        private Entity linkedEntity;

        public void Init(Entity entity)
        {
            linkedEntity = entity;
        }

        public void Execute()
        {
            foreach (ParticleSystem ps in ParticleSystems)
            {
                if (ps != null)
                    ps.Play(true);
            }

            foreach (SoundConfiguration sc in SoundConfigs)
            {
                // A null entity gives a null transform, and sounds without their own Target then
                // play at the world origin.
                sc.Play(linkedEntity != null ? linkedEntity.transform : null);
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in ParticleSystems)
            {
                if (ps != null)
                    ps.Stop();
            }

            foreach (SoundConfiguration sc in SoundConfigs)
            {
                sc.StopLoopingSounds();
            }
        }

        /// <summary>
        /// Only particle playback speed changes; sounds keep their speed.
        /// </summary>
        public void ApplyGameSpeed(float speed)
        {
            foreach (ParticleSystem ps in ParticleSystems)
            {
                if (ps != null)
                    ps.playbackSpeed = speed;
            }
        }

        [Serializable]
        public class SoundConfiguration
        {
            public float Volume = 1;
            public bool Random;
            public bool Loop;
            public SoundParams[] Sounds;

            /// <summary>
            /// This index grows with every call and the modulo wraps it, so three sounds play as 0,
            /// 1, 2, 0.
            /// </summary>
            private int cnt;

            private AudioObjBase loopingAudioObj;

            private Transform linkedTransform;

            public void Play(Transform transform)
            {
                linkedTransform = transform;

                SoundParams finalSound = null;
                AudioObjBase playObj = null;

                // Sounds must hold at least one entry, because both branches index into it.
                if (Random)
                {
                    finalSound = Sounds[UnityEngine.Random.Range(0, Sounds.Length)];
                }
                else
                {
                    finalSound = Sounds[(cnt++) % Sounds.Length];
                }

                if (finalSound != null)
                {
                    // A looping sound that is still playing is not started again, so loops do not
                    // stack. The sequential index has already advanced by this point.
                    if (Loop && loopingAudioObj != null && loopingAudioObj.IsPlaying())
                    {
                        return;
                    }

                    if (finalSound.Target != null)
                    {
                        // With FollowTarget the Transform itself is passed; otherwise only the
                        // target's current position is passed.
                        if (finalSound.FollowTarget)
                        {
                            playObj = Main.Instance.AudioManager.PlaySoundFx(finalSound.SfxName, finalSound.Target,
                                Loop, Volume);
                        }
                        else
                        {
                            playObj = Main.Instance.AudioManager.PlaySoundFx(finalSound.SfxName,
                                finalSound.Target.position, Loop, Volume);
                        }
                    }
                    else
                    {
                        playObj = Main.Instance.AudioManager.PlaySoundFx(finalSound.SfxName,
                            linkedTransform != null ? linkedTransform.position : Vector3.zero, Loop, Volume);
                    }

                    if (Loop)
                    {
                        // Only the latest looping object is kept, so StopLoopingSounds stops just
                        // that one.
                        loopingAudioObj = playObj;
                    }
                }
            }

            public void StopLoopingSounds()
            {
                if (Loop && loopingAudioObj != null && loopingAudioObj.IsPlaying())
                {
                    loopingAudioObj.Stop();
                }

                // Cleared even when nothing was playing, so the next Play can start a fresh loop.
                loopingAudioObj = null;
            }

            [Serializable]
            public class SoundParams
            {
                public string SfxName;
                public Transform Target;
                public bool FollowTarget;
            }
        }
    }

    /// <summary>
    /// In this class StateEnter works through the listeners set up in Init and AnimTimeRange
    /// through DoUpdate; the other values trigger nothing here.
    /// </summary>
    public enum EffectTriggerTypeEnum
    {
        Disabled,
        StateEnter,
        NotUsed,
        AnimTimeRange,
        NotUsed2
    }
}
