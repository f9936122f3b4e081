/*
 * Static helpers that connect Timeline tracks and clips to reflected method calls on scene
 * objects. The helpers number the event tracks, find clips before or after a given time, and move
 * the director's time while notifying each unmuted event track. They also list the methods of a
 * GameObject's components that can be called. A stored handler key such as
 * "Ns.Type.Method(Int32,String)" is split into a name and argument types, resolved back to a
 * MethodInfo, or matched to the nearest name by edit distance. Extension methods build and parse
 * those keys and convert serialized argument strings to values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Dalsato.TimelineEzEvents
{
    /// <summary>
    /// Ez Events Helper class
    /// </summary>
    public static class TimelineEzEventsHelper
    {

        /// <summary>
        /// Prefixes for exposed-reference names: the component prefix is used when no clip is
        /// given, and the clip prefix is combined with the clip's UniqueId.
        /// </summary>
        public const string ComponentExposedReferencePrefix = "TimelineEzObjRef";
        public const string ClipExposedReferencePrefix = "TimelineEzClipObjRef";

        /// <summary>
        /// Builds the exposed name for one object argument from its event, method and argument
        /// indices, so each slot gets its own key. For example, a null clip with indices 1, 0, 2
        /// gives "TimelineEzObjRef(1,0,2)", and a clip gives
        /// "TimelineEzClipObjRef-&lt;UniqueId&gt;(1,0,2)".
        /// </summary>
        public static string GenerateObjectReferenceExposedName(TimelineEzEventsClip clip, int eventIndex, int methodIndex, int argObjIndex)
        {
            return ((clip != null) ? ClipExposedReferencePrefix + "-" + clip.UniqueId : ComponentExposedReferencePrefix) + "(" + eventIndex + "," + methodIndex + "," + argObjIndex + ")";
        }

        public static void AssignTracksIndex(TimelineAsset timelineAsset)
        {
            // The counter advances only for event tracks, so they get consecutive indices 0, 1, 2…
            // in output order even when other track types sit between them.
            int indexCount = 0;
            for (int i = 0; i < timelineAsset.outputTrackCount; i++)
            {
                TimelineEzEventsTrack ezEventsTrack = timelineAsset.GetOutputTrack(i) as TimelineEzEventsTrack;
                if (ezEventsTrack != null)
                {
                    ezEventsTrack.name = "EzEventsTrack_" + indexCount;
                    // The old index is saved before it is overwritten, so callers can tell that a
                    // track moved. Tracks also get renamed, e.g. "EzEventsTrack_0".
                    ezEventsTrack.PrevIndexOnTimeline = ezEventsTrack.IndexOnTimeline;
                    ezEventsTrack.IndexOnTimeline = indexCount;
                    indexCount++;
                }
            }
        }

        /// <summary>
        /// Returns the TimelineClip wrapper whose asset is the given event clip, searching only
        /// event tracks in output order. Returns null if either argument is null or nothing
        /// matches.
        /// </summary>
        public static TimelineClip GetTimelineClip(TimelineAsset timelineAsset, TimelineEzEventsClip ezClip)
        {
            if (timelineAsset != null && ezClip != null)
            {
                for (int i = 0; i < timelineAsset.outputTrackCount; i++)
                {
                    TimelineEzEventsTrack ezTrack = timelineAsset.GetOutputTrack(i) as TimelineEzEventsTrack;
                    if (ezTrack != null)
                    {
                        foreach (TimelineClip timelineClip in ezTrack.GetClips())
                        {
                            if (timelineClip.asset != null)
                            {
                                TimelineEzEventsClip clipAsset = timelineClip.asset as TimelineEzEventsClip;
                                if (clipAsset != null && clipAsset == ezClip)
                                {
                                    return timelineClip;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the director either to an absolute time or by an offset (relative: time 4 with
        /// seconds 2 gives 6), then tells the event tracks about the jump.
        /// </summary>
        public static void TimelineGoToTime(PlayableDirector director, double seconds, bool relative)
        {
            if (relative)
            {
                director.time += seconds;
            }
            else
            {
                director.time = seconds;
            }

            // The director's time is assigned first, so the tracks receive the final time rather
            // than the requested offset.
            OnTimelineTimeJump(director, director.time);
        }

        /// <summary>
        /// Handle non ezEvent clips - bypasses Timeline calculations - and invoke OnTimeJump in ez track clips manually
        /// </summary>
        public static void OnTimelineTimeJump(PlayableDirector director, double newTime)
        {
            // The director's playable asset is expected to be a TimelineAsset. Muted event tracks
            // are skipped and get no OnTimeJump call.
            TimelineAsset asset = director.playableAsset as TimelineAsset;
            for (int i = 0; i < asset.outputTrackCount; i++)
            {
                TimelineEzEventsTrack track = asset.GetOutputTrack(i) as TimelineEzEventsTrack;
                if (track != null && !track.muted)
                {
                    track.OnTimeJump(newTime);
                }
            }
        }

        /// Get previous clip in relation from the selected Timeline time (fromTime)
        /// TIP: user should check by IsPlayable... clip before invoking this method
        public static TimelineEzEventsClip GetPreviousEzClipInTimeline(TimelineEzEventsTrack track, double fromTime)
        {
            // Candidates must both start and end before fromTime. In enumeration order, a clip
            // replaces the current pick only if it starts at or after the end of the current pick.
            TimelineClip result = null;
            float lastEnd = -1f;
            // The comparisons here run on float copies of the times, unlike the director-wide
            // overload, which compares doubles.
            float fromTimeFlt = (float)fromTime;
            foreach (TimelineClip clip in track.GetClips())
            {
                float clipStartFlt = (float)clip.start;
                float clipEndFlt = (float)clip.end;
                // Trace with clips [0,2] and [3,5] and fromTime 6: [0,2] is picked (lastEnd 2),
                // then [3,5] starts at 3 ≥ 2 and replaces it, so [3,5]'s asset is returned. With
                // fromTime 4, [3,5] ends after 4 and is ignored.
                if (clipStartFlt < fromTimeFlt && clipEndFlt < fromTimeFlt && clipStartFlt >= lastEnd)
                {
                    result = clip;
                    lastEnd = clipEndFlt;
                }
            }
            return (result != null) ? (result.asset as TimelineEzEventsClip) : null;
        }

        /// Get next clip in relation from the selected Timeline time (fromTime)
        public static TimelineEzEventsClip GetNextEzClipInTimeline(TimelineEzEventsTrack track, double fromTime, bool closestTimeMode = true)
        {
            TimelineClip result = null;
            double closest = double.MaxValue;
            double maxStart = 0;
            foreach (TimelineClip clip in track.GetClips())
            {
                if (clip.start > fromTime)
                {
                    if (closestTimeMode)
                    {
                        // "<=" means that when two clips share the same start, the one enumerated
                        // later is kept.
                        if (clip.start <= closest)
                        {
                            result = clip;
                            closest = clip.start;
                        }
                    }
                    else
                    {
                        if (clip.start >= maxStart)
                        {
                            result = clip;
                            maxStart = clip.start;
                        }
                    }
                }
            }

            return (result != null) ? (result.asset as TimelineEzEventsClip) : null;
        }

        /// <summary>
        /// Searches the clips of every track bound to the director, not just event tracks. The
        /// result is cast with "as", so a nearest clip of another kind gives null rather than an
        /// event clip.
        /// </summary>
        public static TimelineEzEventsClip GetPreviousEzClipInTimeline(PlayableDirector director, double fromTime)
        {
            TimelineClip result = null;
            double lastEnd = -1;
            foreach (PlayableBinding playableBinding in director.playableAsset.outputs)
            {
                if (playableBinding.sourceObject is TrackAsset)
                {
                    TrackAsset track = playableBinding.sourceObject as TrackAsset;
                    foreach (TimelineClip clip in track.GetClips())
                    {
                        // A clip must start before fromTime and strictly after the end of the last
                        // chosen clip, with lastEnd starting at -1 so a clip at 0 qualifies.
                        if (clip.start < fromTime && clip.start > lastEnd)
                        {
                            result = clip;
                            lastEnd = clip.end;
                        }
                    }
                }
            }
            return (result != null) ? (result.asset as TimelineEzEventsClip) : null;
        }

        /// <summary>
        /// Same as the track overload but across all of the director's tracks. Strict comparisons
        /// mean that on equal starts the first clip enumerated is kept. A non-event clip still
        /// yields null.
        /// </summary>
        public static TimelineEzEventsClip GetNextEzClipInTimeline(PlayableDirector director, double fromTime, bool closestTimeMode = true)
        {
            TimelineClip result = null;
            double closest = double.MaxValue;
            double maxStart = 0;
            foreach (PlayableBinding playableBinding in director.playableAsset.outputs)
            {
                if (playableBinding.sourceObject is TrackAsset)
                {
                    TrackAsset track = playableBinding.sourceObject as TrackAsset;
                    foreach (TimelineClip clip in track.GetClips())
                    {
                        if (clip.start > fromTime)
                        {
                            if (closestTimeMode)
                            {
                                if (clip.start < closest)
                                {
                                    result = clip;
                                    closest = clip.start;
                                }
                            }
                            else
                            {
                                if (clip.start > maxStart)
                                {
                                    result = clip;
                                    maxStart = clip.start;
                                }
                            }
                        }
                    }
                }
            }
            return (result != null) ? (result.asset as TimelineEzEventsClip) : null;
        }

        /// <summary>
        ///  Takes a string And two 'delimiters' - returns the (first occurrence) string inside the provided 'delimiters'
        /// For example with text "Hello I AM GROOT' and delimiters "I " and "GROOT" will return the string "AM". 
        /// This methods starts the search from the offset you provide
        /// </summary>
        /// <returns>'extracted' string with the 2 delimters</returns>
        public static string GetSubstringByDelimiters(string delA, string delB, string text, int offset = 0)
        {
            // Both delimiters must appear somewhere in the text, or an empty string is returned.
            // For "Foo.Bar(Int32,String)" with "(" and ")", start is 8, end is 20, and the result
            // is "Int32,String".
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(delA) && !string.IsNullOrEmpty(delB) && text.IndexOf(delA)>-1 && text.IndexOf(delB)>-1)
            {
                // The search for delA begins at offset, and delB is searched only after the end of
                // delA, so a delB that appears earlier is skipped.
                int start = text.IndexOf(delA, offset) + delA.Length;
                int end = text.IndexOf(delB, start);
                return text.Substring(start, end - start);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Params are visited hierarchically from first by index to the last one (with children components first and then the current object).
        /// Find componentes or GameObject with specific methods invocationData with or without no args
        /// </summary>
        public static List<BehaviourMethodData> GetSuitableInvocationData(GameObject gameObject, System.Type returnType, bool noArguments, bool firstComponent, bool staticMethods, bool baseMethods, bool properties, string fullhandlerKey = null)
        {
            // A null key leaves MethodNameNoArgs null, which selects the listing mode below. A
            // full key selects the mode that resolves one exact method.
            MethodNameArgsStruct mnaStruct = new MethodNameArgsStruct(fullhandlerKey);
            // A null GameObject gives an empty component list.
            List<UnityEngine.Object> components = gameObject != null ? gameObject.GetComponents<Component>().ToList<UnityEngine.Object>() : new List<UnityEngine.Object>(0);
            if (!firstComponent)
            {
                // When not limited to one component, the GameObject itself is appended after its
                // components, so its own methods are listed last.
                components.Add(gameObject);
            }

            int maxCount = components.Count;
            List<BehaviourMethodData> list = new List<BehaviourMethodData>(maxCount);

            // The filter matches the return type when one is given (null accepts any type). It
            // drops special-name methods such as property accessors unless properties is set, and
            // it requires every parameter type to pass IsArgOfSupportedType.
            Func<MethodInfo, bool> isSuitable = delegate (MethodInfo x)
            {
                return (returnType == null || x.ReturnType == returnType) && (!noArguments || x.GetParameters().Count() > 0) && (properties || !x.IsSpecialName) && TimelineEzEventsInvocationManagement.IsArgOfSupportedType(x.GetParameters());
            };

            int index = 0;
            foreach (UnityEngine.Object component in components)
            {
                // With firstComponent set, only the element at index 1 (the second component
                // returned) is examined. Every other entry is skipped.
                if (!firstComponent || (firstComponent && index == 1))
                {
                    if (mnaStruct.MethodNameNoArgs == null) //get suitables methods
                    {
                        // Listing mode: static methods are added only when requested, and
                        // DeclaredOnly hides inherited methods unless baseMethods is set. Objects
                        // with no suitable method get no entry.
                        List<MethodInfo> suitableMethods = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | (staticMethods ? BindingFlags.Static : BindingFlags.Default) | (!baseMethods ? BindingFlags.DeclaredOnly : BindingFlags.Default)).Where(isSuitable).ToList();
                        if (suitableMethods.Count > 0)
                        {
                            list.Add(new BehaviourMethodData(component, suitableMethods));
                        }
                    }
                    else if (mnaStruct.TargetMethodArgTypes != null)
                    {
                        // Resolve mode looks up the exact name and argument types (instance or
                        // static). It accepts the method only if its declaring type's full name
                        // equals the one parsed from the key, so a same-named method on another
                        // type is rejected.
                        MethodInfo mi = component.GetType().GetMethod(mnaStruct.TargetMethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | (!baseMethods ? BindingFlags.DeclaredOnly : BindingFlags.Default), null, mnaStruct.TargetMethodArgTypes, null);
                        if (mi != null && mi.DeclaringType.FullName == mnaStruct.DeclaringType)
                        {
                            list.Add(new BehaviourMethodData(component, new List<MethodInfo>(1) { mi }));
                            break;//stop search, the very first match is our intended invocation target
                        }
                    }
                }
                index++;
            }
            return list;
        }

        /// <summary>
        /// Pairs one target object with the reflected methods found on it. Entries stay in
        /// component order, which the flat indices in ExtensionMethods depend on.
        /// </summary>
        public struct BehaviourMethodData
        {
            public UnityEngine.Object TargetObject;
            public List<MethodInfo> MethodInfos;

            public BehaviourMethodData(UnityEngine.Object targetObject, List<MethodInfo> methodInfos)
            {
                TargetObject = targetObject;
                MethodInfos = methodInfos;
            }

            public int GetMethodsCount()
            {
                return MethodInfos != null ? MethodInfos.Count : 0;
            }

            public bool HasData()
            {
                return TargetObject != null && MethodInfos.Count > 0;
            }
        }

        /// <summary>
        /// Parsed form of a handler key. For "Game.Player.Jump(Int32,Single)" it holds
        /// MethodNameNoArgs "Game.Player.Jump", ArgumentsCSV "Int32,Single", TargetMethodName
        /// "Jump", DeclaringType "Game.Player" and arg types [int, float].
        /// </summary>
        public struct MethodNameArgsStruct
        {
            public string MethodNameNoArgs;
            public string ArgumentsCSV;
            // for reflection helpers purposes
            public string DeclaringType;
            public string TargetMethodName;
            public Type[] TargetMethodArgTypes;

            public MethodNameArgsStruct(string methodFullName)
            {
                MethodNameNoArgs = methodFullName;
                // The argument list is read from the full key before MethodNameNoArgs is
                // overwritten with the key minus its parenthesised part.
                ArgumentsCSV = GetParametersFromFullName(methodFullName);
                MethodNameNoArgs = GetMethodNameNoArgsFromFull(methodFullName);

                DeclaringType = null;
                TargetMethodName = null;
                TargetMethodArgTypes = null;

                if (!string.IsNullOrEmpty(MethodNameNoArgs))
                {
                    // The pattern takes the text after the last dot, which is the bare method
                    // name.
                    var match = System.Text.RegularExpressions.Regex.Match(MethodNameNoArgs, @"[^\.]+$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                    if (match != null)
                    {
                        TargetMethodName = match.Value;
                        if (!string.IsNullOrEmpty(ArgumentsCSV))
                        {
                            string[] splitted = ArgumentsCSV.Split(',');
                            TargetMethodArgTypes = new Type[splitted.Length];
                            for (int i = 0; i < splitted.Length; i++)
                            {
                                // Each CSV entry is resolved by GetEzType. Short names such as
                                // "Int32" map to built-in types; any other entry (such as an
                                // enum's full name) is looked up among loaded types.
                                TargetMethodArgTypes[i] = splitted[i].GetEzType();
                            }
                        }
                        else
                        {
                            // An empty list becomes an empty type array, not null, so the exact
                            // lookup finds the parameterless overload and resolve mode is still
                            // chosen.
                            TargetMethodArgTypes = new Type[0];
                        }

                        // Removing ".Jump" from "Game.Player.Jump" leaves the declaring type's
                        // full name, which is compared to MethodInfo.DeclaringType.FullName.
                        DeclaringType = MethodNameNoArgs.Replace("." + match.Value, string.Empty);
                    }
                }
            }

            public string GetFullName()
            {
                return MethodNameNoArgs +"("+ArgumentsCSV+")";
            }

            public static string GetArgsWithDelimiters(string argsCSV)
            {
                return "("+ argsCSV + ")";
            }

            public static string GetParametersFromFullName(string methodFullName)
            {
                return TimelineEzEventsHelper.GetSubstringByDelimiters("(", ")", methodFullName);
            }

            public static string GetMethodNameNoArgsFromFull(string methodFullName)
            {
                string argsCSV = GetParametersFromFullName(methodFullName);
                // Removes the "(args)" part of the key; for a null or empty key it returns null.
                return !string.IsNullOrEmpty(methodFullName) ? methodFullName.Replace("(" + argsCSV + ")", string.Empty) : null;
            }
        }

        /// <summary>
        /// Recovers a handler key whose method can no longer be found exactly. It first finds the
        /// method name nearest to the stored name by edit distance, then among methods with exactly
        /// that name finds the nearest argument list. The result is "name(args)".
        /// </summary>
        public static string MethodHandlerKeyNameSimilarityLostLookup(List<BehaviourMethodData> behaviourMethodDataList, MethodNameArgsStruct methodNameStruct)
        {
            // Compute by llevenshtein distance closest name ----
            string closestName = null;
            string closestArgs = null;

            if (!string.IsNullOrEmpty(methodNameStruct.MethodNameNoArgs))
            {
                int closestNameDistance = int.MaxValue;
                foreach (BehaviourMethodData bmd in behaviourMethodDataList)
                {
                    foreach (MethodInfo methodInfo in bmd.MethodInfos)
                    {
                        string methodNameFullNoArgs = methodInfo.DeclaringType.ToString() + "." + methodInfo.Name;
                        int distance = stringLevenshteinDistanceCompute(methodNameStruct.MethodNameNoArgs, methodNameFullNoArgs);
                        // The strict "<" keeps the first method found among equal distances.
                        // Example: stored "Game.Player.Jmp" is 1 edit from "Game.Player.Jump".
                        if (distance < closestNameDistance)
                        {
                            closestName = methodNameFullNoArgs;
                            closestNameDistance = distance;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(closestName))
                {
                    int closestArgsDistance = int.MaxValue;
                    foreach (BehaviourMethodData bmd in behaviourMethodDataList)
                    {
                        foreach (MethodInfo methodInfo in bmd.MethodInfos)
                        {
                            string methodNameFullNoArgs = methodInfo.DeclaringType.ToString() + "." + methodInfo.Name;
                            if (methodNameFullNoArgs == closestName)
                            {
                                string argsCsv = methodInfo.GetParamatersAsCSV();
                                // The stored CSV is compared with each overload's CSV, so
                                // "Int32,String" prefers an overload "(Int32,String)" over
                                // "(Single)".
                                int distance = stringLevenshteinDistanceCompute(methodNameStruct.ArgumentsCSV, argsCsv);
                                if (distance < closestArgsDistance)
                                {
                                    closestArgs = argsCsv;
                                    closestArgsDistance = distance;
                                }
                            }
                        }
                    }
                }
            }

            // If no name was found, concatenating null yields just "()".
            return closestName + MethodNameArgsStruct.GetArgsWithDelimiters(closestArgs);
        }

        // Very ez method computation of the Llecenshtein distance 
        private static int stringLevenshteinDistanceCompute(string s, string t)
        {
            if (string.IsNullOrEmpty(s))
            {
                if (string.IsNullOrEmpty(t))
                    return 0;
                return t.Length;
            }

            if (string.IsNullOrEmpty(t))
            {
                return s.Length;
            }

            
            int lengthS = s.Length;
            int lengthT = t.Length;
            // d[i, j] holds the distance between the first i characters of s and the first j
            // characters of t, so the table needs one extra row and column for the empty prefixes.
            int[,] d = new int[lengthS + 1, lengthT + 1];

            //[Init] for early terminating costs and every cost for XS and XT
            for (int i = 0; i <= lengthS; d[i, 0] = i++) ;
            // The first column and row are the cost of deleting or inserting a whole prefix:
            // d[i,0]=i and d[0,j]=j.
            for (int j = 1; j <= lengthT; d[0, j] = j++) ;
            
            //[Apply] iteratively
            for (int i = 1; i <= lengthS; i++)
            {
                for (int j = 1; j <= lengthT; j++)
                {
                    int cost = (t[j - 1] == s[i - 1]) ? 0 : 1;

                    // Let's see the three operations in our 'rows' path lens how ? like widen our horizon of possibilities |?
                    int vDeletion = d[i - 1, j] + 1;
                    int vInsertion = d[i, j - 1] + 1;
                    int vSubstitution = d[i - 1, j - 1] + cost;

                    //Take the lowest (algorith principle) of our game predictions
                    d[i, j] = Math.Min(Math.Min(vDeletion, vInsertion), vSubstitution);
                }
            }

            //Here's our result our matrix terminal cell value
            return d[lengthS, lengthT];
        }

        /// <summary>
        /// Formats arguments as "(Type)value" joined by a bold rich-text separator, skipping null
        /// entries. For example, [3, "a"] gives "(System.Int32)3&lt;b&gt; ,
        /// &lt;/b&gt;(System.String)a".
        /// </summary>
        public static string MethodArgsToPrettyString(object[] args)
        {
            string result = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null)
                {
                    if (i > 0)
                    {
                        result += "<b> , </b>";
                    }
                    result += "(" + args[i].GetType() + ")" + args[i];
                }
            }
            return result;
        }
        
        //index of method is not suprisingly a problem
        public static int IndexOfMethodName(string[] arr, string methodNameFullWithArgs)
        {
            int index = -1;
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == methodNameFullWithArgs)
                {
                    return i;
                }
            }

            return index;
        }

        /// <summary>
        /// Tries Type.GetType first, then scans every assembly loaded in the current domain and
        /// returns the first match, or null. The name must be namespace-qualified, e.g.
        /// "Game.Difficulty".
        /// </summary>
        public static Type FindType(string qualifiedTypeName)
        {
            Type t = Type.GetType(qualifiedTypeName);

            if (t != null)
            {
                return t;
            }
            else
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = asm.GetType(qualifiedTypeName);
                    if (t != null)
                        return t;
                }

                return null;
            }
        }
    } // end TimelineEzEventsHelper

    /// <summary>
    /// Extension methods
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// With inheritance, a type also matches a list entry it derives from via IsSubclassOf;
        /// otherwise only exact types match.
        /// </summary>
        public static bool AnyMatchWithType(this Type[] list, Type type, bool inheritance)
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (inheritance)
                {
                    if (type == list[i] || type.IsSubclassOf(list[i]))
                    {
                        return true;
                    }
                }
                else
                {
                    if (type == list[i])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first index holding exactly this type that is not already in
        /// valuesAlreadyUsed, so repeated types map to successive slots. For [int, string, int]
        /// with used {0}, asking for int gives 2.
        /// </summary>
        public static int GetIndexOfType(this Type[] list, List<int> valuesAlreadyUsed, Type type)
        {
            int result = -1;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == type && valuesAlreadyUsed.IndexOf(i) == -1)
                {
                    return i;
                }
            }
            return result;
        }

        /// <summary>
        /// Total number of methods across all entries, counting a null method list as 0.
        /// </summary>
        public static int GetTotalMethods(this List<TimelineEzEventsHelper.BehaviourMethodData> list)
        {
            int result = 0;
            foreach (TimelineEzEventsHelper.BehaviourMethodData bmd in list)
            {
                result += bmd.MethodInfos != null ? bmd.MethodInfos.Count : 0 ;
            }
            return result;
        }

        /// <summary>
        /// Returns a flat index that counts methods across all entries in order, matching a name
        /// without arguments. The first overload with that name wins. The index lines up with
        /// GetMethodInfo.
        /// </summary>
        public static int GetMethodInfoIndex(this List<TimelineEzEventsHelper.BehaviourMethodData> list, string name)
        {
            int index = 0;
            foreach (TimelineEzEventsHelper.BehaviourMethodData bmd in list)
            {
                foreach (MethodInfo mi in bmd.MethodInfos)
                {
                    if (mi.DeclaringType + "." + mi.Name == name)
                    {
                        return index;
                    }
                    index++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Inverse of GetMethodInfoIndex: walks the same flat order and returns the method at that
        /// position, or null when the index is out of range.
        /// </summary>
        public static MethodInfo GetMethodInfo(this List<TimelineEzEventsHelper.BehaviourMethodData> list, int index)
        {
            int indexCount = 0;
            foreach (TimelineEzEventsHelper.BehaviourMethodData bmd in list)
            {
                foreach (MethodInfo mi in bmd.MethodInfos)
                {
                    if (indexCount == index)
                    {
                        return mi;
                    }
                    indexCount++;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds display keys "DeclaringType.Name(args)" in the same flat order. With
        /// addFirstNone, a placeholder comes first, so each name's index is one higher than the
        /// matching GetMethodInfo index.
        /// </summary>
        public static List<string> GetAllMethodInfoNames(this List<TimelineEzEventsHelper.BehaviourMethodData> bList, bool addFirstNone)
        {
            List<string> names = new List<string>();

            if (addFirstNone)
                names.Add(" - None - ");

            foreach (TimelineEzEventsHelper.BehaviourMethodData bmd in bList)
            {
                foreach (MethodInfo mi in bmd.MethodInfos)
                {
                    names.Add(mi.DeclaringType + "." + mi.Name + "(" + mi.GetParamatersAsCSV() + ")");
                }
            }

            return names;
        }

        /// <summary>
        /// True only when a single entry holds more than one method with this name. The same name
        /// spread across different objects does not count.
        /// </summary>
        public static bool MethodHasOverloads(this List<TimelineEzEventsHelper.BehaviourMethodData> bList, string handlerKeyNoArgs)
        {
            foreach (TimelineEzEventsHelper.BehaviourMethodData bmd in bList)
            {
                int matches = bmd.MethodInfos.Where(x => x.DeclaringType + "." + x.Name == handlerKeyNoArgs).Count();
                if (matches > 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// Build a CSV of parameters - this is our method overload id. (Apologies to C# as we are not passing by the compiler - but it's ok - innovation doesn't need to be evil)
        public static string GetParamatersAsCSV(this MethodInfo mi)
        {
            // Joins the parameter type names with "," and no spaces, e.g. "Int32,String", which is
            // the form GetEzType and the handler keys expect. A null method or no parameters gives
            // an empty string.
            string result = string.Empty;
            if (mi != null)
            {
                ParameterInfo[] pInfo = mi.GetParameters();
                for (int i = 0; i < pInfo.Length; i++)
                {
                    if (i > 0)
                        result += ",";
                    // Terminal type name - not namespace type - specific for enums
                    result += pInfo[i].GetAsString();
                }
            }
            return result;
        }

        public static string GetAsString(this ParameterInfo pi)
        {
            // Enums use their full name so FindType can locate them; other types use the short
            // name that GetEzType's switch recognises.
            return pi.ParameterType.IsEnum ? pi.ParameterType.FullName : pi.ParameterType.Name;
        }

        public static T[] RemoveAt<T>(this T[] source, int index)
        {
            // Returns a new, shorter array and leaves the source untouched. For example, [a,b,c,d]
            // with index 1 copies [a] and then [c,d], giving [a,c,d].
            T[] dest = new T[source.Length - 1];
            if (index > 0)
                Array.Copy(source, 0, dest, 0, index);

            if (index < source.Length - 1)
                Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

            return dest;
        }

        /// <summary>
        /// Swaps in place and returns the same array instance, not a copy.
        /// </summary>
        public static T[] SwapElement<T>(this T[] array, int oldIndex, int newIndex)
        {
            T aux = array[newIndex];
            array[newIndex] = array[oldIndex];
            array[oldIndex] = aux;

            return array;
        }

        /// <summary>
        /// Converts a serialized argument string to T. Strings are returned as given; null or empty
        /// input, an unsupported T, or too few comma parts all give default(T). The numeric and
        /// bool parsers throw on malformed text.
        /// </summary>
        public static T ToType<T>(this string input)
        {
            Type conversionType = typeof(T);

            if (conversionType == typeof(string))
            {
                return (T)(object)input;
            }
            else
            {
                if (!string.IsNullOrEmpty(input))
                {
                    if (conversionType == typeof(float))
                    {
                        return (T)(object)float.Parse(input);
                    }
                    else if (conversionType == typeof(double))
                    {
                        return (T)(object)double.Parse(input);
                    }
                    else if (conversionType == typeof(uint))
                    {
                        return (T)(object)uint.Parse(input);
                    }
                    else if (conversionType == typeof(int))
                    {
                        return (T)(object)int.Parse(input);
                    }
                    else if (conversionType == typeof(long))
                    {
                        return (T)(object)long.Parse(input);
                    }
                    else if (conversionType == typeof(bool))
                    {
                        return (T)(object)bool.Parse(input);
                    }
                    else if (conversionType == typeof(Vector2))
                    {
                        if (!string.IsNullOrEmpty(input))
                        {
                            // Extra parts beyond the first two are ignored. Each part is parsed as
                            // a float, and float.Parse accepts the spaces around the " , "
                            // separator that GetAsSerializedString writes.
                            string[] Vector2Args = input.Split(',');
                            if (Vector2Args.Length > 1)
                            {
                                return (T)(object)new Vector2(Vector2Args[0].ToType<float>(), Vector2Args[1].ToType<float>());
                            }
                        }
                    }
                    else if (conversionType == typeof(Vector3))
                    {
                        if (!string.IsNullOrEmpty(input))
                        {
                            string[] Vector3Args = input.Split(',');
                            if (Vector3Args.Length > 2)
                            {
                                // Needs at least three comma-separated parts; for example, "1 , 2
                                // , 3" becomes (1, 2, 3).
                                return (T)(object)new Vector3(Vector3Args[0].ToType<float>(), Vector3Args[1].ToType<float>(), Vector3Args[2].ToType<float>());
                            }                                
                        }
                        
                    }
                    else if (conversionType == typeof(Vector4))
                    {
                        if (!string.IsNullOrEmpty(input))
                        {
                            string[] Vector4Args = input.Split(',');
                            if(Vector4Args.Length>3)
                            {
                                return (T)(object)new Vector4(Vector4Args[0].ToType<float>(), Vector4Args[1].ToType<float>(), Vector4Args[2].ToType<float>(), Vector4Args[3].ToType<float>());
                            }
                        }
                    }
                    else if (conversionType == typeof(Color))
                    {
                        if (!string.IsNullOrEmpty(input))
                        {
                            // Components are read in r, g, b, a order, matching
                            // GetAsSerializedString for Color.
                            string[] ColorArgs = input.Split(new char[1] { ',' });
                            if (ColorArgs.Length > 3)
                            {
                                return (T)(object)new Color(ColorArgs[0].ToType<float>(), ColorArgs[1].ToType<float>(), ColorArgs[2].ToType<float>(), ColorArgs[3].ToType<float>());
                            }                                
                        }
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Maps the short type names produced by GetParamatersAsCSV back to types, e.g. "Single"
        /// becomes float and "Object" becomes UnityEngine.Object. Anything else is treated as a
        /// qualified name and looked up with FindType, which may return null.
        /// </summary>
        public static Type GetEzType(this string input)
        {
            Type t = null;
            switch (input)
            {
                case nameof(EzEvent): t = typeof(EzEvent); break;
                case nameof(UnityEngine.Playables.FrameData): t = typeof(UnityEngine.Playables.FrameData); break;
                case nameof(UnityEngine.Object): t = typeof(UnityEngine.Object); break;
                case nameof(String): t = typeof(string); break;
                case nameof(Single): t = typeof(float); break;
                case nameof(Double): t = typeof(double); break;
                case nameof(UInt32): t = typeof(uint); break;
                case nameof(Int32): t = typeof(int); break;
                case nameof(Int64): t = typeof(long); break;
                case nameof(Boolean): t = typeof(bool); break;
                case nameof(Vector2): t = typeof(Vector2); break;
                case nameof(Vector3): t = typeof(Vector3); break;
                case nameof(Vector4): t = typeof(Vector4); break;
                case nameof(Color): t = typeof(Color); break;
                default: t = TimelineEzEventsHelper.FindType(input); break;   
            }

            return t;
        }

        /// <summary>
        /// Writes the components separated by " , ", in the form ToType&lt;Color&gt; splits on
        /// commas. For example, opaque red gives "1 , 0 , 0 , 1".
        /// </summary>
        public static string GetAsSerializedString(this Color c)
        {
            return c.r + " , " + c.g + " , " + c.b + " , " + c.a;
        }

        public static string GetAsSerializedString(this Vector4 v)
        {
            return v.x + " , " + v.y + " , " + v.z + " , " + v.w;
        }

        public static string GetAsSerializedString(this Vector3 v)
        {
            return v.x + " , " + v.y + " , " + v.z;
        }

        public static string GetAsSerializedString(this Vector2 v)
        {
            // For example, (1.5, 2) gives "1.5 , 2", which ToType<Vector2> reads back as the parts
            // "1.5 " and " 2".
            return v.x + " , " + v.y;
        }
    } // end ExtensionMethods
}
