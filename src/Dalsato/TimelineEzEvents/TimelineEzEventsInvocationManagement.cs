/*
 * Runs one event's optional condition method and then either its main or its alternate method
 * through reflection, building each method's argument array from the event's stored configuration.
 * Invoke calls slot 0 (condition), turns its return value into a bool, applies inversion, and then
 * calls slot 1 (main) or slot 2 (alternate). callMethod builds an argument array for each slot on
 * its first call and rebuilds it on every call in the editor. It fills object parameters from
 * exposed references, FrameData from CurrentFrameData, EzEvent with the linked event, and other
 * parameters by parsing configured strings. In player builds, later calls reuse the cached array
 * and refresh only the FrameData argument, and only for each-frame events.
 */
using UnityEngine;
using UnityEngine.Playables;
using System;
using System.Reflection;
using Dalsato.TimelineEzEvents.Debugging;

namespace Dalsato.TimelineEzEvents
{
    public class TimelineEzEventsInvocationManagement
    {
        /// <summary>
        /// The three method slots share one index throughout: 0 is the condition, 1 the main method
        /// and 2 the alternate. The same index selects entries in cachedInvokeArgs,
        /// frameDataArgPos, MethodConfigurations and the exposed reference manager.
        /// </summary>
        TimelineEzEventsHelper.BehaviourMethodData targetBehaviourConditionMethodData;
        TimelineEzEventsHelper.BehaviourMethodData targetBehaviourMethodData;
        TimelineEzEventsHelper.BehaviourMethodData targetBehaviourAlternateMethodData;
        EzEvent linkedEvent;

        /// <summary>
        /// Holds one argument array per slot. An entry stays null until that slot's method is first
        /// called.
        /// </summary>
        object[][] cachedInvokeArgs;
        /// <summary>
        /// Stores the parameter position of FrameData for each slot, or -1 when none has been
        /// found. It is set only while an argument array is being built.
        /// </summary>
        int[] frameDataArgPos = { -1, -1, -1 };
        /// <summary>
        /// Read when arguments are built and on each-frame refreshes, so the caller must set it
        /// before calling Invoke for the frame to be passed in.
        /// </summary>
        public FrameData CurrentFrameData;

        public TimelineEzEventsInvocationManagement(EzEvent evt, TimelineEzEventsHelper.BehaviourMethodData behaviourConditionMethodData, TimelineEzEventsHelper.BehaviourMethodData behaviourMethodData, TimelineEzEventsHelper.BehaviourMethodData behaviourAlternateMethodData)
        {
            linkedEvent = evt;
            targetBehaviourConditionMethodData = behaviourConditionMethodData;
            targetBehaviourMethodData = behaviourMethodData;
            targetBehaviourAlternateMethodData = behaviourAlternateMethodData;

            // Only the outer array is allocated; callMethod sees a null inner array and builds the
            // arguments on first use.
            cachedInvokeArgs = new object[3][];
        }

        public object Invoke()
        {
            // When no condition method is configured, condition stays true and the main method
            // runs.
            bool condition = true;
            if (targetBehaviourConditionMethodData.HasData())
            {
                var conditionMethodResult = this.callMethod(0, targetBehaviourConditionMethodData);
                // A bool result is used as is; any other return counts as true unless it is null.
                // For example, a method returning a boxed 0 yields true, while a void method (null
                // result) yields false.
                condition = conditionMethodResult is bool ? (bool)conditionMethodResult : conditionMethodResult != null;

                if (linkedEvent.ConditionResultInverted)
                {
                    condition = !condition;
                }
            }

            if (condition)
            {
                // If the chosen slot has no method data, callMethod returns null and nothing runs.
                return this.callMethod(1, targetBehaviourMethodData);
            }
            else
            {
                return this.callMethod(2, targetBehaviourAlternateMethodData);
            }
        }

        private object callMethod(int methodIndex, TimelineEzEventsHelper.BehaviourMethodData behaviourMethodData)
        {
            object result = null;

