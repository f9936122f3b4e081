using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems; 

[RequireComponent(typeof(CanvasGroup))]
public class GuiDragAndDropElementBase : GuiComponent, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler {

	public enum DragModeEnum {
		None,
		Move,		// moves the element during start while setting it's original parent
		Ghost		// creates a ghost element on dragging start, gets destroyed on ending operation (drag release)
	}

	public enum DragParentModeEnum {
		None,
		AlwaysUnParent,
		UnParentIfOutsideSpecific
	}

	public enum DragAlphaModeEnum {
		Unchanged,
		Set
	}

	public bool DontApply;							// just in certain case like scroll list viewers

	public DragModeEnum DragMode;					// defines the operational method of dragging
	public DragParentModeEnum DragUnParentMode;	// defines the operational method of parenting during dragging
	public bool DragLockX;							// (not affecting local re/-stored position)
	public bool DragLockY;							// (not affecting local re/-stored position)
	
	private bool _dragDisabled;						// disables any dragging for this element
	public float DragDistanceEventThreshold;		// distance needed for callback 

	public bool DragLimitsXLeftEnabled;			// enables left limits for local position both x and y (right + bottom are not needed)
	public bool DragLimitsXRightEnabled;
	public bool DragLimitsYTopEnabled;
	public bool DragLimitsYBottomEnabled;		// top or bottom behind the Y as dragging on Y might be initiated in both directions
	public Vector2 DragLocalLimitsTopLeft;			// local limits position to not go any further
	public Vector2 DragLocalLimitsBottomRight;	// local limits position to not go any further

	public bool DragCenterAlignToDragHighlightImg;	// drag cursor is not the actual center of the object but graphical asset as listed in "DragHighlightImage"

	public DragAlphaModeEnum DragAlphaMode;			// if alpha should be modified during drag mode
	public float DragAlpha = 0.5f;					// in case DragAlphaMode is set to "set" will apply this value during dragging
	protected float originalAlpha;					// value is stored for resetting after drag mode is over

	protected Transform insideCheckTransform;		// if dragging is inside this elements tree explicitly the "outParent" will be defined as the parent at dragging
	protected Transform outParent;					// if dragging is outside this elements tree explicitly the "outParent" will be defined as the parent at dragging

	protected GameObject dragClonedObject;

	protected bool			_isDragging;

	public Image			HighLightDragImage;				// can be a transparent png for making the drag visually more significant like a "bagging bag"	
	public GameObject		HoverGameObject;				// anything that should be shown but not more while element is hovered
	public GameObject[]		OnDragShowOnlyObjects;		// array of gameobject's that should be shown but not more while element is dragged
	protected List<Transform> hideObjectsOnDrag;			// gathers all other not in OnDragShowOnlyObjects's array listed gameObjects during dragging 

	protected ScrollRect	parentScrollRect;

	protected bool			reachedDragLimitXLeft;		// flags for calling limit reach once
	protected bool			reachedDragLimitXRight;		// flags for calling limit reach once
	protected bool			reachedDragLimitYTop;			// flags for calling limit reach once
	protected bool			reachedDragLimitYBottom;		// flags for calling limit reach once

	protected float			dragTotalDistance;			// for event callback DragDistanceEventThreshold

	// event handling
	protected EventHandler	eventHandler_DragBegin;
	protected EventHandler	eventHandler_Dragging;
	protected EventHandler	eventHandler_DragEnd;

	protected EventHandler eventHandler_DragAnyLimitReached;
	protected EventHandler eventHandler_DragLimitTopReached;
	protected EventHandler eventHandler_DragLimitBottomReached;
	protected EventHandler eventHandler_DragLimitLeftReached;
	protected EventHandler eventHandler_DragLimitRightReached;
	
	protected EventHandler	eventHandler_DragDistanceThresholdReached;

	// drag start positioning to close the gap between the cursor and the center of the element (start drag pos + start offset = dragging pos)
	protected Vector3 dragStartWorldPosition;
	protected Vector3 dragStartWorldOffset;

	[System.NonSerialized] public Vector3 WantedDragWorldPos;	// wanted dragging screen position recalculated for limits + locks
	[System.NonSerialized] public Vector3 WantedDragLocalPos;		// wanted dragging local position recalculated for limits + locks

	//---------------------------------------------------------------------------------------------------
	//	SETUP
	//--------------------------------------------------------------------------------------------------->

