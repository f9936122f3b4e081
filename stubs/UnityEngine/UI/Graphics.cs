// Stand-in for Unity UI graphics (UIBehaviour, Graphic, Image, RawImage, Text): plain drawing data, nothing rendered.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		public void Clear() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		public bool raycastTarget = true;

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public RectTransform rectTransform => GetComponent<RectTransform>();
		/// <summary>
		/// Both do nothing here; in Unity they mark the graphic for rebuild at the next canvas
		/// update.
		/// </summary>
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;
		public Sprite sprite;
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		[NonSerialized] TextGenerator generator;
		public int fontSize = 14;
		public TextAnchor alignment;

		public virtual string text
		{
			get => m_Text;
			set { m_Text = value ?? ""; generator?.Populate(m_Text, fontSize); }
		}

		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (generator == null) { generator = new TextGenerator(); generator.Populate(m_Text, fontSize); }
				return generator;
			}
		}
	}
}
