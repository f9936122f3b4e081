/*
 * Holds an entity's icon popup and bark popup and passes show and hide requests on to them. Each
 * request does nothing when its popup reference is unset. Init must run first, since it
 * initializes both popups. A lifeDuration of -1 keeps the popup's current life mode and duration.
 */
using System;
using Dalsato.TimelineEzEvents;
using UnityEngine;
using UnityEngine.UI;

public class EntityPopUpManagement : MonoBehaviour
{
	[SerializeField]
	PopUpIcon popupIcon;
	[SerializeField]
	PopUpBark popupBark;


	public void Init()
	{
		this.popupIcon.Init();
		this.popupBark.Init();
		
	}
	public void SetPopupIcon(int iconIndex, float lifeDuration=-1, bool restartIfPlaying = true, bool hideOnClick=true, EventHandler clickCallback = null,bool showAlso=true)
	{
		if (popupIcon != null)
		{
			popupIcon.SetIcon(iconIndex, lifeDuration, restartIfPlaying, hideOnClick, clickCallback, showAlso);
		}
	}
	public void HidePopupIcons(bool skipAnims)
	{
		if (popupIcon != null)
		{
			popupIcon.SetWantedStatus(false, skipAnims);
		}
	}

	public void HideBark(bool skipAnims)
	{
		if (popupBark != null)
		{
			popupBark.SetWantedStatus(false, skipAnims);
		}
	}
	public void SetBark(string conversationName, int dialogueEntryId, float duration, bool restartIfPlaying = true, bool hideOnClick = true, EventHandler clickCallback = null,bool showAlso = true)
	{
		if (popupBark != null)
		{
			popupBark.SetBark(conversationName, dialogueEntryId, duration, restartIfPlaying, hideOnClick, clickCallback,showAlso);
		}
	}
}
