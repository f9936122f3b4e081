// Stand-in host part for Cinemachine and Spine: clears the virtual camera registry; wraps code-built Spine data in a data asset.
using Spine;
using Spine.Unity;
using UnityEngine;

namespace StandIn
{
	public static partial class Player
	{
		static partial void ResetPkg1()
		{
			Cinemachine.CinemachineCore.Reset();
		}

		public static SkeletonDataAsset CreateSkeletonDataAsset(SkeletonData data)
		{
			SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			asset.skeletonData = data;
			return asset;
		}
	}
}
