// Stand-in host, UI part: delivers pointer events to GameObjects as Unity's EventSystem and input module would.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
	public static partial class Player
	{
		static PointerEventData uiPointer;
		static GameObject uiLastPress;

		static PointerEventData UIPointer => uiPointer ??= new PointerEventData(EventSystem.current);

		static partial void ResetUI()
		{
			EventSystem.ResetAll();
			uiPointer = null;
			uiLastPress = null;
		}

		public static bool PointerOverUI => uiPointer != null && uiPointer.pointerEnter != null && uiPointer.pointerEnter.activeInHierarchy;

		/// <summary>
		/// Nothing is raycast here: an active object with an enabled raycast target gets the events
		/// even when covered or off screen, unlike Unity's input module.
		/// </summary>
		static bool Hittable(GameObject go)
		{
			if (go == null || !go.activeInHierarchy) return false;
			Graphic[] graphics = go.GetComponents<Graphic>();
			if (graphics.Length > 0 && !Array.Exists(graphics, g => g.enabled && g.raycastTarget)) return false;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return true;
		}

		static Vector2 ScreenPositionOf(GameObject go)
		{
			Canvas canvas = go.transform.GetComponentInParent<Canvas>();
			Camera cam = canvas == null ? Camera.main : canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
			return RectTransformUtility.WorldToScreenPoint(cam, go.transform.position);
		}

		static void EnterExit(GameObject target)
		{
			PointerEventData e = UIPointer;
			if (target == null || e.pointerEnter == null)
			{
				foreach (GameObject h in e.hovered.ToArray()) ExecuteEvents.Execute(h, e, ExecuteEvents.pointerExitHandler);
				e.hovered.Clear();
				if (target == null) { e.pointerEnter = null; return; }
			}
			if (e.pointerEnter == target) return;
			Transform common = null;
			if (e.pointerEnter != null)
				for (Transform a = e.pointerEnter.transform; a != null && common == null; a = a.parent)
					for (Transform b = target.transform; b != null; b = b.parent)
						if (a == b) { common = a; break; }
			if (e.pointerEnter != null)
				for (Transform t = e.pointerEnter.transform; t != null && t != common; t = t.parent)
				{
					ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerExitHandler);
					e.hovered.Remove(t.gameObject);
				}
			e.pointerEnter = target;
			for (Transform t = target.transform; t != null && t != common; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerEnterHandler);
				e.hovered.Add(t.gameObject);
			}
		}

		public static bool PointerEnter(GameObject go, Vector2? pos = null)
		{
			if (!Hittable(go)) return false;
			UIPointer.position = pos ?? ScreenPositionOf(go);
			EnterExit(go);
			return true;
		}

		public static void PointerExit()
		{
			EnterExit(null);
		}

		public static bool PointerDown(GameObject go, Vector2? pos = null, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			if (!Hittable(go)) return false;
			PointerEventData e = UIPointer;
			Vector2 p = pos ?? ScreenPositionOf(go);
			e.Reset();
			e.button = button;
			e.position = e.pressPosition = p;
			e.delta = Vector2.zero;
			e.eligibleForClick = true;
			e.dragging = false;
			EventSystem es = EventSystem.current;
			if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, e);
			GameObject press = ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
			if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			float now = Time.unscaledTime;
			e.clickCount = press == uiLastPress && now - e.clickTime < 0.3f ? e.clickCount + 1 : 1;
			e.clickTime = now;
			uiLastPress = press;
			e.pointerPress = press;
			e.rawPointerPress = go;
			e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
			if (e.pointerDrag != null) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.initializePotentialDrag);
			return true;
		}

		public static void PointerUp(GameObject over = null, Vector2? pos = null)
		{
			PointerEventData e = UIPointer;
			if (pos.HasValue) { e.delta = pos.Value - e.position; e.position = pos.Value; }
			if (over == null) over = e.rawPointerPress;
			if (!Hittable(over)) over = null;
			ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (e.pointerPress != null && e.pointerPress == clickHandler && e.eligibleForClick)
				ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerClickHandler);
			else if (e.pointerDrag != null && e.dragging)
				ExecuteEvents.ExecuteHierarchy(over, e, ExecuteEvents.dropHandler);
			e.eligibleForClick = false;
			e.pointerPress = e.rawPointerPress = null;
			if (e.pointerDrag != null && e.dragging) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
			e.dragging = false;
			e.pointerDrag = null;
		}

		public static bool Click(GameObject go, Vector2? pos = null, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			if (!PointerDown(go, pos, button)) return false;
			PointerUp(null, pos);
			return true;
		}

		public static bool BeginDrag(GameObject go, Vector2 from, GameObject over = null)
		{
			if (!PointerDown(go, from)) return false;
			PointerEventData e = UIPointer;
			if (over != null) EnterExit(over);
			if (e.pointerDrag == null) return false;
			// Dragging begins at once here; Unity's input module by default waits until the
			// pointer passes the EventSystem's drag threshold.
			ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
			e.dragging = true;
			if (e.pointerPress != e.pointerDrag)
			{
				ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
				e.eligibleForClick = false;
				e.pointerPress = e.rawPointerPress = null;
			}
			return true;
		}

		public static void DragTo(Vector2 pos, GameObject over = null)
		{
			PointerEventData e = UIPointer;
			e.delta = pos - e.position;
			e.position = pos;
			if (over != null) EnterExit(over);
			if (e.dragging && e.pointerDrag != null) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
		}

		public static void EndDrag(Vector2 pos, GameObject dropOn = null)
		{
			PointerUp(dropOn, pos);
		}

		public static bool Drag(GameObject go, Vector2 from, Vector2 to, int steps = 5, Action<Vector2> movePointer = null, GameObject dropOn = null)
		{
			movePointer?.Invoke(from);
			if (!BeginDrag(go, from)) { PointerUp(null, from); return false; }
			for (int i = 1; i <= steps; i++)
			{
				Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
				movePointer?.Invoke(p);
				Frame();
				DragTo(p);
			}
			EndDrag(to, dropOn);
			return true;
		}
	}
}
