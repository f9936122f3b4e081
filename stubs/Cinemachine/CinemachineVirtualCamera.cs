// Stand-in for Cinemachine 2.x virtual cameras: register while enabled; the framing transposer places the camera so that its Follow target shows at the screen position; the confiner keeps the view inside its shape.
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
		[NonSerialized] internal Vector3 statePosition;

		public int Priority { get { return m_Priority; } set { m_Priority = value; } }
		public GameObject VirtualCameraGameObject => gameObject;
		public bool PreviousStateIsValid { get; set; }

		public virtual void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
		{
		}

		internal virtual void UpdateCameraState(Camera output)
		{
			statePosition = transform.position;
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

		internal override void UpdateCameraState(Camera output)
		{
			CinemachineFramingTransposer ft = GetCinemachineComponent<CinemachineFramingTransposer>();
			if (ft != null && ft.enabled && m_Follow != null)
			{
				// The target shows at (m_ScreenX, m_ScreenY) of the view, measured from its top left corner.
				float h = HalfHeight(output, ft.m_CameraDistance);
				Vector3 p = m_Follow.position + ft.m_TrackedObjectOffset;
				p.x -= (ft.m_ScreenX * 2f - 1f) * h * output.aspect;
				p.y += (ft.m_ScreenY * 2f - 1f) * h;
				p.z -= ft.m_CameraDistance;
				transform.position = p;
			}
			statePosition = transform.position;
			CinemachineConfiner confiner = GetComponent<CinemachineConfiner>();
			if (confiner != null && confiner.enabled && confiner.m_BoundingShape2D != null)
			{
				statePosition = confiner.Confine(statePosition, HalfHeight(output, confiner.m_BoundingShape2D.transform.position.z - statePosition.z), output.aspect);
			}
			PreviousStateIsValid = true;
		}

		// Half the view's height at that distance, with the output camera's projection.
		float HalfHeight(Camera output, float distance)
		{
			return output.orthographic ? m_Lens.OrthographicSize : distance * Mathf.Tan(m_Lens.FieldOfView * 0.5f * Mathf.Deg2Rad);
		}
	}
}
