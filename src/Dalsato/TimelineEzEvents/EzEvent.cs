using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Dalsato.TimelineEzEvents
{
    /// <summary>
    ///     Per event (aka per container) EzEvent container configuration for the TimelineEzEventContainer.
    /// </summary>
    [System.Serializable]
    public class EzEvent
    {
        public enum OnClipInvocationTimeEnum
        {
            OnEnter,
            EachFrame
        }

        public enum OnFreeInvocationTimeEnum
        {
            ManualInvocation
        }

        /// <summary>
        ///     Sets when during a given clip does the method gets triggered.
        /// </summary>
        public OnClipInvocationTimeEnum OnClipInvocationTime;
        /// <summary>
        ///     The director to which the current clip is linked to. If null, the timeline is not being played or this is not a
        ///     valid timeline clip for this timeline event container.
        /// </summary>
        [System.NonSerialized]
        public PlayableDirector LinkedPlayableDirector;

        /// <summary>
        ///     The events container to which this event belongs to.
        /// </summary>
        [System.NonSerialized]
        public TimelineEzEventsContainer LinkedEzEventsContainer;

        /// <summary>
        ///     The track which triggered this event.
        /// </summary>
        [System.NonSerialized]
        public TimelineEzEventsTrack LinkedEzTrack;

        /// <summary>
        ///     The event personal clip to which this event belong to.
        /// </summary>
        [System.NonSerialized]
        public TimelineEzEventsClip LinkedEzClip;

        /// <summary>
        /// -1 marks an event that has not been raised yet; Invoke sets it to the director time of
        /// the latest call.
        /// </summary>
        [System.NonSerialized] public double LastRaisedOnDirectorTime = -1;

        [System.NonSerialized] public double LastRaisedOnClipFrameId = 0;


        /// <summary>
        ///     If true, allow to evaluate clip and invoke methods (when in OnEnter mode) while using the playable director
        ///     Evaluate() method in Editor Mode. Mainly used for debug purposes as the methods are executed in edit mode too.
        /// </summary>
        public bool EvaluateInEditMode;

        /// <summary>
        ///     If true, method will be called only if return value of previous method evaluates to false. This option is
        ///     available only when the previous method returns a bool explicitly (void or other types do not count).
        /// </summary>
        public bool ConditionResultInverted;

        /// <summary>
        ///     True if this event triggers a method which is enabled.
        /// </summary>
        public bool IsEnabled = true;

        /// <summary>
        /// This flag and the Show flags below are passed on as the search filters when Init looks
        /// up methods.
        /// </summary>
        public bool ShowFirstComponentOnly = true;

        /// <summary>
        ///     If true, shows only the methods that return void and omit the ones that return bool or other types (default true).
        /// </summary>
        public bool ShowVoidOnlyReturnType = true;

        public bool ShowStaticMethods;
        public bool ShowBaseMethods;
        public bool ShowProperties;

        /// <summary>
        ///     The three methods configured for this event.
        /// </summary>
        public MethodConfiguration[] MethodConfigurations = new MethodConfiguration[3];


        /// <summary>
        /// Both constructors give three method slots and set LastRaisedOnDirectorTime back to -1,
        /// so serialized data is replaced with empty arrays of the same size.
        /// </summary>
        public EzEvent()
        {
            ObjectExposedReferenceManager = new ObjectExposedReferenceManagement();
            MethodConfigurations = new MethodConfiguration[3];
            LastRaisedOnDirectorTime = -1;
        }

        public EzEvent(TimelineEzEventsClip linkedToTimelineEventClip)
        {
            LinkedEzClip = linkedToTimelineEventClip;
            LinkedPlayableDirector = (LinkedEzClip != null ? LinkedEzClip.LinkedPlayableDirector : null);
            ObjectExposedReferenceManager = new ObjectExposedReferenceManagement();
            MethodConfigurations = new MethodConfiguration[3];
            LastRaisedOnDirectorTime = -1;
        }

        /// <summary>
        ///     Manages the object exposed references.
        /// </summary>
        public ObjectExposedReferenceManagement ObjectExposedReferenceManager;

        [System.NonSerialized]
        public TimelineEzEventsInvocationManagement InvocationManager;

        [System.NonSerialized]
        private Behaviour targetBehaviour;


        /// <summary>
        ///     Initializes and gets the referenced objects through the playable director SetReferenceObject resolved earlier.
        /// </summary>
        public void Init(TimelineEzEventsContainer eventsContainer, PlayableDirector director, int eventIndex,
            TimelineEzEventsTrack track, TimelineEzEventsClip clip)
        {
            // Links are non-serialized, so they are filled in again on every Init.
            LinkedEzEventsContainer = eventsContainer;
            LinkedEzTrack = track;
            LinkedEzClip = clip;
            LinkedPlayableDirector = director;

            for (int i = 0; i < MethodConfigurations.Length; i++)
            {
                // Exposed references are stored on the director before method lookup, for every
                // slot, even slots that have no handler.
                InitExposedReferences(director, eventIndex, i, clip);
                // A slot that resolves nothing below keeps no method from an earlier Init.
                MethodConfigurations[i].InvocationData = default(TimelineEzEventsHelper.BehaviourMethodData);

                if (eventsContainer.TargetGameObject != null &&
                    !string.IsNullOrEmpty(MethodConfigurations[i].HandlerKey))
                {
                    // Slot 2 is skipped when slot 0 has no handler.
                    if ((i == 2 && !string.IsNullOrEmpty(MethodConfigurations[0].HandlerKey) == false))
                    {
                        //No need to resolve the last method if there is no return value from the first method. Ex. OnStart ConditionCheck ->(bool) if true then UnityEvent else ... 
                        continue;
                    }

                    // The first matching method is used; when nothing matches, FirstOrDefault
                    // gives the default value and HasData below is false.
                    MethodConfigurations[i].InvocationData =
                        (!string.IsNullOrEmpty(MethodConfigurations[i].HandlerKey)
                            ? TimelineEzEventsHelper.GetSuitableInvocationData(eventsContainer.TargetGameObject,
                                    (i == 0 ? typeof(bool) : typeof(void)), false, ShowFirstComponentOnly, ShowStaticMethods, ShowBaseMethods, ShowProperties,
                                    MethodConfigurations[i].HandlerKey)
                                .FirstOrDefault()
                            : default(TimelineEzEventsHelper.BehaviourMethodData));
                }
            }

            // The condition slot alone does not create a manager; at least one of the methods in
            // slots 1 or 2 must resolve.
            InvocationManager = null;
            if (MethodConfigurations[1].InvocationData.HasData() || MethodConfigurations[2].InvocationData.HasData())
            {
                InvocationManager = new TimelineEzEventsInvocationManagement(this,
                    MethodConfigurations[0].InvocationData, MethodConfigurations[1].InvocationData,
                    MethodConfigurations[2].InvocationData);
            }
        }

        /// <summary>
        /// Reference names are rebuilt from the clip, event index, method index and argument index,
        /// so the same object gets a stable key on the director.
        /// </summary>
        public void InitExposedReferences(PlayableDirector director, int eventIndex, int methodIndex,
            TimelineEzEventsClip clip = null)
        {
            for (int i = 0; i < ObjectExposedReferenceManager.GetExposedInfoCount(methodIndex); i++)
            {
                string exposedName = null;
                var objInfo = ObjectExposedReferenceManager.Get(methodIndex, i);
                int argIndex = -1;

                if (objInfo != null)
                {
                    objInfo.UpdateMatch(clip, methodIndex, eventIndex);
                    exposedName = objInfo.Name;
                    // The loop's eventIndex is replaced by the value stored on the entry, and
                    // later entries use that value.
                    eventIndex = objInfo.EventIndex;
                    argIndex = objInfo.ArgIndex;
                }

                if (!string.IsNullOrEmpty(exposedName))
                {
                    objInfo = ObjectExposedReferenceManager.Set(exposedName, i, eventIndex, methodIndex, argIndex,
                        objInfo.ResolvedObj);

                    // The reference is resolved again only when nothing was cached; otherwise the
                    // cached object is written back.
                    objInfo.Store(director, objInfo.ResolvedObj == null);
                }
            }
        }


        /// <summary>
        /// Returns null when no method was resolved, and the frame and time are not recorded in
        /// that case.
        /// </summary>
        public object Invoke(FrameData frameData, double curTime = 0)
        {
            if (InvocationManager != null)
            {
                LastRaisedOnClipFrameId = frameData.frameId;
                LastRaisedOnDirectorTime = curTime;
                InvocationManager.CurrentFrameData = frameData;
                return InvocationManager.Invoke();
            }

            return null;
        }

        [System.Serializable]
        public class MethodConfiguration
        {
            public string HandlerKey;

            public string[] ArgValues;

            /// <summary>
            ///     The method associated with this event.
            /// </summary>
            [SerializeField]
            private TimelineEzEventsHelper.BehaviourMethodData _invocationData;

            /// <summary>
            ///     The method associated with this event.
            /// </summary>
            public TimelineEzEventsHelper.BehaviourMethodData InvocationData
            {
                get { return _invocationData; }
                set { _invocationData = value; }
            }
        }

        [System.Serializable]
        public class ObjectExposedReferenceManagement
        {
            [System.Serializable]
            public class MethodsObjectExposedInfo
            {
                public List<ObjectExposedInfo> InfoList;

                public MethodsObjectExposedInfo()
                {
                    InfoList = new List<ObjectExposedInfo>();
                }
            }

            [System.Serializable]
            public class ObjectExposedInfo
            {
                public string Name;
                public int EventIndex;
                public int ArgIndex;
                public ExposedReference<Object> Reference;
                public Object ResolvedObj;

                /// <summary>
                /// Only the name and event index change; ArgIndex stays as it was serialized.
                /// </summary>
                public void UpdateMatch(TimelineEzEventsClip clip, int methodIndex, int eventIndex)
                {
                    EventIndex = eventIndex;
                    Name = TimelineEzEventsHelper.GenerateObjectReferenceExposedName(clip, EventIndex, methodIndex,
                        ArgIndex);
                }

                public Object Resolve(PlayableDirector director)
                {
                    // ResolvedObj is replaced even when the result is null.
                    ResolvedObj = Reference.Resolve(director);
                    return ResolvedObj;
                }

                /// <summary>
                /// The check uses the name passed in, while the guard tests the stored Name.
                /// </summary>
                public bool ObjIsStored(PlayableDirector director, string name)
                {
                    if (director != null && !string.IsNullOrEmpty(Name))
                    {
                        bool isValid = false;
                        director.GetReferenceValue(name, out isValid);
                        return isValid;
                    }

                    return false;
                }

                public bool Store(PlayableDirector director, bool resolve)
                {
                    if (director != null && !string.IsNullOrEmpty(Name))
                    {
                        director.SetReferenceValue(Name, resolve ? Resolve(director) : ResolvedObj);
                        return true;
                    }

                    return false;
                }
            }

            [SerializeField]
            private MethodsObjectExposedInfo[] methodsExposedInfo = new MethodsObjectExposedInfo[3];

            public ObjectExposedReferenceManagement()
            {
                methodsExposedInfo = new MethodsObjectExposedInfo[3];
            }

            public bool Store(int methodIndex, int index, PlayableDirector director, bool store)
            {
                var exposedObjInfo = index < methodsExposedInfo[methodIndex].InfoList.Count
                    ? methodsExposedInfo[methodIndex].InfoList[index]
                    : null;

                if (exposedObjInfo != null)
                {
                    return exposedObjInfo.Store(director, store);
                }

                return false;
            }

            public ObjectExposedInfo Get(int methodIndex, int index)
            {
                return index < methodsExposedInfo[methodIndex].InfoList.Count
                    ? methodsExposedInfo[methodIndex].InfoList[index]
                    : null;
            }

            public List<ObjectExposedInfo> Get(int methodIndex)
            {
                return methodsExposedInfo[methodIndex].InfoList;
            }

            public ObjectExposedInfo Set(string name, int index, int eventIndex, int methodIndex, int argIndex,
                Object obj = null)
            {
                // The list grows so that the index exists. Example: Count 1 with index 3 adds
                // three entries.
                resizeObjectExposedArray(methodIndex, index);
                methodsExposedInfo[methodIndex].InfoList[index].Reference.exposedName =
                    (methodsExposedInfo[methodIndex].InfoList[index].Name = name);
                methodsExposedInfo[methodIndex].InfoList[index].EventIndex = eventIndex;
                methodsExposedInfo[methodIndex].InfoList[index].ArgIndex = argIndex;
                methodsExposedInfo[methodIndex].InfoList[index].ResolvedObj = obj;
                return methodsExposedInfo[methodIndex].InfoList[index];
            }

            public int GetMethodsExposedCount()
            {
                return (methodsExposedInfo != null ? methodsExposedInfo.Length : 0);
            }

            public int GetExposedInfoCount(int methodIndex)
            {
                return methodIndex < methodsExposedInfo.Length && methodsExposedInfo[methodIndex] != null
                    ? methodsExposedInfo[methodIndex].InfoList.Count
                    : 0;
            }

            private void resizeObjectExposedArray(int methodIndex, int index)
            {
                if (index >= (methodsExposedInfo[methodIndex].InfoList.Count))
                {
                    int toAdd = ((((index + 1) - methodsExposedInfo[methodIndex].InfoList.Count)));
                    for (int i = 0; i < toAdd; i++)
                    {
                        methodsExposedInfo[methodIndex].InfoList.Add(new ObjectExposedInfo());
                    }
                }
            }
        }
    }
}
