/*
 * Opens and closes the main menu panel and tracks its status, notifying listeners whenever that
 * status actually changes. The in-game menu button opens the first page.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

using UnityEngine.EventSystems;

public class MainMenuManagement : MonoBehaviour {

	//
	public GuiPanel_MainMenu Panel_MainMenu;
	public Button Btn_InGameMainMenu;

	//
	GuiComponent.StatusEnum _status;
	EventHandler eventHandler_changedStatus;

	//
	public void Init()
	{
		//
		this.Panel_MainMenu.Init();
		Main.Instance.GuiManager.RegisterButtonPress(this.Btn_InGameMainMenu, this.onBtnInGameMainMenuClicked);
	}
	public void DoStart()
	{
	}
	public void AddListener_ChangedStatus(EventHandler callback)
	{
		this.eventHandler_changedStatus += callback;
	}

	//
	void onBtnInGameMainMenuClicked()
	{
		//
		this.Open();
	}

	//
	public void Open(int pageIndex = 0)
	{
		//
		Panel_MainMenu.Open(pageIndex);
		// Status is set after the panel opens, so listeners such as the time-scale handler see the
		// panel already open.
		Status = GuiComponent.StatusEnum.Active;
	}
	public void Close()
	{
		//
		Panel_MainMenu.Close();
		Status = GuiComponent.StatusEnum.Deactivated;
	}

	//
	public GuiComponent.StatusEnum Status
	{
		get
		{
			//
			return this._status;
		}
		private set
		{
			//
			GuiComponent.StatusEnum wasStatus = this._status;

			//
			this._status = value;

			//
			if (
				wasStatus != value &&
				this.eventHandler_changedStatus != null)
				this.eventHandler_changedStatus(this, null);
		}
	}
}
