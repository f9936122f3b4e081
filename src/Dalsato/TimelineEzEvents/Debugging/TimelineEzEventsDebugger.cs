/*
 * Turns each invoked method into one rich-text console line and passes the same text to any
 * registered listeners. For a condition method, the return value is reduced to a bool, and
 * inverted if requested, before it is shown. Listeners are kept in one static multicast delegate
 * that every caller shares; the shown class can add to it but has no way to remove from it. Two
 * more helpers log a warning or error for a method that could not be resolved, and a warning for a
 * clip that ran late.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Dalsato.TimelineEzEvents.Debugging
{
    /// <summary>
    ///     Logs the invoked methods to the console and notifies the registered listeners.
    /// </summary>
    public static class TimelineEzEventsDebugger
    {
        /// <summary>
        /// Stays null until the first AddListener_OnMethodInvoke call. Each later call chains
        /// another callback, so adding the same callback twice makes it run twice.
        /// </summary>
        private static EventHandler<MethodInvokeEventArg> methodInvokeHandler;

        public static void AddListener_OnMethodInvoke(EventHandler<MethodInvokeEventArg> callback)
        {
            methodInvokeHandler += callback;
        }

        public static void OnMethodInvoked(int eventIndex, bool isConditionMethod, bool conditionInverted,
            object returnObj, TimelineEzEventsContainer.OperatingOnEnum operateMode, MethodInfo methodInfo,
            UnityEngine.Object targetObject, object[] args)
        {
            // A bool return is used as is, and any other return counts as true when it is
            // non-null. For example, a method returning void (null) shows False, while one
            // returning a boxed int 0 shows True.
            bool result = returnObj is bool ? (bool) returnObj : returnObj != null;
            if (conditionInverted)
            {
                result = !result;
            }

            // The condition part appears only for condition methods, and the args part only for a
            // non-empty args array. targetObject and methodInfo are dereferenced here, so both
            // must be non-null.
            string message = "TimelineEzEvents (" + operateMode + ")" +
                             (isConditionMethod
                                 ? "(Condition-><b>" + (result ? "True" : "False") + "</b>)"
                                 : string.Empty) +
                             "[<b> " + eventIndex + " </b>] invoked:<color=white><b> " +
                             methodInfo.DeclaringType + "." + methodInfo.Name +
                             " </b></color> on: <b> " + targetObject.name + " </b> " +
                             (args != null && args.Length > 0
                                 ? " <i> args: </i> " + TimelineEzEventsHelper.MethodArgsToPrettyString(args)
                                 : string.Empty);
            // Passing targetObject as the context lets a click on the log entry highlight that
            // object in the editor.
            Debug.Log(message, targetObject);
            // The null check covers the case where no listener has been added yet. The sender
            // passed on is the target object, not this class.
            if (methodInvokeHandler != null)
            {
                methodInvokeHandler(targetObject, new MethodInvokeEventArg(methodInfo, message));
            }
        }

        /// <summary>
        /// asError picks LogError or LogWarning. additional is appended directly after the fixed
        /// text, with no separator.
        /// </summary>
        public static void ConsoleLogLostMethod(bool asError, GameObject targetGameObject, string methodName,
            string additional = "")
        {
            string message = "TimelineEzEvents - Method :<b>" + methodName + "</b>" +
                             "  not found on <i>" +
                             targetGameObject +
                             "</i>. Probably it has been renamed, deleted or arguments changed. Use Search tools to find all the invalid methods or just inspect the event and fix it." +
                             additional;
            if (asError)
            {
                Debug.LogError(message, targetGameObject);
            }
            else
            {
                Debug.LogWarning(message, targetGameObject);
            }
        }

        public static void ConsoleLogClipSkipped(string directorName, string clipName)
        {
            string message = "TimelineEzEvents - " + directorName + " -> " + clipName +
                             " executed afterward. Probably framerate drop occured.";
            // No context object is passed here, so this log entry is not tied to a scene object.
            Debug.LogWarning(message);
        }

        /// <summary>
        /// Carries the method and the exact text that was logged, so listeners can show the same
        /// line.
        /// </summary>
        public class MethodInvokeEventArg : EventArgs
        {
            public MethodInfo MethodInfo;
            public string outputText;

            public MethodInvokeEventArg(MethodInfo methodInfo, string output)
            {
                MethodInfo = methodInfo;
                outputText = output;
            }
        }
    }
}
