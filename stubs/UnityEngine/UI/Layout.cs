// Stand-in for Unity UI layout and scrolling: plain layout data; rebuilding is a no-op.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition;
		public RectTransform content;
		[System.NonSerialized] bool dragging;
		public virtual void CalculateLayoutInputVertical() { }
		// A drag moves the content with the pointer.
		public virtual void OnBeginDrag(PointerEventData eventData) { dragging = true; }
		public virtual void OnDrag(PointerEventData eventData) { if (dragging && content != null) content.anchoredPosition += eventData.delta; }
		public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
		public virtual void CalculateLayoutInputHorizontal() { }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
		public Vector2 spacing;
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout;
		public float preferredWidth = -1f;
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Both do nothing here; Unity recomputes the layout at once or at the next canvas update.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
