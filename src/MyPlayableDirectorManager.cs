/*
 * A scene component that acts as a target for methods fired by timeline events and by its own
 * events container. Awake caches the director, initializes the container and, on debug builds
 * only, subscribes to the debugger so each logged invocation is shown in the UI text. Start then
 * fires the container once and plays the director, so Init must run before InvokeEvents. The move
 * and colour methods map the director time to a fraction of the linked clip and pass it through a
 * curve. The other methods pause, seek, start particles or return a condition result.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;
using Dalsato.TimelineEzEvents;
using Dalsato.TimelineEzEvents.Debugging;

/// <summary>
///     Script used as a target to fire methods throug the PlayableDirector Manager API
/// </summary>
public class MyPlayableDirectorManager : MonoBehaviour
{
    public enum ResultEnum
    {
        IsTrue,
        IsFalse
    }

    public enum MyEnum
    {
        One,
        Two,
        Three
    }

    private PlayableDirector director;
    public Text OutputText;
    public AnimationCurve SphereMoveCurve;
    public TimelineEzEventsContainer MyCustomEventsContainer;
    private Material tempMaterial;


    private void Awake()
    {
        //Cache the playable director script on Awake because we need it to run some methods
        director = GetComponent<PlayableDirector>();
        // Init sizes the results array and resolves each event's methods. Events must already be
        // non-null, because its Length is read.
        MyCustomEventsContainer.Init();
        if (Debug.isDebugBuild)
        {
            // The static debugger delegate keeps a reference to this component after subscription.
            TimelineEzEventsDebugger.AddListener_OnMethodInvoke(onMethodCalled);
        }
        else
        {
            OutputText.text = "Logs are visible on Development builds only";
        }
    }

    private void Start()
    {
        MyCustomEventsContainer.InvokeEvents();
        director.Play();
    }

    public void MoveMyObject(FrameData frameData, EzEvent ezEvent, Object myObj, Vector3 startPos, Vector3 endPos)
    {
        var myObject = myObj as GameObject;
        // The time is normalised within the clip. For example, with a clip starting at 2 s and
        // lasting 4 s, a director time of 3 s gives a local time of 1 and a value of 0.25.
        // LinkedEzClip, its LinkedTimelineClip and LinkedPlayableDirector must all be set.
        float normalizedTime =
            (float)
            (ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) /
             ezEvent.LinkedEzClip.LinkedTimelineClip.duration);
        float curveEval = SphereMoveCurve.Evaluate(normalizedTime);
        // A curve value of 0 gives startPos and 1 gives endPos. Curve values outside 0 to 1 are
        // not clamped, so the object overshoots the segment.
        myObject.transform.position = startPos + (endPos - startPos) * curveEval;
    }

    public void ColorMyObject(FrameData frameData, EzEvent ezEvent, Object myObj, Color startColor, Color endColor)
    {
        var myObject = myObj as GameObject;
        float normalizedTime =
            (float)
            (ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) /
             ezEvent.LinkedEzClip.LinkedTimelineClip.duration);
        float curveEval = SphereMoveCurve.Evaluate(normalizedTime);
        // A material copy is created when the object's renderer does not hold the cached one yet
        // and reused, so later frames on the same object only change its colour.
        if (tempMaterial == null || myObject.GetComponent<Renderer>().sharedMaterial != tempMaterial)
        {
            tempMaterial = new Material(myObject.GetComponent<Renderer>().sharedMaterial);
        }
        myObject.GetComponent<Renderer>().material = tempMaterial;
        // Color.Lerp clamps curveEval to the range 0 to 1, unlike the unclamped position above.
        tempMaterial.color = Color.Lerp(startColor, endColor, curveEval);
    }

    /// <summary>
    /// Returns a bool, so it qualifies as the first, bool-typed method slot that EzEvent.Init
    /// resolves.
    /// </summary>
    public bool CheckMyCondition(ResultEnum result)
    {
        if (result == ResultEnum.IsTrue)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void GoToTime(float seconds, bool relative)
    {
        TimelineEzEventsHelper.TimelineGoToTime(director, seconds, relative);
    }

    public void PauseTimeline(EzEvent ezEvent, float seconds, bool resumeThen, bool moveToClipStart)
    {
        director.Pause();
        // The seek is skipped when the event has no linked clip, which is the case for events
        // initialized through the container.
        if (moveToClipStart && ezEvent.LinkedEzClip != null)
        {
            director.time = ezEvent.LinkedEzClip.LinkedTimelineClip.start;
        }
        if (resumeThen)
        {
            // WaitForSeconds counts scaled time, so a time scale of zero never resumes the
            // director.
            StartCoroutine(waitAndResume(seconds));
        }
    }

    private System.Collections.IEnumerator waitAndResume(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        director.Resume();
    }

    public void StartEmission(Object myObj)
    {
        var myObject = myObj as GameObject;
        ParticleSystem ps = myObject.GetComponent<ParticleSystem>();
        ps.Play();
    }

    public static void ExampleStaticMethod(Object myObject, string myString)
    {
    }

    public void ExampleMethod(FrameData frameData, Color myColor, uint myUint, long myLong, string myString,
        Object myObject, Object someOtherObject)
    {
        //Do anything
    }
    
    /// <summary>
    /// Replaces the text with the latest message instead of appending, so only the most recent
    /// invocation is visible.
    /// </summary>
    void onMethodCalled(object sender, TimelineEzEventsDebugger.MethodInvokeEventArg e)
    {
        if (OutputText != null)
        {
            OutputText.text = e.outputText + "\n";
        }
    }
}
