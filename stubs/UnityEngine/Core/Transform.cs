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
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				Transform f = null;
				foreach (var c in t.children) if (c.name == part) { f = c; break; }
				if (f == null) return null;
				t = f;
			}
			return t;
		}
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
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		public Vector3 TransformPoint(Vector3 p) { p = lp + lr * Vector3.Scale(ls, p); return parentT == null ? p : parentT.TransformPoint(p); }
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p) { if (parentT != null) p = parentT.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (p - lp), ls); }
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
		public Vector3 TransformVector(Vector3 v) { v = lr * Vector3.Scale(ls, v); return parentT == null ? v : parentT.TransformVector(v); }
		public Vector3 InverseTransformVector(Vector3 v) { if (parentT != null) v = parentT.InverseTransformVector(v); return Div(Quaternion.Inverse(lr) * v, ls); }
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public void Translate(Vector3 translation) => position += TransformDirection(translation);
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Rotate(Vector3 eulers) => localRotation = lr * Quaternion.Euler(eulers);
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
	}

	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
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
			get { var r = AnchorRef; return new Vector2(lp.x - r.x, lp.y - r.y); }
			set { var r = AnchorRef; localPosition = new Vector3(value.x + r.x, value.y + r.y, lp.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get { var a = anchoredPosition; return new Vector3(a.x, a.y, lp.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); lp.z = value.z; }
		}
		void Keep(System.Action f) { var a = anchoredPosition; f(); anchoredPosition = a; }
		public Vector2 anchorMin { get => aMin; set => Keep(() => aMin = value); }
		public Vector2 anchorMax { get => aMax; set => Keep(() => aMax = value); }
		public Vector2 pivot { get => piv; set => Keep(() => piv = value); }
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
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = new Vector3(r.x, r.y, 0);
			fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0);
			fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0);
			fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float s)
		{
			int i = (int)axis; var ps = ParentSize; var v = size;
			if (i == 0) v.x = s - ps.x * (aMax.x - aMin.x); else v.y = s - ps.y * (aMax.y - aMin.y);
			sizeDelta = v;
		}
	}
}
