// Stand-in for Cinemachine 2.x pipeline components and the confiner extension (the camera reads their settings; the confiner keeps the view inside its shape's bounds).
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

		// The shape is read every frame, so no path is cached.
		public void InvalidatePathCache()
		{
		}

		// The camera moved so that its view, of that half height, stays inside the shape's bounds; centred on them where the view is the larger.
		internal Vector3 Confine(Vector3 p, float halfHeight, float aspect)
		{
			Bounds b = m_BoundingShape2D.bounds;
			p.x = Fit(p.x, b.min.x, b.max.x, halfHeight * aspect);
			p.y = Fit(p.y, b.min.y, b.max.y, halfHeight);
			return p;
		}

		static float Fit(float v, float min, float max, float half)
		{
			return max - min < half * 2f ? (min + max) * 0.5f : Mathf.Clamp(v, min + half, max - half);
		}
	}
}
