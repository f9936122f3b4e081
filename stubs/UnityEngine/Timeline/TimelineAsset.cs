// Stand-in for UnityEngine.Timeline.TimelineAsset: tracks built in code, compiled into a graph whose clip weights follow the time.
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
					bool active = t >= clip.start && (t < clip.end || (t >= end && clip.end >= end));
					mixer.SetInputWeight(i, active ? 1f : 0f);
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
