// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, siblings, local/world TRS chain, plain rect maths.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 lp = Vector3.zero, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		public bool hasChanged { get; set; } = true;

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent a transform to its own child."); return; }
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			var scene = root.go.sceneData;
			if (parentT != null) parentT.children.Remove(this); else scene.roots.Remove(go);
			parentT = p;
			if (p != null) p.children.Add(this); else { go.sceneData = scene; scene.roots.Add(go); }
			if (worldPositionStays) { position = wp; rotation = wr; ls = p == null ? ws : Div(ws, p.lossyScale); }
			hasChanged = true;
			bool now = go.activeInHierarchy;
			if (was != now) { if (now) World.Activate(go); else World.Deactivate(go); }
		}
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : root.go.sceneData.roots.IndexOf(go);
		public void SetSiblingIndex(int index)
		{
			if (parentT != null) Move(parentT.children, this, index); else Move(go.sceneData.roots, go, index);
		}
		static void Move<T>(List<T> l, T x, int i) { l.Remove(x); l.Insert(System.Math.Max(0, System.Math.Min(i, l.Count)), x); }
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }

		public Vector3 localPosition { get => lp; set { lp = value; hasChanged = true; } }
		public Quaternion localRotation { get => lr; set { lr = value; hasChanged = true; } }
		public Vector3 localScale { get => ls; set { ls = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => parentT == null ? lp : parentT.TransformPoint(lp);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? lr : parentT.rotation * lr;
			set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		/// <summary>
		/// Multiplies the local scales component by component and ignores rotation; Unity derives
		/// lossyScale from the world matrix, so results differ under rotated parents with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		public Vector3 TransformPoint(Vector3 p) { p = lp + lr * Vector3.Scale(ls, p); return parentT == null ? p : parentT.TransformPoint(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { if (parentT != null) p = parentT.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (p - lp), ls); }
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public void Translate(Vector3 translation) => position += TransformDirection(translation);
	}

	public partial class RectTransform : Transform
	{
		internal Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100);

		Vector2 ParentSize => parentT is RectTransform p ? p.rect.size : Vector2.zero;
		Vector2 AnchorRef
		{
			get
			{
				if (!(parentT is RectTransform p)) return Vector2.zero;
				var r = p.rect; var a = aMin + Vector2.Scale(aMax - aMin, piv);
				return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
			}
		}
		public Vector2 anchoredPosition
		{
			// Derived from the stored localPosition, so when the parent's rect changes,
			// localPosition stays and anchoredPosition shifts; Unity keeps anchoredPosition and
			// moves the child instead.
			get { var r = AnchorRef; return new Vector2(lp.x - r.x, lp.y - r.y); }
			set { var r = AnchorRef; localPosition = new Vector3(value.x + r.x, value.y + r.y, lp.z); }
		}
		public Vector2 sizeDelta { get => size; set { size = value; hasChanged = true; } }
		public Rect rect
		{
			get
			{
				var s = size + Vector2.Scale(ParentSize, aMax - aMin);
				return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
			}
		}
		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(size, piv);
			set { var d = value - offsetMin; size -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - piv); }
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(size, Vector2.one - piv);
			set { var d = value - offsetMax; size += d; anchoredPosition += Vector2.Scale(d, piv); }
		}
	}
}
