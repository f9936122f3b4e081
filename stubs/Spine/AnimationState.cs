// Stand-in for spine-csharp animation playback: animations with a duration, tracks whose entries advance, complete and start queued ones.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public float duration;

		public Animation(string name, float duration)
		{
			Name = name;
			this.duration = duration;
		}

		public string Name { get; }
	}

	public class TrackEntry
	{
		internal TrackEntry next;
		internal float startAt;

		public Animation Animation { get; internal set; }
		public int TrackIndex { get; internal set; }
		public bool Loop { get; set; }
		public float TrackTime { get; set; }
		public float TimeScale { get; set; } = 1f;
		public float Delay { get; internal set; }
		public float AttachmentThreshold { get; set; }
		public float AnimationEnd { get; set; }
		public bool IsComplete => TrackTime >= AnimationEnd;
		public float AnimationTime => Loop ? (AnimationEnd > 0 ? TrackTime % AnimationEnd : 0) : Math.Min(TrackTime, AnimationEnd);
	}

	public class AnimationState
	{
		readonly SkeletonData data;
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public float TimeScale { get; set; } = 1f;

		public AnimationState(SkeletonData data)
		{
			this.data = data;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, find(animationName), loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			TrackEntry e = newEntry(trackIndex, animation, loop);
			while (tracks.Count <= trackIndex)
			{
				tracks.Add(null);
			}
			tracks[trackIndex] = e;
			return e;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			Animation animation = find(animationName);
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				return SetAnimation(trackIndex, animation, loop);
			}
			while (last.next != null)
			{
				last = last.next;
			}
			TrackEntry e = newEntry(trackIndex, animation, loop);
			float end = last.AnimationEnd;
			if (last.Loop && end > 0)
			{
				end *= Math.Max(1f, (float)Math.Ceiling(last.TrackTime / end));
			}
			e.Delay = delay;
			// startAt is always the previous entry's end plus delay, and Delay keeps the raw
			// value; spine-csharp counts a positive delay from the previous entry's start and
			// turns a delay of zero or less into the previous duration minus the mix duration plus
			// delay.
			e.startAt = end + delay;
			last.next = e;
			return e;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < tracks.Count)
			{
				tracks[trackIndex] = null;
			}
		}

		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry e = tracks[i];
				if (e == null)
				{
					continue;
				}
				e.TrackTime += delta * e.TimeScale;
				// A queued entry replaces the current one as soon as track time reaches its start,
				// with no mixing and no Start, Complete or End events, whereas spine-csharp mixes
				// the two and raises those events.
				while (e.next != null && e.TrackTime >= e.next.startAt)
				{
					e.next.TrackTime = e.TrackTime - e.next.startAt;
					e = tracks[i] = e.next;
				}
			}
		}

		Animation find(string animationName)
		{
			Animation animation = data == null ? null : data.FindAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName);
			}
			return animation;
		}

		TrackEntry newEntry(int trackIndex, Animation animation, bool loop)
		{
			if (animation == null)
			{
				throw new ArgumentNullException(nameof(animation));
			}
			return new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop, AnimationEnd = animation.duration };
		}
	}
}
