// Stand-in for UnityEngine rendering data: Renderer kinds, Material, Shader, textures, Sprite, ParticleSystem (plain data, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		/// <summary>
		/// Returns a shader for any name here; Unity returns null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public partial class Material : Object
	{
		public Shader shader;
		Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Props = new Dictionary<string, object>(source.m_Props);
		}
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		/// <summary>
		/// True here only for properties set on this material; Unity asks the shader, so declared
		/// but unset properties count.
		/// </summary>
		public bool HasProperty(string name) => m_Props.ContainsKey(name);
		public void SetColor(string name, Color value) => m_Props[name] = value;
		public Color GetColor(string name) => m_Props.TryGetValue(name, out object v) && v is Color c ? c : default;
		public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST.offset"] = value;
	}

	public partial class Texture : Object
	{
		[SerializeField] protected int m_Width, m_Height;
	}

	public partial class Texture2D : Texture
	{
		public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
	}

	public partial class RenderTexture : Texture
	{
	}

	public partial class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) => new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_PixelsPerUnit = pixelsPerUnit };
		public Texture2D texture => m_Texture;
		public Bounds bounds => new Bounds((m_Rect.size / 2 - m_Pivot) / m_PixelsPerUnit, (Vector3)(m_Rect.size / m_PixelsPerUnit) + new Vector3(0, 0, 0.2f));
	}

	public partial class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		public int sortingOrder;
		public Material sharedMaterial;
		[NonSerialized] Material m_Instance;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public Material material
		{
			get
			{
				if (m_Instance == null || m_Instance != sharedMaterial)
				{
					if (sharedMaterial == null)
						return null;
					m_Instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
					sharedMaterial = m_Instance;
				}
				return m_Instance;
			}
			set { sharedMaterial = m_Instance = value; }
		}
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public partial class MeshFilter : Component
	{
	}

	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public SpriteRenderer() { Material m = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }; m.color = Color.white; sharedMaterial = m; }
	}

	public partial class TrailRenderer : Renderer
	{
		public bool emitting = true;
		public Gradient colorGradient = new Gradient();
		/// <summary>
		/// Empty here; in Unity it removes every point of the trail.
		/// </summary>
		public void Clear() { }
	}

	public partial class ParticleSystem : Component
	{
		[NonSerialized] bool m_Playing;
		public float playbackSpeed = 1;
		public bool isPlaying => m_Playing;
		public void Play() => Play(true);
		public void Play(bool withChildren) { m_Playing = true; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_Playing = true; }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { m_Playing = false; if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_Playing = false; }
		/// <summary>
		/// Empty here; in Unity it removes all live particles.
		/// </summary>
		public void Clear() { }
	}
}
