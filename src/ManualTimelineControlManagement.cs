/*
 * Lets the player scrub a PlayableDirector forward by dragging in enabled directions or by holding
 * the pointer, depending on OperateMode. Pointer callbacks only set the dragging and holding
 * flags. Update reads these flags each frame and either advances the timeline through
 * applyInteraction and fires the interact events, or fires the idle events on a frame with no
 * interaction.
 */
using UnityEngine;
using UnityEngine.Playables;
using Dalsato.TimelineEzEvents;
using UnityEngine.EventSystems;

public class ManualTimelineControlManagement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler {

	//
	public PlayableDirector Director;
	public float DragTheshold;
	public bool DragTowardLeft;
	public bool DragTowardUp;
	public bool DragTowardRight;
	public bool DragTowardDown;

	//
	#region script
	//

    //
    public enum OperateModeEnum
    {
		Drag,
		Hold,
    }
	public OperateModeEnum OperateMode;
	public TimelineEzEventsContainer Events_OnInteract;
	public TimelineEzEventsContainer Events_OnIdle;
	bool isDragging;
	bool pointerHolding;
	public float DragTimelineTimeStepMultiplier = 1.0f;

	void Start()
	{
		//
		this.Events_OnInteract.Init();
		this.Events_OnIdle.Init();

		//
		pointerHolding = false;
		isDragging = false;
	}

	bool applyInteraction()
	{
		//
		switch(OperateMode)
		{
			case OperateModeEnum.Drag:
			{
				// Both modes advance the same way, forward by the multiplier times the frame time,
				// whatever the drag direction.
				Director.time += DragTimelineTimeStepMultiplier * Time.deltaTime;
				//
				break;
			}
			case OperateModeEnum.Hold:
			{
				Director.time += DragTimelineTimeStepMultiplier * Time.deltaTime;
				break;
			}
		}

		this.Events_OnInteract.InvokeEvents();

		//
		Director.DeferredEvaluate();

		//
		return true;
	}
	void Update()
	{
		//
		bool interactionApplied = false;

		//
		switch(OperateMode)
		{
			case OperateModeEnum.Drag:
			{
				//
				if (isDragging)
				{
					//get drag delta
					Vector2 delta = Main.Instance.InputManager.MouseViewportDeltaMove;

					//
					if (DragTowardRight)
					{
						if (delta.x > DragTheshold)
						{
							//
							interactionApplied = applyInteraction();
						}
					}

					//
					if (DragTowardLeft)
					{
						if (delta.x < -DragTheshold)
						{
							//
							interactionApplied = applyInteraction();
						}
					}
					if (DragTowardUp)
					{
						if (delta.y > DragTheshold)
						{
							//
							interactionApplied = applyInteraction();
						}
					}
					if (DragTowardDown)
					{
						if (delta.y < -DragTheshold)
						{
							//
							interactionApplied = applyInteraction();
						}
					}
				}
				break;
			}
			case OperateModeEnum.Hold:
			{
				//
				if (pointerHolding)
				{
					//
					interactionApplied = applyInteraction();
				}
				break;
			}
		}

		//
		if (!interactionApplied)
		{
			this.Events_OnIdle.InvokeEvents();
		}
	}

	//
	public void OnBeginDrag(PointerEventData eventData)
	{
		this.isDragging = true;
	}
	/// <summary>
	/// Left empty but still needed: the event system sends begin and end drag only to objects that
	/// handle drag.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
	}
	public void OnEndDrag(PointerEventData eventData)
	{
		this.isDragging = false;
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		//
		this.pointerHolding = true;
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		//
		this.pointerHolding = false;
	}
	#endregion script
}