            if (behaviourMethodData.HasData())
            {
                UnityEngine.Object target = null;
                // Only the first MethodInfo of the data is invoked.
                MethodInfo mi = behaviourMethodData.MethodInfos[0];

                target = behaviourMethodData.TargetObject;

                // In the editor, the array is rebuilt on every call, so configured argument values
                // and exposed references are read again each time.
                if (cachedInvokeArgs[methodIndex] == null || Application.isEditor)
                {
                    // cache arguments collection for following invocations

                    cachedInvokeArgs[methodIndex] = new object[linkedEvent.MethodConfigurations[methodIndex].ArgValues.Length];

                    // The array is sized by ArgValues.Length, but the loop writes by parameter
                    // position, so the configuration needs at least one entry per parameter.
                    var paramsInfo = mi.GetParameters();
                    // Counts only UnityEngine.Object parameters, so the nth such parameter takes
                    // the slot's nth exposed reference. For (int, Object, string, Object), p=1
                    // uses reference 0 and p=3 uses reference 1.
                    int exposedRefsPos = 0;

                    for (int p = 0; p < paramsInfo.Length; p++)
                    {
                        var param = paramsInfo[p];

                        // The type check is an exact match. A GameObject parameter, for example,
                        // falls through to getArgFromString, which logs a parse error and passes
                        // null.
                        if (param.ParameterType == typeof(UnityEngine.Object))
                        {
                            var exposedInfo = linkedEvent.ObjectExposedReferenceManager.Get(methodIndex, exposedRefsPos);
                            
                            cachedInvokeArgs[methodIndex][p] = exposedInfo.ResolvedObj;

                            exposedRefsPos++;
                        }
                        else if (param.ParameterType == typeof(UnityEngine.Playables.FrameData))
                        {
                            // The position is remembered so cached calls can later replace just
                            // this argument.
                            frameDataArgPos[methodIndex] = p;

                            cachedInvokeArgs[methodIndex][p] = CurrentFrameData;
                        }
                        else if (param.ParameterType == typeof(EzEvent))
                        {
                            cachedInvokeArgs[methodIndex][p] = linkedEvent;
                        }
                        else
                        {
                            // Each remaining parameter is parsed from the configured string at the
                            // same position p.
                            cachedInvokeArgs[methodIndex][p] = getArgFromString(param.ParameterType, linkedEvent.MethodConfigurations[methodIndex].ArgValues[p]);
                        }
                    }

                    result = mi.Invoke(target, cachedInvokeArgs[methodIndex]);

                    // Invocations are reported only in development builds. The event index is its
                    // position in the container's Events, or -1 if it is absent.
                    if (Debug.isDebugBuild)
                    {
                        TimelineEzEventsDebugger.OnMethodInvoked(
                            eventIndex: Array.IndexOf(linkedEvent.LinkedEzEventsContainer.Events, linkedEvent),
                            isConditionMethod: methodIndex == 0,
                            conditionInverted: linkedEvent.ConditionResultInverted,
                            returnObj: result,
                            operateMode: linkedEvent.LinkedEzEventsContainer.OperateMode,
                            methodInfo: mi,
                            targetObject: target,
                            args: cachedInvokeArgs[methodIndex]);
                    }
                }
                else
                {
                    // Only each-frame events get a fresh FrameData. Other events keep passing the
                    // value captured when the array was built. The bounds check skips slots whose
                    // position is still -1.
                    if (linkedEvent.OnClipInvocationTime == EzEvent.OnClipInvocationTimeEnum.EachFrame && frameDataArgPos[methodIndex] > -1 && frameDataArgPos[methodIndex] < cachedInvokeArgs[methodIndex].Length)
                    {
                        cachedInvokeArgs[methodIndex][frameDataArgPos[methodIndex]] = CurrentFrameData;
                    }

                    result = mi.Invoke(target, cachedInvokeArgs[methodIndex]);

                    if (Debug.isDebugBuild)
                    {
                        TimelineEzEventsDebugger.OnMethodInvoked(
                            eventIndex: Array.IndexOf(linkedEvent.LinkedEzEventsContainer.Events, linkedEvent),
                            isConditionMethod: methodIndex == 0,
                            conditionInverted: linkedEvent.ConditionResultInverted,
                            returnObj: result,
                            operateMode: linkedEvent.LinkedEzEventsContainer.OperateMode,
                            methodInfo: mi,
                            targetObject: target,
                            args: cachedInvokeArgs[methodIndex]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a configured string into a value of the parameter type using the ToType
        /// extension, and returns null when the type is not handled.
        /// </summary>
        private object getArgFromString(Type paramType, string value)
        {
            object result = null;

            if (paramType.IsEnum)
            {
                // Enum parameters are given the parsed integer value, not a value of the enum
                // type.
                result = value.ToType<int>();
            }
            else if (IsArgOfSupportedType(paramType))
            {
                if (paramType == typeof(string))
                {
                    result = value;
                }
                else if (paramType == typeof(int))
                {
                    result = value.ToType<int>();
                }
                else if (paramType == typeof(uint))
                {
                    result = value.ToType<uint>();
                }
                else if (paramType == typeof(long))
                {
                    result = value.ToType<long>();
                }
                else if (paramType == typeof(float))
                {
                    result = value.ToType<float>();
                }
                else if (paramType == typeof(double))
                {
                    result = value.ToType<double>();
                }
                else if (paramType == typeof(bool))
                {
                    result = value.ToType<bool>();
                }
                else if (paramType == typeof(Vector2))
                {
                    result = value.ToType<Vector2>();
                }
                else if (paramType == typeof(Vector3))
                {
                    result = value.ToType<Vector3>();
                }
                else if (paramType == typeof(Vector4))
                {
                    result = value.ToType<Vector4>();
                }
                else if (paramType == typeof(Color))
                {
                    result = value.ToType<Color>();
                }
                else
                {
                    // Reached for supported types that are not parsed from text (EzEvent,
                    // FrameData, Object); callMethod fills those elsewhere.
                    Debug.Log("Argument parse error for value: " + value + " inside method " + targetBehaviourMethodData.MethodInfos[0].Name);
                }
            }
            else
            {
                // Unsupported types log the value and yield a null argument.
                Debug.Log("Argument parse error for value: " + value + " inside method " + targetBehaviourMethodData.MethodInfos[0].Name);
            }

            return result;
        }

        /// <summary>
        /// Stops at the first unsupported parameter. An empty parameter list returns true.
        /// </summary>
        public static bool IsArgOfSupportedType(ParameterInfo[] paramInfos)
        {
            bool result = true;

            for (int p = 0; p < paramInfos.Length; p++)
            {
                var param = paramInfos[p];
                if (!IsArgOfSupportedType(param.ParameterType))
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Types must match exactly, except that any enum is accepted; subclasses such as
        /// GameObject do not pass.
        /// </summary>
        public static bool IsArgOfSupportedType(Type type)
        {
            return 
                type == typeof(EzEvent) ||
                type == typeof(FrameData) ||
                type == typeof(UnityEngine.Object) ||
                type == typeof(string) ||
                type == typeof(int) ||
                type == typeof(uint) ||
                type == typeof(long) ||
                type == typeof(float) ||
                type == typeof(double) ||
                type == typeof(bool) ||
                type == typeof(Vector2) ||
                type == typeof(Vector3) ||
                type == typeof(Vector4) ||
                type == typeof(Color) ||
                type.IsEnum
                ;
        }
    }
}
