/*
 * The base for popups that appear with an animation, may expire after a duration, and hide on
 * click or on expiry. set chooses the life mode and shows the popup. LateUpdate starts the expiry
 * hide and finishes a hide once DefaultAnimHideDuration has passed. hide deactivates the object,
 * unregisters its GUI events and fires any pending click callbacks once. Init must run before use,
 * since it fetches the Animation component.
 */
using System;
using Dalsato.TimelineEzEvents;
using UnityEngine;
using UnityEngine.EventSystems;


[RequireComponent(typeof(Animation))]
public class PopUpBase : MonoBehaviour, IPointerClickHandler
{
	public enum LifeModeEnum
	{
		Manual,
		Duration
	}
	public string FadeInAnimationName = "Transition_PopupIcon_Spring_In";
	public string FadeOutAnimationName = "Transition_PopupIcon_Scale_Out";
	/// <summary>
	/// Starts as Manual, the first enum value, so a popup that is never given a positive duration
	/// does not expire.
	/// </summary>
	protected LifeModeEnum curLifeMode;

	public float DefaultLifeDuration = 3;
	public float DefaultAnimHideDuration = 1;
	public bool hideOnClick;
	
	
	
	public TimelineEzEventsContainer Events_OnClick;

	protected Animation anmController;
	
	protected float lifeStartTime;
	protected float closingStartTime;
	protected bool hiding;
	protected EventHandler eventHandler_click;


	protected virtual void Awake()
	{
		Events_OnClick.Init();
	}

	public virtual void Init()
	{
		this.anmController = GetComponent<Animation>();
		this.SetWantedStatus(false, true);
	}
	
	protected virtual void addListener_OnClick(EventHandler clickCallback)
	{
		eventHandler_click += clickCallback;
	}
	protected virtual void set(float lifeDuration = 0, bool restartIfPlaying = true, bool hideOnClick = true, EventHandler clickCallback = null,bool showAlso=true)
	{
		// If the popup is already active and restartIfPlaying is false, the whole call is ignored,
		// including its callback.
		if (!this.gameObject.activeSelf || restartIfPlaying)
		{
			this.hideOnClick = hideOnClick;
			// A negative duration keeps the previous mode and duration: after set(5) and then
			// set(-1), the popup still expires after 5 seconds.
			if (lifeDuration == 0)
			{
				this.curLifeMode = LifeModeEnum.Manual;
			}
			else if (lifeDuration > 0)
			{
				// This overwrites the default, so later calls with a negative duration reuse this
				// value.
				this.DefaultLifeDuration = lifeDuration;
				this.curLifeMode = LifeModeEnum.Duration;
			}

			if (showAlso)
			{
				this.SetWantedStatus(true, false);
			}
			// Callbacks accumulate across calls until a click or a hide clears them.
			if(clickCallback != null)
				this.addListener_OnClick(clickCallback);
		}
	}

	public virtual void SetWantedStatus(bool visible, bool skipAnim = false)
	{
		bool showStatus = true;
		if (!visible)
		{
			// Fade-out always starts; with skipAnim the popup hides at once, otherwise LateUpdate
			// hides it after DefaultAnimHideDuration.
			this.anmController.Play(this.FadeOutAnimationName);
			this.closingStartTime = Time.time;
			
			if (skipAnim)
			{
				this.hide();
			}
			else
			{
				this.hiding = true;
			}
		}
		else if(visible == showStatus)
		{
			this.anmController.Play(this.FadeInAnimationName);
			// Showing restarts the life timer.
			this.lifeStartTime = Time.time;
			
			this.show();
		}

	}



	protected virtual void show()
	{
		this.gameObject.SetActive(true);
		this.hiding = false;
	}
	protected virtual void hide()
	{
		this.hiding = false;
		this.gameObject.SetActive(false);
		Main.Instance.GuiManager.UnRegisterAllEvents(this.gameObject);
		// A popup hidden without a click (at the end of its life) completes too.
		if (this.eventHandler_click != null)
		{
			this.eventHandler_click(this,null);
			this.eventHandler_click = null;
		}
	}



	public virtual bool ClickHasListeners()
	{
		return (this.eventHandler_click!=null && this.eventHandler_click.GetInvocationList().Length>0);
	}
	protected virtual void LateUpdate()
	{
		
		switch (this.curLifeMode)
		{
			
			case LifeModeEnum.Duration:
				// Expiry also waits until no animation is playing and no hide is underway, so a
				// fade-in still running past the deadline delays the hide.
				if (Time.time - this.lifeStartTime >= this.DefaultLifeDuration)
				{
					if(this.hiding==false)
						if (!this.anmController.isPlaying)
						{

							this.SetWantedStatus(false);
						}
				}
				
				break;
			case LifeModeEnum.Manual:
				break;
			default:
				break;
		}
		
		if(this.hiding==true)
		{
			// For example, a hide started at t=10 with a duration of 1 completes in the first
			// LateUpdate at or after t=11.
			if (Time.time - this.closingStartTime >= this.DefaultAnimHideDuration)
			{
				this.hide();
			}
		}
	}

	

	public virtual void OnPointerClick(PointerEventData eventData)
	{
		// Inspector events fire on every click; code callbacks fire once and are cleared, so hide
		// will not call them again.
		Events_OnClick.InvokeEvents();
		if (this.eventHandler_click != null)
		{
			this.eventHandler_click(this,null);
			this.eventHandler_click = null;
		}
		if(this.hideOnClick)
			this.SetWantedStatus(false,false);
	}
}
