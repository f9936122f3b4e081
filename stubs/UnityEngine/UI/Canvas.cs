// Stand-in for UnityEngine's Canvas, CanvasGroup and RectTransformUtility: canvas data, the canvas's fit to the screen or its camera, and the screen-to-rect-plane math.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public float scaleFactor = 1f;
		public float planeDistance = 100f;
		void OnEnable() { Fit(); }
		void LateUpdate() { Fit(); }
		// A Screen Space - Overlay canvas has the screen's size; a Screen Space - Camera canvas faces its camera at planeDistance, scaled so that its rect fills the view.
		void Fit()
		{
			// The overlay rect takes the raw screen size and scaleFactor is ignored, unlike Unity,
			// which divides the screen size by scaleFactor and scales the canvas by it.
			if (renderMode == RenderMode.ScreenSpaceOverlay) ((RectTransform)transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			// With no worldCamera, a Screen Space - Camera canvas is left untouched here, unlike
			// Unity, which then lays it out like an overlay canvas.
			if (renderMode != RenderMode.ScreenSpaceCamera || worldCamera == null) return;
			Vector3 top = worldCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, planeDistance)), bottom = worldCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, planeDistance));
			transform.position = worldCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, planeDistance));
			transform.rotation = worldCamera.transform.rotation;
			transform.localScale = Vector3.one * ((top - bottom).magnitude / ((RectTransform)transform).rect.height);
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}

	public static class RectTransformUtility
	{
		static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null) return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Vector3 normal = rect.rotation * Vector3.back;
			float den = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(den) < 1e-6f) return false;
			float dist = Vector3.Dot(rect.position - ray.origin, normal) / den;
			if (dist < 0f) return false;
			worldPoint = ray.origin + ray.direction * dist;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
			Vector3 local = rect.InverseTransformPoint(world);
			localPoint = new Vector2(local.x, local.y);
			return true;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}
	}
}
