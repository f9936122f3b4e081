// Stand-in for Cinemachine 2.x CinemachineBrain: each LateUpdate makes the top-priority vcam live (blends are instant) and moves its camera there.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
	[RequireComponent(typeof(Camera))]
	public class CinemachineBrain : MonoBehaviour
	{
		[Serializable]
		public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera>
		{
		}

		public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();
		public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
		[NonSerialized] CinemachineVirtualCameraBase live;

		public ICinemachineCamera ActiveVirtualCamera => live;
		public Camera OutputCamera => GetComponent<Camera>();

		void LateUpdate()
		{
			var cameras = CinemachineCore.Instance.cameras;
			CinemachineVirtualCameraBase best = null;
			foreach (CinemachineVirtualCameraBase v in cameras)
			{
				if (best == null || v.Priority > best.Priority || (v.Priority == best.Priority && v.enableStamp > best.enableStamp))
				{
					best = v;
				}
			}
			if (best == null)
			{
				live = null;
				return;
			}
			if (!ReferenceEquals(best, live))
			{
				CinemachineVirtualCameraBase prev = live;
				live = best;
				m_CameraActivatedEvent.Invoke(best, prev);
			}
			for (int i = 0; i < cameras.Count; i++)
			{
				cameras[i].UpdateCameraState();
			}
			if (live == null)
			{
				return;
			}
			transform.position = live.transform.position;
			transform.rotation = live.transform.rotation;
			Camera cam = OutputCamera;
			if (cam != null && live is CinemachineVirtualCamera vcam)
			{
				cam.orthographicSize = vcam.m_Lens.OrthographicSize;
				cam.fieldOfView = vcam.m_Lens.FieldOfView;
			}
		}
	}
}
