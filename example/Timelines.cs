// Timeline assets as a scene would hold them: EzEvents tracks whose clips call Component.Method(args) at given times, bound on the director that plays them.
using System;
using System.Linq;
using System.Reflection;
using Dalsato.TimelineEzEvents;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public static class Timelines
{
	/// <summary>A clip from start to start+duration that, on entering it, calls target.method(args); args are the values (a UnityEngine.Object goes by exposed reference, enums, numbers, bools, strings, vectors, colours as the clip's text; null for FrameData/EzEvent).</summary>
	public static (double start, double duration, Component target, string method, object[] args) Clip(double start, double duration, Component target, string method, params object[] args)
	{
		return (start, duration, target, method, args);
	}

	/// <summary>Builds a TimelineAsset with one EzEvents track per target GameObject (bound on the director), sets it as the director's asset and returns it.</summary>
	public static TimelineAsset EzEventsTimeline(PlayableDirector director, params (double start, double duration, Component target, string method, object[] args)[] clips)
	{
		var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
		foreach (var group in clips.GroupBy(c => c.target.gameObject))
		{
			var track = timeline.CreateTrack<TimelineEzEventsTrack>();
			director.SetGenericBinding(track, group.Key);
			foreach (var c in group)
			{
				var clip = track.CreateDefaultClip();
				clip.start = c.start;
				clip.duration = c.duration;
				var ez = (TimelineEzEventsClip)clip.asset;
				ez.behaviourTemplate.EventsContainer = new TimelineEzEventsContainer { Events = new[] { Event(c.target, c.method, c.args ?? new object[0]) } };
			}
		}
		director.playableAsset = timeline;
		return timeline;
	}

	/// <summary>An EzEvent whose action slot calls the public method of that name taking these arguments.</summary>
	public static EzEvent Event(Component target, string method, object[] args)
	{
		var mi = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).First(m => m.Name == method && m.GetParameters().Length == args.Length
			&& m.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
		var evt = new EzEvent { ShowFirstComponentOnly = false, ShowBaseMethods = true };
		var exposed = evt.ObjectExposedReferenceManager;
		MainScene.Set(exposed, "methodsExposedInfo", Enumerable.Range(0, 3).Select(_ => new EzEvent.ObjectExposedReferenceManagement.MethodsObjectExposedInfo()).ToArray());
		for (int i = 0; i < 3; i++) evt.MethodConfigurations[i] = new EzEvent.MethodConfiguration { HandlerKey = "", ArgValues = new string[0] };
		evt.MethodConfigurations[1].HandlerKey = mi.DeclaringType + "." + mi.Name + "(" + mi.GetParamatersAsCSV() + ")";
		evt.MethodConfigurations[1].ArgValues = args.Select(Text).ToArray();
		int objects = 0;
		for (int a = 0; a < args.Length; a++)
		{
			if (mi.GetParameters()[a].ParameterType == typeof(UnityEngine.Object)) exposed.Set("", objects++, 0, 1, a, args[a] as UnityEngine.Object);
		}
		return evt;
	}

	static string Text(object arg)
	{
		switch (arg)
		{
			case null: return "";
			case UnityEngine.Object _: return "";
			case Enum e: return Convert.ToInt32(e).ToString();
			case Color c: return c.GetAsSerializedString();
			case Vector2 v: return v.GetAsSerializedString();
			case Vector3 v: return v.GetAsSerializedString();
			case Vector4 v: return v.GetAsSerializedString();
			default: return arg.ToString();
		}
	}
}
