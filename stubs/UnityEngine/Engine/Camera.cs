// Stand-in for UnityEngine Camera (orthographic and perspective screen/viewport/world conversions; a render step that draws nothing but calls OnRenderImage), Graphics and GL (no-ops).
using System;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		float fixedAspect;
		bool hasFixedAspect;
		public float aspect { get { Rect r = pixelRect; return hasFixedAspect ? fixedAspect : r.width / r.height; } set { fixedAspect = value; hasFixedAspect = true; } }
		public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}
		// Draws nothing; then hands a source and a destination texture to OnRenderImage of the enabled behaviours on the camera's object.
		public void Render()
		{
			foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = b.isActiveAndEnabled ? b.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null) : null;
				try { m?.Invoke(b, new object[] { new RenderTexture(), new RenderTexture() }); }
				catch (Exception e) { World.Report(e); }
			}
		}
		// The frame's render step, after LateUpdate: every enabled camera renders.
		internal static void RenderAll()
		{
			foreach (Behaviour b in World.behaviours.ToArray())
				if (b is Camera c && c.isActiveAndEnabled) c.Render();
		}
		float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		Vector3 Forward => transform.rotation * new Vector3(0f, 0f, 1f);
		public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			return transform.position + transform.rotation * new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Quaternion q = transform.rotation;
			Vector3 l = new Quaternion(-q.x, -q.y, -q.z, q.w) * (p - transform.position);
			float h = HalfHeight(l.z);
			return new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(o, orthographic ? Forward : (o - transform.position).normalized);
		}
		public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
	}

	public static partial class Graphics
	{
		/// <summary>
		/// Empty body, so dest is left as it was. In Unity, Blit draws source into dest through the
		/// material's shader.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static partial class GL
	{
		/// <summary>
		/// Does nothing. Unity's GL.Clear clears the depth, the color or both of the active render
		/// target.
		/// </summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
