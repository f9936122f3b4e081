// Stand-in for UnityEngine.Timeline.TimelineAsset: tracks built in code, compiled into a graph whose clip weights follow the time (cross-fading over overlaps where clips blend).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	public class TimelineAsset : PlayableAsset
	{
		[SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();

		public override double duration => GetOutputTracks().Where(t => !t.muted).SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0).Max();
		public int outputTrackCount => GetOutputTracks().Count();
		public TrackAsset GetOutputTrack(int index) => GetOutputTracks().ElementAtOrDefault(index);
		public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks.SelectMany(Flatten).ToArray();
		static IEnumerable<TrackAsset> Flatten(TrackAsset t) => new[] { t }.Concat(t.children.SelectMany(Flatten));
		public override IEnumerable<PlayableBinding> outputs => GetOutputTracks().SelectMany(t => t.outputs);

		public TrackAsset CreateTrack(Type type, TrackAsset parent, string name)
		{
			var track = (TrackAsset)ScriptableObject.CreateInstance(type);
			track.name = string.IsNullOrEmpty(name) ? type.Name : name;
			track.parent = parent != null ? parent : this;
			(parent != null ? parent.children : m_Tracks).Add(track);
			return track;
		}

		public T CreateTrack<T>(string trackName = null) where T : TrackAsset, new() => (T)CreateTrack(typeof(T), null, trackName);

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			var runner = new TimelineRunner { timeline = this };
			var root = ScriptPlayable<TimelineRunner>.Create(graph, runner);
			foreach (var track in GetOutputTracks())
			{
				if (!track.muted)
				{
					var clips = new List<TimelineClip>();
					var mixer = track.Compile(graph, go, clips);
					graph.AddOutput(track, mixer);
					if (!mixer.IsNull())
					{
						runner.tracks.Add(new KeyValuePair<Playable, List<TimelineClip>>(mixer, clips));
					}
				}
			}
			return root;
		}
	}

	internal class TimelineRunner : PlayableBehaviour
	{
		public TimelineAsset timeline;
		public List<KeyValuePair<Playable, List<TimelineClip>>> tracks = new List<KeyValuePair<Playable, List<TimelineClip>>>();

		public override void PrepareFrame(Playable playable, FrameData info)
		{
			double t = playable.GetTime(), end = timeline.duration;
			foreach (var track in tracks)
			{
				var mixer = track.Key;
				mixer.SetTime(t);
				for (int i = 0; i < track.Value.Count && i < mixer.GetInputCount(); i++)
				{
					var clip = track.Value[i];
					// A clip takes weight only inside its own range, plus the clip reaching the
					// timeline's end while time sits there. Unity's clips can also hold, loop or
					// ping-pong outside their range when the asset has Extrapolation caps.
					bool active = t >= clip.start && (t < clip.end || (t >= end && clip.end >= end));
					double w = active ? 1 : 0, fadeIn = track.Value.Take(i).Select(c => c.end).DefaultIfEmpty(clip.start).Max(), fadeOut = i + 1 < track.Value.Count ? track.Value[i + 1].start : clip.end;
					if (active && clip.asset is ITimelineClipAsset a && (a.clipCaps & ClipCaps.Blending) != 0)
					{
						// cross-fade over the overlaps with the clips before and after: linear weights that add up to 1
						w *= (t < fadeIn ? (t - clip.start) / (fadeIn - clip.start) : 1) * (t > fadeOut && fadeOut < clip.end ? (clip.end - t) / (clip.end - fadeOut) : 1);
					}
					mixer.SetInputWeight(i, (float)w);
					var input = mixer.GetInput(i);
					if (active && !input.IsNull())
					{
						input.SetTime(clip.ToLocalTime(t));
					}
				}
			}
		}
	}
}
