// Stand-in for Cinemachine 2.x virtual cameras: register while enabled; the framing transposer places the camera at its Follow target.
using System;
using UnityEngine;

namespace Cinemachine
{
	[Serializable]
	public struct LensSettings
	{
		public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f };

		public float FieldOfView;
		public float OrthographicSize;
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
	{
		public int m_Priority = 10;
		[NonSerialized] internal int enableStamp;

		public int Priority { get { return m_Priority; } set { m_Priority = value; } }
		public GameObject VirtualCameraGameObject => gameObject;
		public bool PreviousStateIsValid { get; set; }

		public virtual void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
		{
		}

		internal virtual void UpdateCameraState()
		{
		}

		protected virtual void OnEnable()
		{
			enableStamp = ++CinemachineCore.Instance.enableCount;
			CinemachineCore.Instance.cameras.Add(this);
		}

		protected virtual void OnDisable()
		{
			CinemachineCore.Instance.cameras.Remove(this);
		}
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public Transform m_Follow;
		public LensSettings m_Lens = LensSettings.Default;

		public Transform Follow { get { return m_Follow; } set { m_Follow = value; } }

		public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
		{
			return GetComponentInChildren<T>(true);
		}

		public override void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
		{
			if (target != null && target == m_Follow)
			{
				transform.position += positionDelta;
			}
		}

		internal override void UpdateCameraState()
		{
			CinemachineFramingTransposer ft = GetCinemachineComponent<CinemachineFramingTransposer>();
			if (ft != null && ft.enabled && m_Follow != null)
			{
				Vector3 p = m_Follow.position + ft.m_TrackedObjectOffset;
				p.z -= ft.m_CameraDistance;
				transform.position = p;
			}
			PreviousStateIsValid = true;
		}
	}
}
