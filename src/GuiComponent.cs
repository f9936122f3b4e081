/*
 * Base UI component whose shared state later code builds on. Init finds the nearest parent Canvas,
 * records the starting scale, positions, parent and rect size, and caches the CanvasGroup and the
 * optional LayoutElement. It then resets the highlight and stamps the frame it ran on. Init must
 * run before RectTrans or the restore and positioning helpers are used. Interactable pushes its
 * value to the CanvasGroup and the overlay image. Pointer enter and exit keep the hover flag and
 * its start time.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Unity adds a CanvasGroup together with this component, so the lookup in Init finds one.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class GuiComponent : MonoBehaviour {

	//---------------------------------------------------------------------------------------------------
	//	STATUS ENUM
	//--------------------------------------------------------------------------------------------------->
    public enum StatusEnum
    {
		None,
		Active,           //called when panel appears
        Deactivated       //called when panel crosses out
    }
	//---------------------------------------------------------------------------------------------------
	//	VARS
	//--------------------------------------------------------------------------------------------------->

	// scene setting vars
	[System.NonSerialized] public UnityEngine.Vector3 OriginalAnchoredPosition;
	/// <summary>
	/// Written only by Init; restoreOriginalLocalPosition writes it back.
	/// </summary>
	[System.NonSerialized] public UnityEngine.Vector3 OriginalLocalPosition;
	[System.NonSerialized] public UnityEngine.Vector3 OriginalWorldPosition;
	[System.NonSerialized] public UnityEngine.Vector3 OriginalLocalScale;
	protected UnityEngine.Vector2 originalRectSize;

	// comp. var(s)
	protected Canvas parentCanvas;
	protected CanvasGroup canvasGroup;
	protected LayoutElement layoutElement;


	// general var(s)
	protected Transform originalParent;
	/// <summary>
	/// Null until Init runs, and SetAnchoredPosition dereferences it.
	/// </summary>
	[System.NonSerialized] public RectTransform RectTrans;

	protected int siblingIndexBackUp;

	protected int _highLight = 0;
	protected bool _isCollapsed;
	protected bool _interactable;

	public GuiToolTip ToolTip;

	/// <summary>
	/// Stays -1 until Init has run, then holds Time.renderedFrameCount from that call.
	/// </summary>
	[System.NonSerialized] public int InitializedAtFrame = -1;

	public Image NotInteractableImage;
	public Image HighLightImage;

	protected float _pointerTimeOver;
	protected float _pointerTimeOverStart;
	protected bool _isPointerOver;
	
	protected StatusEnum _curStatus = StatusEnum.None;

	//---------------------------------------------------------------------------------------------------
	//	SETUP
	//--------------------------------------------------------------------------------------------------->
	public virtual void Init(params object[] objs) {

		// Passing true includes inactive canvases; the first entry is the nearest one, searching
		// from this object upward. With none found, parentCanvas keeps its previous value.
		Canvas[] parentCanvases = GetComponentsInParent<Canvas>(true);
		if (parentCanvases.Length > 0) {
			parentCanvas = parentCanvases[0];
		}

		//scene setting vars
		OriginalLocalScale = transform.localScale;
		OriginalLocalPosition = transform.localPosition;
		OriginalWorldPosition = transform.position;
		

		// load vars
		originalParent = transform.parent;

		// The next line throws if this object has a plain Transform rather than a RectTransform.
		RectTrans = GetComponent<RectTransform>();
		OriginalAnchoredPosition = RectTrans.anchoredPosition;
		originalRectSize = RectTrans.sizeDelta;

		canvasGroup = this.GetComponent<CanvasGroup>();
		// Optional; this stays null when the object has no LayoutElement.
		layoutElement = this.GetComponent<LayoutElement>();

		// Goes through the virtual setter, so subclass overrides also run on init.
		HighLight = 0;

		InitializedAtFrame = Time.renderedFrameCount;
    }

	public virtual void Configure(params object[] objs) {
			
	}

	protected virtual void Awake() {

	}
	protected virtual void Start() {

	}

	public virtual int HighLight {
		get { return _highLight; }
		set { _highLight = value; }
	}

	public virtual void SetStatus(Selectable calledFrom, StatusEnum status, EventHandler completionCallback = null, bool skipTransition = false) {
		
	}

	public virtual bool IsCollapsed {
		get { return _isCollapsed; } 
		set { _isCollapsed = value; }
    }

	/// <summary>
	/// The getter returns the last value set, not the CanvasGroup state; it is false until first
	/// set. Before Init, canvasGroup is null and only the flag and overlay change.
	/// </summary>
	public bool Interactable {
		get { return _interactable; }
		set { 
			if (canvasGroup != null) {
				canvasGroup.interactable = value;
			}
			if (NotInteractableImage != null) {
				NotInteractableImage.enabled = !value;
			}
			_interactable = value;
			 
		}
	}

	protected virtual void Update() {

	}

	protected virtual void LateUpdate() {

	}

	public virtual void SetAnchoredPosition(UnityEngine.Vector3 pos) {
		// The cast drops z; only x and y reach the anchored position.
		RectTrans.anchoredPosition = (Vector2)pos;
    }

    public virtual void SetLocalPosition(UnityEngine.Vector3 pos) {
        transform.localPosition = pos;
    }

    public virtual void SetLocalScale(UnityEngine.Vector3 scale) {
        transform.localScale = scale;
    }

    /// <summary>
    /// With restoreParentLink false the object keeps its current parent, so OriginalLocalPosition
    /// is applied relative to that parent instead.
    /// </summary>
    protected virtual void restoreOriginalLocalPosition(bool restoreParentLink = true) {

        if (restoreParentLink) {
            transform.SetParent(originalParent);
        }
        transform.localPosition = OriginalLocalPosition;

    }

    protected virtual void clickedCore(PointerEventData eventData) {
        
    }

	//---------------------------------------------------------------------------------------------------
	//	POINTER DETECTION
	//--------------------------------------------------------------------------------------------------->

	public float PointerTimeOver { get { return _pointerTimeOver; } set { _pointerTimeOver = value; } }
	public float PointerTimeOverStart { get { return _pointerTimeOverStart; } set { _pointerTimeOverStart = value; } }
	public bool IsPointerOver { get { return _isPointerOver; } set { _isPointerOver = value; } }

	public virtual void OnPointerEnter(PointerEventData eventData) {
		IsPointerOver = true;
		PointerTimeOverStart = Time.time;
    }

	public virtual void OnPointerExit(PointerEventData eventData) {
		IsPointerOver = false;
		// -1 marks that no hover is in progress, as opposed to a start time taken from Time.time.
		PointerTimeOverStart = -1;
		PointerTimeOver = 0;
    }

}
