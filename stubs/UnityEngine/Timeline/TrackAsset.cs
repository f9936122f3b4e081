// Stand-in for UnityEngine.Timeline tracks and clips: TrackAsset, TimelineClip, clip caps and track attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[Flags]
	public enum ClipCaps { None = 0, Extrapolation = 1 << 1, Blending = 1 << 4 }

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	/// <summary>
	/// This interface has no members here, while Unity's IPropertyCollector declares methods such
	/// as AddFromName for recording driven properties.
	/// </summary>
	public interface IPropertyCollector
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public Color color { get; }
		public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		public readonly Type inspectedType;
		public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackBindingTypeAttribute : Attribute
	{
		public readonly Type type;
		public TrackBindingTypeAttribute(Type type) { this.type = type; }
	}

	public class TimelineClip
	{
		internal TimelineClip(TrackAsset track) { parentTrack = track; }
		public TrackAsset parentTrack { get; internal set; }
		public Object asset { get; set; }
		public string displayName { get; set; }
		public double start { get; set; }
		public double duration { get; set; } = 5;
		public double end => start + duration;
		public double clipIn { get; set; }
		public double timeScale { get; set; } = 1;
		public double ToLocalTime(double time) => time < 0 ? time : (time - start) * timeScale + clipIn;
	}

	public abstract class TrackAsset : PlayableAsset
	{
		[SerializeField] bool m_Muted;
		[SerializeField] List<TimelineClip> m_Clips = new List<TimelineClip>();
		internal List<TrackAsset> children = new List<TrackAsset>();

		public bool muted { get => m_Muted; set => m_Muted = value; }
		public PlayableAsset parent { get; internal set; }

		public TimelineAsset timelineAsset
		{
			get
			{
				PlayableAsset p = parent;
				while (p is TrackAsset t)
				{
					p = t.parent;
				}
				return p as TimelineAsset;
			}
		}

		public IEnumerable<TimelineClip> GetClips() => m_Clips.OrderBy(c => c.start).ToArray();

		public TimelineClip CreateDefaultClip()
		{
			var attr = (TrackClipTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TrackClipTypeAttribute), true);
			if (attr == null)
			{
				throw new InvalidOperationException("Track " + GetType().Name + " has no TrackClipType");
			}
			return CreateClipOfType(attr.inspectedType);
		}

		TimelineClip CreateClipOfType(Type type)
		{
			var asset = (PlayableAsset)ScriptableObject.CreateInstance(type);
			double d = asset.duration;
			var clip = new TimelineClip(this) { asset = asset, displayName = type.Name, start = m_Clips.Count == 0 ? 0 : m_Clips.Max(c => c.end) };
			if (d > 0 && !double.IsInfinity(d))
			{
				clip.duration = d;
			}
			m_Clips.Add(clip);
			return clip;
		}

		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Null;

		protected virtual void UpdateDuration()
		{
		}

		public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
		{
		}

		public override IEnumerable<PlayableBinding> outputs => new[] { new PlayableBinding { sourceObject = this, streamName = name } };

		internal Playable Compile(PlayableGraph graph, GameObject go, List<TimelineClip> clips)
		{
			UpdateDuration();
			var list = GetClips().ToList();
			var mixer = CreateTrackMixer(graph, go, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				var p = list[i].asset is PlayableAsset a ? a.CreatePlayable(graph, go) : Playable.Null;
				if (p.node != null)
				{
					p.SetDuration(list[i].duration);
				}
				mixer.node?.Connect(i, p, 0f);
				clips.Add(list[i]);
			}
			return mixer;
		}
	}
}
