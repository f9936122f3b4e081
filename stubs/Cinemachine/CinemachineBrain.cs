// Stand-in for Cinemachine 2.x CinemachineBrain: each LateUpdate makes the top-priority vcam live and moves its camera there, blending position and lens from where it was over m_DefaultBlend.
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
		[NonSerialized] Vector3 blendFrom;
		[NonSerialized] float blendFromSize, blendFromFov, blendStart, blendTime;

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
			Camera cam = OutputCamera;
			if (!ReferenceEquals(best, live))
			{
				CinemachineVirtualCameraBase prev = live;
				live = best;
				// A switch blends from the camera's pose and lens over the blend time; the first camera, a Cut or a time of 0 cuts.
				blendFrom = transform.position;
				blendFromSize = cam.orthographicSize;
				blendFromFov = cam.fieldOfView;
				blendStart = Time.time;
				blendTime = prev != null && m_DefaultBlend.m_Style != CinemachineBlendDefinition.Style.Cut ? m_DefaultBlend.m_Time : 0f;
				m_CameraActivatedEvent.Invoke(best, prev);
			}
			for (int i = 0; i < cameras.Count; i++)
			{
				cameras[i].UpdateCameraState(cam);
			}
			if (live == null)
			{
				return;
			}
			// Eased in and out, the default style that the game keeps.
			float t = blendTime > 0f ? Mathf.Clamp01((Time.time - blendStart) / blendTime) : 1f;
			t = t * t * (3f - 2f * t);
			transform.position = Vector3.Lerp(blendFrom, live.statePosition, t);
			transform.rotation = live.transform.rotation;
			if (cam != null && live is CinemachineVirtualCamera vcam)
			{
				cam.orthographicSize = Mathf.Lerp(blendFromSize, vcam.m_Lens.OrthographicSize, t);
				cam.fieldOfView = Mathf.Lerp(blendFromFov, vcam.m_Lens.FieldOfView, t);
			}
		}
	}
}