	public override void Init(params object[] objs) {
       
		base.Init(objs);

		
		// exception handling
		IsDragging = false;
		if (HoverGameObject != null) HoverGameObject.gameObject.SetActive(false);
		canvasGroup.blocksRaycasts = true;
		originalAlpha = canvasGroup.alpha;
		parentScrollRect = GetComponentInParent<ScrollRect>();

		// cache child objects in gui-element to object-array
		if (OnDragShowOnlyObjects.Length > 0) hideObjectsOnDrag = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			bool found = false;

			for (int j = 0; j < OnDragShowOnlyObjects.Length; j++) {
				if( t.gameObject == OnDragShowOnlyObjects[j] ) {
					found = true;
					break; 
				}
			}

			if (found == false && t.gameObject.activeSelf == true && hideObjectsOnDrag != null) {
				hideObjectsOnDrag.Add(t);
			}
		}

	}

	public override void Configure(params object[] objs) {
		IsDragging = false;

		// get data from param obj array
		outParent				= (Transform)objs[0];
		// objs needs at least two Transforms: index 0 is outParent and index 1 is
		// insideCheckTransform.
		insideCheckTransform	= (Transform)objs[1];
	}

	public bool IsDragging {
		get { return _isDragging; }
		// Raycasts are turned off while dragging so the pointer can reach drop targets beneath the
		// element.
		set {_isDragging = value; canvasGroup.blocksRaycasts = !value; Main.Instance.GuiManager.SetComponentDraggingStatus(this, value); }
	}

	public bool DragDisabled {
		get { return _dragDisabled; }
		// Changing this flag clears the limit-reached flags and the summed distance.
		set { resetLimitReachFlagsAndDistance();  _dragDisabled = value; }
	}

	public void AddDragBeginListener(EventHandler callback) {
		eventHandler_DragBegin += callback;
	}

	public void AddDraggingListener(EventHandler callback) {
		eventHandler_Dragging += callback;
	}

	public void AddDragEndListener(EventHandler callback) {
		eventHandler_DragEnd += callback;
	}

	public void AddDragPositionAnyLimitReachedListener(EventHandler callback) {
		resetLimitReachFlagsAndDistance();
		eventHandler_DragAnyLimitReached += callback;
	}

	public void AddDragPositionLimitTopReachedListener(EventHandler callback) {
		resetLimitReachFlagsAndDistance();
		eventHandler_DragLimitTopReached += callback;
	}

	public void AddDragPositionLimitBottomReachedListener(EventHandler callback) {
		resetLimitReachFlagsAndDistance();
		eventHandler_DragLimitBottomReached += callback;
	}

	public void AddDragPositionLimitLeftReachedListener(EventHandler callback) {
		resetLimitReachFlagsAndDistance();
		eventHandler_DragLimitLeftReached += callback;
	}

	public void AddDragPositionLimitRightReachedListener(EventHandler callback) {
		resetLimitReachFlagsAndDistance();
		eventHandler_DragLimitRightReached += callback;
	}

	public void AddDragDistanceThresholdReachedListener(float distanceThreshold, EventHandler callback) {
		resetLimitReachFlagsAndDistance();
		DragDistanceEventThreshold = distanceThreshold;
		eventHandler_DragDistanceThresholdReached += callback;
	}

	private void resetLimitReachFlagsAndDistance() {
		this.dragTotalDistance = 0;
		reachedDragLimitXLeft = reachedDragLimitXRight = reachedDragLimitYTop = reachedDragLimitYBottom = false;
	}  

	//---------------------------------------------------------------------------------------------------
	//	HOVER METHODS
	//--------------------------------------------------------------------------------------------------->
	public override void OnPointerEnter(PointerEventData eventData) {
		base.OnPointerEnter(eventData);

		if (HoverGameObject != null) HoverGameObject.gameObject.SetActive(true);
	}

	public override void OnPointerExit(PointerEventData eventData) {
		base.OnPointerExit(eventData);

		if (HoverGameObject != null) HoverGameObject.gameObject.SetActive(false);
	}


	//---------------------------------------------------------------------------------------------------
	//	DRAG METHODS
	//--------------------------------------------------------------------------------------------------->
	public virtual void OnBeginDrag(PointerEventData eventData) {
		
		if (DragDisabled || DragMode == DragModeEnum.None) {
			// When dragging is off, the drag events are passed on to the parent ScrollRect so the
			// list can still scroll.
			if (parentScrollRect != null) parentScrollRect.SendMessage("OnBeginDrag", eventData);
			return; 
		}
		IsDragging = true;
		// exception
		if (DragAlphaMode == DragAlphaModeEnum.Set) canvasGroup.alpha = DragAlpha;
		
		// The sibling index is saved before any reparenting, and OnEndDrag puts it back.
		siblingIndexBackUp = transform.GetSiblingIndex();

		CalculateDragStartOffset(transform);
		
		switch (DragMode) {
			case DragModeEnum.Move:
				
				break;

			case DragModeEnum.Ghost:
				
				// The ghost copy takes the element's slot in the same parent, so the layout keeps
				// its gap while the original is dragged.
				dragClonedObject = Instantiate(this.gameObject, transform.position, transform.rotation, transform.parent);
				dragClonedObject.transform.SetSiblingIndex(transform.GetSiblingIndex());
				break;
		}

		switch (DragUnParentMode) {
			case DragParentModeEnum.AlwaysUnParent:
				if (transform.parent != outParent) transform.SetParent(outParent, true);
				break;

			case DragParentModeEnum.UnParentIfOutsideSpecific:

				// Unparenting depends on whether insideCheckTransform is among the hovered
				// objects, so Configure must have supplied it before the drag starts.
				if (eventData.hovered.IndexOf(insideCheckTransform.gameObject) == -1) {
					if (transform.parent != outParent) transform.SetParent(outParent, true);
				} else {
					if (transform.parent != originalParent) transform.SetParent(originalParent, true);
				}
				break;
		}

		

		manageDraggingVisibleObjects(true);

		// callback
        if (eventHandler_DragBegin != null) eventHandler_DragBegin(this, null);
	}

	public virtual void OnDrag(PointerEventData eventData) {
		// exceptions
		if (IsDragging == false || DragDisabled || DragMode == DragModeEnum.None) {
			if (parentScrollRect != null) parentScrollRect.SendMessage("OnDrag", eventData);
			return;
		}

		
		// react depending on drag parent mode
		switch (DragUnParentMode) {
			case DragParentModeEnum.AlwaysUnParent:
				
				break;

			case DragParentModeEnum.UnParentIfOutsideSpecific:

				// The parent is checked again on every drag step, so the element can move between
				// outParent and originalParent while it is being dragged.
				if (eventData.hovered.IndexOf(insideCheckTransform.gameObject) == -1) {
					if (transform.parent != outParent) transform.SetParent(outParent, true);
				} else {
					if (transform.parent != originalParent) transform.SetParent(originalParent, true);
				}
				break;
		}

		

		// set wanted position in world space (including canvas scaling and --> keep delta drag gap)
		WantedDragWorldPos = Main.Instance.InputManager.GetMouseUIposition(parentCanvas) + dragStartWorldOffset;

		// handling lock-delegation 
		if (DragLockX) WantedDragWorldPos.x = dragStartWorldPosition.x;
		if (DragLockY) {
			
			WantedDragWorldPos.y = dragStartWorldPosition.y;   
			WantedDragWorldPos.z = dragStartWorldPosition.z;
		}

		// transform screen space wanted pos to local position
		WantedDragLocalPos = transform.parent.InverseTransformPoint(WantedDragWorldPos);

		// limitations
		if (DragLimitsXLeftEnabled && WantedDragLocalPos.x < DragLocalLimitsTopLeft.x) {
			WantedDragLocalPos.x = DragLocalLimitsTopLeft.x;
			reachedDragLimitXLeft = true;
		}
		if (DragLimitsYTopEnabled && WantedDragLocalPos.y < DragLocalLimitsTopLeft.y) {
			WantedDragLocalPos.y = DragLocalLimitsTopLeft.y;
			reachedDragLimitYTop = true;
		}
		if (DragLimitsXRightEnabled && WantedDragLocalPos.x > DragLocalLimitsBottomRight.x) {
			WantedDragLocalPos.x = DragLocalLimitsBottomRight.x;
			reachedDragLimitXRight = true;
		}
		if (DragLimitsYBottomEnabled && WantedDragLocalPos.y > DragLocalLimitsBottomRight.y) {
			WantedDragLocalPos.y = DragLocalLimitsBottomRight.y;
			reachedDragLimitYBottom = true;
		}
		// Each limit listener runs at most once and is then cleared, so it has to be added again
		// to fire again. The reached flags stay set until resetLimitReachFlagsAndDistance runs.
		if (
			(DragLimitsXLeftEnabled && reachedDragLimitXLeft) || 
			(DragLimitsXRightEnabled && reachedDragLimitXRight) || 
			(DragLimitsYTopEnabled && reachedDragLimitYTop) ||
			(DragLimitsYBottomEnabled && reachedDragLimitYBottom)
		) {
			if (eventHandler_DragLimitLeftReached != null && DragLimitsXLeftEnabled && reachedDragLimitXLeft) {
				eventHandler_DragLimitLeftReached(this, null);
				eventHandler_DragLimitLeftReached = null;
			}
			if (eventHandler_DragLimitRightReached != null && DragLimitsXRightEnabled && reachedDragLimitXRight) {
				eventHandler_DragLimitRightReached(this, null);
				eventHandler_DragLimitRightReached = null;
			}
			if (eventHandler_DragLimitTopReached != null && DragLimitsYTopEnabled && reachedDragLimitYTop) {
				eventHandler_DragLimitTopReached(this, null);
				eventHandler_DragLimitTopReached = null;
			}
			if (eventHandler_DragLimitBottomReached != null && DragLimitsYBottomEnabled && reachedDragLimitYBottom) {
				eventHandler_DragLimitBottomReached(this, null);
				eventHandler_DragLimitBottomReached = null;
			}
			if (eventHandler_DragAnyLimitReached != null) {
				eventHandler_DragAnyLimitReached(this, null);
				eventHandler_DragAnyLimitReached = null;
			}
		}
        
		// The clamped local position is converted back to world space, so the distance and the
		// applied position both respect the limits.
		WantedDragWorldPos = transform.parent.TransformPoint(WantedDragLocalPos);

		// calc distance
		dragTotalDistance += (WantedDragWorldPos - transform.position).magnitude;
		// A threshold of 0 or less turns the distance listener off. The listener fires once and is
		// then cleared.
		if (DragDistanceEventThreshold > 0 && dragTotalDistance >= DragDistanceEventThreshold && eventHandler_DragDistanceThresholdReached != null) {
			eventHandler_DragDistanceThresholdReached(this, null);
			eventHandler_DragDistanceThresholdReached = null;
		}


		// With DontApply the position and the callbacks are still worked out, but the element is
		// not moved.
		if(DontApply == false) transform.position = WantedDragWorldPos;

        // callback
		if (eventHandler_Dragging != null) eventHandler_Dragging(this, null);
	}

	public virtual void OnEndDrag(PointerEventData eventData) {
       
		// exceptions
		// A drag that did not begin here went to the parent ScrollRect; one that did is finished
		// even if dragging was disabled meanwhile.
		if (IsDragging == false) {
			if (parentScrollRect != null) parentScrollRect.SendMessage("OnEndDrag", eventData);
			return;
		}
        
		// exception
		if (DragAlphaMode == DragAlphaModeEnum.Set) canvasGroup.alpha = originalAlpha;

		// finish dragging depending on drag mode
		switch (DragMode) {
			case DragModeEnum.Move:
				break;

			case DragModeEnum.Ghost:
				Destroy(dragClonedObject);
				break;
		}

		// restore/reset/update depending on drag parent mode
		switch (DragUnParentMode) {
			case DragParentModeEnum.AlwaysUnParent:
				// Only AlwaysUnParent goes back to the original parent and local position.
				// UnParentIfOutsideSpecific keeps whatever parent the last drag step chose.
				restoreOriginalLocalPosition();
				break;

			case DragParentModeEnum.UnParentIfOutsideSpecific:
				
				break;
		}

		// sibling index reset
		transform.SetSiblingIndex(siblingIndexBackUp);
		
		manageDraggingVisibleObjects(false);

		// IsDragging turns raycast blocking back on and reports to the GuiManager, so it has to be
		// reset on every finished drag.
		IsDragging = false;

		LayoutRebuilder.MarkLayoutForRebuild(RectTrans);        
		// callback

		if (eventHandler_DragEnd != null) eventHandler_DragEnd(this, null);

	}

	protected virtual void manageDraggingVisibleObjects(bool status) {
		// setup others to show
		if (hideObjectsOnDrag != null) {
			
			for (int i = 0; i < hideObjectsOnDrag.Count; i++) {
				GuiComponent[] comps = hideObjectsOnDrag[i].gameObject.GetComponentsInChildren<GuiComponent>(true);
				for (int j = 0; j < comps.Length; j++) {
					// Hidden children lose their hover state, because they are turned off and
					// never get a pointer exit.
					comps[j].IsPointerOver = false;
				}
				hideObjectsOnDrag[i].gameObject.SetActive(!status);
			}
		}

		// setup drag highlight image
		if (HighLightDragImage != null) HighLightDragImage.enabled = status;
	}

	public virtual void CalculateDragStartOffset(Transform t) {
		
		if (DragCenterAlignToDragHighlightImg) {
			// This branch reads HighLightDragImage without a null check, so
			// DragCenterAlignToDragHighlightImg needs that image assigned.
			dragStartWorldOffset = t.position - HighLightDragImage.transform.position;
		} else {
			// The offset is measured once at drag start and added to every later pointer position,
			// so the element keeps its grab point instead of jumping its center onto the cursor.
			dragStartWorldOffset = t.position - Main.Instance.InputManager.GetMouseUIposition(parentCanvas);
		}
		dragStartWorldPosition = t.position;

	}
}
