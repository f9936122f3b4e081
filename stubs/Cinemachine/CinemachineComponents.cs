// Stand-in for Cinemachine 2.x pipeline components and the confiner extension (settings only; the transposer is read by the camera).
using UnityEngine;

namespace Cinemachine
{
	public abstract class CinemachineComponentBase : MonoBehaviour
	{
	}

	public class CinemachineFramingTransposer : CinemachineComponentBase
	{
		public Vector3 m_TrackedObjectOffset;
		public float m_XDamping = 1f;
		public float m_ScreenX = 0.5f;
		public float m_ScreenY = 0.5f;
		public float m_CameraDistance = 10f;
	}

	public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
	{
		public float m_AmplitudeGain = 1f;
	}

	public class CinemachineConfiner : MonoBehaviour
	{
		public Collider2D m_BoundingShape2D;

		public void InvalidatePathCache()
		{
		}
	}
}
