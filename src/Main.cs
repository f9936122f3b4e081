/*
 * Bootstraps the game: it publishes itself as the static Instance, initialises each manager in a
 * fixed order, then drives their frame and physics updates from its own Unity callbacks. It also
 * pauses game time while the main menu is active.
 */
using UnityEngine;
using System;

public class Main : MonoBehaviour {

	//
	static Main _instance;

	//
	public MainMenuManagement MainMenuManager;
	public LoadManagement LoadManager;
	public GameConfiguration GameConfig;
	public InputManagement InputManager;
	public CameraManagement CameraManager;
	public GameManagement GameManager;
	public AudioManagement AudioManager;
	public GuiManagement GuiManager;

	//
	public static Main Instance
	{
		get
		{
			//
			return _instance;
		}
		set
		{
			//
			_instance = value;
		}
	}

	//
	public static bool ApplicationQuitting;

	// Use this for initialization
	void Awake () {

		//
		Physics2D.queriesStartInColliders = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.quitting += this.applicationQuitting;

		//
		Instance = this;

        //
        this.MainMenuManager.Init();
		this.MainMenuManager.AddListener_ChangedStatus(this.onMainMenuChangedStatus);
		this.LoadManager.Init();
		this.InputManager.Init();
		this.CameraManager.Init();
		this.GuiManager.Init();
		this.GameManager.Init();
		this.AudioManager.Init();
	}
	void onMainMenuChangedStatus(object sender, EventArgs e)
	{
		// Active stops game time and Deactivated restores normal speed. Any other status leaves
		// timeScale unchanged.
		switch (MainMenuManager.Status)
		{
			case GuiComponent.StatusEnum.Active:
				{
					Time.timeScale = 0;
					break;
				}
			case GuiComponent.StatusEnum.Deactivated:
				{
					Time.timeScale = 1;
					break;
				}
		}
	}
	void applicationQuitting()
	{
		//
		ApplicationQuitting = true;
	}

	// Use this for initialization
	void Start () {

		//
		this.MainMenuManager.DoStart();
		this.GameManager.DoStart();
		this.GameConfig.DoStart();

		//
		if (!Application.isEditor ||
			(!GameConfig.DebugConfig.BypassMainMenuOnStart &&
			!GameConfig.DebugConfig.BypassAndLaunchRythmGame))
		{
			//
			this.MainMenuManager.Open();
		} else
		{
			//
			if (GameConfig.DebugConfig.BypassAndLaunchRythmGame)
            {
				//
				GameManager.LevelManager.CutScenesManager.ExecuteRythmGame(0, null, null, null);
            }
        }
	}
	
	//
	void Update () {

		//
		this.InputManager.DoUpdate();
		this.CameraManager.DoUpdate();
		this.GuiManager.DoUpdate();
		this.GameConfig.DoUpdate();
	}
	void OnDisable()
	{
		//
		this.GameConfig.DoDisable();
	}
	void FixedUpdate()
	{
		//
		this.InputManager.DoFixedUpdate();
		this.GameManager.DoFixedUpdate();
	}
}
