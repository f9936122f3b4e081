// Stand-in for spine-unity: SkeletonAnimation advancing its AnimationState in Update, its data asset, and the inspector attributes.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		[NonSerialized] internal SkeletonData skeletonData;

		/// <summary>
		/// Returns whatever was placed in skeletonData and ignores quiet; spine-unity's asset
		/// builds and caches the data from its skeleton and atlas files.
		/// </summary>
		public SkeletonData GetSkeletonData(bool quiet)
		{
			return skeletonData;
		}
	}

	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		[SpineAnimation] [SerializeField] protected string _animationName;
		public bool loop;
		public float timeScale = 1f;
		[NonSerialized] public Skeleton skeleton;
		[NonSerialized] public Spine.AnimationState state;

		public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
		public Spine.AnimationState AnimationState { get { Initialize(false); return state; } }

		public string AnimationName
		{
			get
			{
				TrackEntry e = AnimationState == null ? null : state.GetCurrent(0);
				return e == null ? null : e.Animation.Name;
			}
			set
			{
				_animationName = value;
				if (skeleton != null)
				{
					playAnimationName();
				}
				else
				{
					Initialize(false);
				}
			}
		}

		public void Initialize(bool overwrite)
		{
			if ((skeleton != null && !overwrite) || skeletonDataAsset == null)
			{
				return;
			}
			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
			{
				return;
			}
			skeleton = new Skeleton(data);
			state = new Spine.AnimationState(data);
			playAnimationName();
		}

		void Awake()
		{
			Initialize(false);
		}

		/// <summary>
		/// Only advances the AnimationState and never poses the skeleton, unlike spine-unity, which
		/// also applies the state to the skeleton.
		/// </summary>
		void Update()
		{
			if (state != null)
			{
				state.Update(Time.deltaTime * timeScale);
			}
		}

		void playAnimationName()
		{
			Spine.Animation animation = string.IsNullOrEmpty(_animationName) ? null : skeleton.Data.FindAnimation(_animationName);
			if (animation != null)
			{
				state.SetAnimation(0, animation, loop);
			}
			else
			{
				state.ClearTrack(0);
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineAnimation : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineSlot : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SpineAttachment : Attribute
	{
	}
}
