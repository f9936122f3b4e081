// The engine's part of loading the main scene: creates the objects the scene would hold, sets their serialized fields, registers the act scenes, then wakes the scene as Unity does (Main first).
using System;
using System.Reflection;
using Cinemachine;
using PixelCrushers.DialogueSystem;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Builds the main scene in code and wires every object the game's components read. It also offers
/// the Obj, Ui, Set and Get helpers, which ActScene reaches through its static import.
/// </summary>
public static class MainScene
{
	/// <summary>Acts that GameConfig names; each gets an act scene "Atto&lt;n&gt;".</summary>
	public const int Acts = 3;

	/// <summary>
	/// A temporary inactive parent: while Build runs, Obj and Ui place parentless objects under it,
	/// so nothing wakes until every field is set.
	/// </summary>
	static Transform loading;

	/// <summary>Holds the prefabs the scene's fields name: inactive, as assets are never awake.</summary>
	public static Transform Prefabs;

	/// <summary>Builds the main scene and wakes it; Start runs on the first frame.</summary>
	public static Main Build(Action<Main> beforeAwake = null)
	{
		// Created and deactivated before any other object, so each parentless object Build makes
		// lands under it asleep.
		loading = new GameObject("(loading)").transform;
		loading.gameObject.SetActive(false);
		// Also inactive and never activated or destroyed here, so the templates built under it
		// never wake.
		Prefabs = new GameObject("(prefabs)").transform;
		Prefabs.gameObject.SetActive(false);
		// Must come before BuildManagers, which looks this layer up by name for the tap zone.
		Player.AddLayer("RythmTap");

		var main = Obj("Main").AddComponent<Main>();
		// The order matters: BuildCamera sets the game camera that BuildGui reads, BuildGui
		// returns the canvas that BuildManagers needs, and BuildManagers reads this config's music
		// names.
		main.GameConfig = GameConfig();
		var camera = BuildCamera(main);
		var canvas = BuildGui(main, camera.GetComponent<Camera>());
		BuildManagers(main, canvas);
		var dialogue = BuildDialogueSystem();
		var eventSystem = Obj("EventSystem", null, typeof(EventSystem));
		for (int i = 0; i < Acts; i++)
		{
			// Copies the loop variable, because a C# for loop shares one variable and lambdas
			// capturing i would all see 3 when they run.
			int index = i;
			// The scene is registered under the config's own name ("Atto1" for i = 0), and its
			// builder gets the zero-based index.
			Player.RegisterScene(main.GameConfig.SceneConfiguration.LevelsConfig.Atti[i].SceneName, () => ActScene.Build(index));
			// Two registrations under the same path, one for each slide of the act.
			Player.RegisterResource("Slideshow/Atto" + (i + 1), Player.MakeSprite("Slide" + (i + 1) + "_1"));
			Player.RegisterResource("Slideshow/Atto" + (i + 1), Player.MakeSprite("Slide" + (i + 1) + "_2"));
		}
		// Runs while everything is still inactive, so a caller can change fields before any Awake.
		if (beforeAwake != null) beforeAwake(main);

		// Every object of the scene is awake and enabled before any Start; Main wakes first.
		loading.gameObject.SetActive(true);
		// Moves the five parentless objects Build made to the scene root in this order: Main,
		// dialogue manager, event system, camera, canvas.
		foreach (var root in new[] { main.transform, dialogue, eventSystem.transform, camera, canvas.transform })
		{
			root.SetParent(null);
		}
		// Those objects have just left the holder, so destroying it removes only what else is
		// still under it.
		UnityEngine.Object.Destroy(loading.gameObject);
		// Cleared so that later Obj and Ui calls without a parent make scene roots instead of
		// using the destroyed holder.
		loading = null;
		return main;
	}

	static GameConfiguration GameConfig()
	{
		var config = ScriptableObject.CreateInstance<GameConfiguration>();
		// Acts - 1 is the last zero-based act index, which is 2 with three acts.
		config.MaxUnlockableLevelIndex = Acts - 1;
		var atti = new GameConfiguration.SceneConfigurationManagement.LevelsConfiguration.SceneConfigObject[Acts];
		for (int i = 0; i < Acts; i++)
		{
			// Each key here must match one that Dialogues creates. For i = 0 this gives scene
			// "Atto1", title "GAME/TITLES/ATTO1", slides "GAME/SLIDES/ATTO1_1" and "_2", and music
			// "ATTO1_RYTHMGAME_MUSIC".
			atti[i] = new GameConfiguration.SceneConfigurationManagement.LevelsConfiguration.SceneConfigObject
			{
				SceneName = "Atto" + (i + 1),
				Title_DialogueName = "GAME/TITLES/ATTO" + (i + 1),
				RythmGameConfig = new GameConfiguration.SceneConfigurationManagement.LevelsConfiguration.SceneConfigObject.RythmGameConfiguration
				{
					ConversationName_Title = "GAME/TITLES/RYTHMGAME/ATTI/ATTO" + (i + 1) + "_TITLE",
					MusicName = "ATTO" + (i + 1) + "_RYTHMGAME_MUSIC",
					SlidesSubtitlesConversations = new[] { "GAME/SLIDES/ATTO" + (i + 1) + "_1", "GAME/SLIDES/ATTO" + (i + 1) + "_2" },
				},
			};
		}
		// The whole array is replaced; Build and BuildManagers read its entries by zero-based
		// index.
		config.SceneConfiguration.LevelsConfig.Atti = atti;
		return config;
	}

	static Transform BuildCamera(Main main)
	{
		// Parentless, so it stays under the loading holder until Build releases it.
		var go = Obj("CameraGame", null, typeof(Camera), typeof(CinemachineBrain), typeof(CameraGame), typeof(FadeCamera), typeof(CameraEffectsManagement));
		// The tag lets Camera.main find this camera.
		go.tag = "MainCamera";
		// Placed at z -10 and looking along +z, the orthographic camera faces the z 0 plane where
		// the act scenes place their objects.
		go.transform.position = new Vector3(0, 0, -10);
		var cam = go.GetComponent<Camera>();
		cam.orthographic = true;
		var game = go.GetComponent<CameraGame>();
		main.CameraManager.GameCamera = game;

		// A child of the camera object; the framing transposer's distance of 10 matches the
		// camera's offset from z 0.
		var vcam = Obj("VCamDefault", go.transform, typeof(CinemachineVirtualCamera), typeof(GameVirtualCamera), typeof(CinemachineFramingTransposer), typeof(CinemachineBasicMultiChannelPerlin), typeof(CinemachineConfiner));
		vcam.tag = CameraGame.Tag_VirtualCameraDefault;
		vcam.GetComponent<CinemachineFramingTransposer>().m_CameraDistance = 10;
		game.VirtualCamera_Default = vcam.GetComponent<GameVirtualCamera>();
		// The blender sits under Main and has its own dummy target child.
		var blender = Obj("FollowBlender", main.transform, typeof(VirtualCameraFollowBlending)).GetComponent<VirtualCameraFollowBlending>();
		blender.DummyTarget = Obj("DummyTarget", blender.transform).transform;
		game.VirtualCameraFollowBlender = blender;
		// GetUninitializedObject runs no constructor or field initializer, so every field except
		// Zoom stays zero or null.
		game.CurCamSettings = (CameraGame.LiveCameraSettings)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(CameraGame.LiveCameraSettings));
		game.CurCamSettings.Zoom = 14;
		return go.transform;
	}

	static Canvas BuildGui(Main main, Camera camera)
	{
		// Parentless, so it stays under the holder until Build releases it.
		var canvas = Ui("Canvas", null, typeof(Canvas), typeof(CanvasScalerWithRect)).GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = camera;
		// The canvas renders through the game camera, and its RectTransform is sized 1920 by 1080.
		canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
		var gui = main.GuiManager;
		gui.GuiCamera = camera;
		gui.InGameOverlayGUI = Ui("InGameOverlay", canvas.transform).transform;
		// Needs BuildCamera to have run, since it reads the game camera from CameraManager.
		main.CameraManager.GameCamera.GetComponent<CameraEffectsManagement>().Img_Fade = Ui("Img_Fade", canvas.transform, typeof(RawImage)).GetComponent<RawImage>();

		var touch = Ui("TouchControls", canvas.transform, typeof(TouchControlsManagement)).GetComponent<TouchControlsManagement>();
		touch.Btn_Left = Button("Btn_Left", touch.transform);
		touch.Btn_Right = Button("Btn_Right", touch.transform);
		gui.TouchControlsManager = touch;
		// The input manager gets the same two button objects that the touch panel holds.
		main.InputManager.TouchControls_Left = touch.Btn_Left.gameObject;
		main.InputManager.TouchControls_Right = touch.Btn_Right.gameObject;

		// Lives under Main rather than the canvas; only its panels are UI.
		var menuManager = Obj("MainMenuManager", main.transform).AddComponent<MainMenuManagement>();
		main.MainMenuManager = menuManager;
		menuManager.Btn_InGameMainMenu = Button("Btn_InGameMainMenu", gui.InGameOverlayGUI);
		// Panels use groups None, A, B and C: the menu's three pages share A, the confirmation
		// panel uses B and the gallery uses C.
		var menu = Panel<GuiPanel_MainMenu>("Panel_MainMenu", canvas.transform, GuiPanel.PanelGroupIdEnum.None);
		menuManager.Panel_MainMenu = menu;
		var root = Panel<GuiPanel_MainMenu_Root>("Page_Root", menu.transform, GuiPanel.PanelGroupIdEnum.A);
		// Buttons built with true get a "Label" text child; the others have only an Image.
		root.Btn_StartGame = Button("Btn_StartGame", root.transform, true);
		root.Btn_ContinueGame = Button("Btn_ContinueGame", root.transform, true);
		root.Btn_GameResume = Button("Btn_GameResume", root.transform, true);
		root.Btn_QuitAct = Button("Btn_QuitAct", root.transform, true);
		root.Btn_Credits = Button("Btn_Credits", root.transform, true);
		root.Btn_DevTools = Button("Btn_DevTools", root.transform);
		root.DevTools = Ui("DevTools", root.transform);
		root.Btn_Debug_SaveGameClear = Button("Btn_SaveGameClear", root.DevTools.transform);
		root.Btn_Debug_SaveGameUnlockAll = Button("Btn_SaveGameUnlockAll", root.DevTools.transform);
		// One button and selection image per language code; "it" is also the field name under
		// which Dialogues stores Italian text.
		foreach (var language in new[] { "it", "en" })
		{
			root.LanguagesDict.Add(language, new GuiPanel_MainMenu_Root.LanguageConfiguration { Btn = Button("Btn_Lang_" + language, root.transform), Img_selected = Ui("Img_selected_" + language, root.transform, typeof(Image)).GetComponent<Image>() });
		}

		var gallery = Panel<GuiPanel_GalleryImageSwipe>("Panel_ImgBrowser", canvas.transform, GuiPanel.PanelGroupIdEnum.C);
		// The slides area is 1600 by 900, while each slide prefab is 1920 by 1080.
		gallery.HorizontalLayout = Ui("Slides", gallery.transform, typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>();
		gallery.HorizontalLayout.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 900);
		gallery.DragHandler = Ui("DragHandler", gallery.transform, typeof(Image), typeof(GuiDragAndDropElementBase)).GetComponent<GuiDragAndDropElementBase>();
		gallery.DragHandler.DragMode = GuiDragAndDropElementBase.DragModeEnum.Move;
		gallery.DragHandler.DragLockY = true;
		gallery.DragHandler.DontApply = true;
		gallery.Label_SlideNumber = Label("Label_SlideNumber", gallery.transform);
		gallery.BtnClose = Button("BtnClose", gallery.transform);
		// Built under the inactive Prefabs holder, so this template never wakes.
		var slide = Ui("SlidePrefab", Prefabs, typeof(GuiImgGallerySlide)).GetComponent<GuiImgGallerySlide>();
		slide.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
		slide.Img = Ui("Img", slide.transform, typeof(Image)).GetComponent<Image>();
		slide.Label_SubTitle = Label("Label_SubTitle", slide.transform);
		gallery.SlidePrefab = slide;

		var atti = Panel<GuiPanel_MainMenu_PageAtti>("Page_Atti", menu.transform, GuiPanel.PanelGroupIdEnum.A);
		// One button per act in act order, each with a CanvasGroup, a lock image and a label.
		atti.ButtonsAtti = new Button[Acts];
		for (int i = 0; i < Acts; i++)
		{
			var btn = Button("Btn_Atto" + (i + 1), atti.transform);
			btn.gameObject.AddComponent<CanvasGroup>();
			Ui("Img_Lock", btn.transform, typeof(Image));
			Label("Label", btn.transform);
			atti.ButtonsAtti[i] = btn;
		}
		atti.Btn_StartGame = Button("Btn_StartGame", atti.transform, true);
		atti.Btn_StartRythmGame = Button("Btn_StartRythmGame", atti.transform, true);
		atti.Btn_StartRythmGame.gameObject.AddComponent<CanvasGroup>();
		atti.Btn_Back = Button("Btn_Back", atti.transform);
		atti.RythmGameSlidesContainer = Ui("RythmGameSlides", atti.transform, typeof(GridLayoutGroup)).transform;
		atti.Label_TitleAtto = Label("Label_TitleAtto", atti.transform);
		atti.Label_RythmGameProgress = Label("Label_RythmGameProgress", atti.transform);
		atti.SpriteSlideLocked = Player.MakeSprite("SlideLocked");
		atti.Panel_ImgBrowser = gallery;
		var thumb = Ui("SlideThumbPrefab", Prefabs, typeof(RythmGameSlideThumb)).GetComponent<RythmGameSlideThumb>();
		thumb.Btn = Button("Btn", thumb.transform);
		thumb.Img = Ui("Img", thumb.transform, typeof(RawImage)).GetComponent<RawImage>();
		thumb.Img_Lock = Ui("Img_Lock", thumb.transform, typeof(RawImage)).GetComponent<RawImage>();
		atti.RythGameSlidePrefab = thumb;

		var credits = Panel<GuiPanel_MainMenu_Credits>("Page_Credits", menu.transform, GuiPanel.PanelGroupIdEnum.A);
		credits.Btn_Back = Button("Btn_Back", credits.transform);
		credits.Img_Bg = Ui("Img_Bg", credits.transform, typeof(Image)).GetComponent<Image>();
		credits.Label_Credits = Label("Label_Credits", credits.transform);
		// The pages are listed in this order: root, acts, credits.
		menu.Panel_Pages = new GuiPanel[] { root, atti, credits };

		var confirmation = Panel<GuiPanel_Confirmation>("Panel_Confirmation", canvas.transform, GuiPanel.PanelGroupIdEnum.B);
		confirmation.TextMessage = Label("TextMessage", confirmation.transform);
		confirmation.BtnYes = Button("BtnYes", confirmation.transform, true);
		confirmation.BtnNo = Button("BtnNo", confirmation.transform, true);
		gui.Panel_Confirmation = confirmation;
		BuildDialogueUIs(gui, canvas.transform);

		// Also under Main, with its loading panel placed on the canvas.
		var loadManager = Obj("LoadManager", main.transform).AddComponent<LoadManagement>();
		loadManager.Panel = Panel<GuiPanel>("Panel_Loading", canvas.transform, GuiPanel.PanelGroupIdEnum.None);
		main.LoadManager = loadManager;
		return canvas;
	}

	// The five dialogue UIs GuiManagement names, each with a subtitle panel and a response menu; the phone holds the chat parts.
	static void BuildDialogueUIs(GuiManagement gui, Transform canvas)
	{
		// The first three UIs share one type and differ only in name.
		gui.DialogueUI_CustomizedStandard = DialogueUI<DialogueSystem_CustomizedStandardDialogueUI>("DialogueUI_CustomizedStandard", canvas).gameObject;
		gui.DialogueUI_Overlay = DialogueUI<DialogueSystem_CustomizedStandardDialogueUI>("DialogueUI_Overlay", canvas).gameObject;
		gui.DialogueUI_OffScreen = DialogueUI<DialogueSystem_CustomizedStandardDialogueUI>("DialogueUI_OffScreen", canvas).gameObject;
		var video = DialogueUI<DialogueSystem_VideoCallDialogueUI>("DialogueUI_VideoCall", canvas);
		video.ImgSwapper_Left = ImageSwap("ImgSwapper_Left", video.transform);
		video.ImgSwapper_Right = ImageSwap("ImgSwapper_Right", video.transform);
		gui.DialogueUI_VideoCall = video.gameObject;

		// Built without the default menu panel; its four response panels are made below under the
		// phone body.
		var phone = DialogueUI<DialogueSystem_PhoneChatDialogueUI>("DialogueUI_InGamePhoneChat", canvas, false);
		gui.DialogueUI_InGamePhoneChat = phone.gameObject;
		var mobile = Ui("MobilePhone", phone.transform, typeof(Animator));
		phone.MobilePhone = mobile.GetComponent<RectTransform>();
		phone.Btn_Continue = Button("Btn_Continue", mobile.transform, true);
		// The continue button is connected to the phone UI here in code.
		phone.Btn_Continue.onClick.AddListener(phone.OnContinueButtonClicked);
		phone.MobileScrollRect = Ui("Messages", mobile.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
		phone.MobileMessagesContainer = Ui("Content", phone.MobileScrollRect.transform, typeof(VerticalLayoutGroup)).transform;
		phone.Text_ConversantName = Label("Text_ConversantName", mobile.transform);
		phone.Img_ConversantPortrait = Ui("Img_ConversantPortrait", mobile.transform, typeof(RawImage)).GetComponent<RawImage>();
		var editor = Ui("MsgEditor", mobile.transform, typeof(Animator), typeof(GuiDialogueMobileMsgEditor)).GetComponent<GuiDialogueMobileMsgEditor>();
		editor.Text = Ui("Text", editor.transform, typeof(TextMeshProUGUI), typeof(TypeWriter)).GetComponent<TextMeshProUGUI>();
		phone.MobileMessageEditor = editor;
		var badge = Ui("MsgNotification", mobile.transform);
		// One notification badge; its sound name matches the sound effect that BuildManagers
		// registers.
		phone.MessageNotificationsConfigs = new[] { new DialogueSystem_PhoneChatDialogueUI.MessageNotificationConfiguration { Root = badge, Sound_IncomingAlert = "PHONE_INCOMING_ALERT", Label_Sender = Label("Label_Sender", badge.transform), Label_HowMany = Label("Label_HowMany", badge.transform) } };
		// Two templates, each given a pair of the four panels: template 0 gets panels 0 and 1,
		// template 1 gets panels 2 and 3.
		phone.MobileTemplates = new DialogueSystem_PhoneChatDialogueUI.DialoguePositionsTemplate[2];
		var panels = new StandardUIMenuPanel[4];
		for (int i = 0; i < panels.Length; i++)
		{
			panels[i] = MenuPanel<PixelCrushers.DialogueSystem.Wrappers.StandardUIMenuPanel>("ResponsePanel" + i, mobile.transform);
		}
		for (int t = 0; t < 2; t++)
		{
			phone.MobileTemplates[t] = new DialogueSystem_PhoneChatDialogueUI.DialoguePositionsTemplate { Anim_Open = "Open", Anim_Close = "Close", Anim_Transition = "Transition", ResponsePanels = new[] { panels[2 * t], panels[2 * t + 1] } };
		}
		// The same four panels also form the UI's full menu list.
		phone.conversationUIElements.menuPanels = panels;
		var item = Ui("ChatItemPrefab", Prefabs, typeof(Animator), typeof(GuiDialogueMobileChatItem)).GetComponent<GuiDialogueMobileChatItem>();
		item.Text = Label("Text", item.transform);
		item.Img = Ui("Img", item.transform, typeof(Image)).GetComponent<Image>();
		item.Templates = new GuiDialogueMobileChatItem.TemplateConfiguration[2];
		for (int t = 0; t < 2; t++)
		{
			// Template 0 uses white text and template 1 black.
			item.Templates[t] = new GuiDialogueMobileChatItem.TemplateConfiguration { Img_Background = Ui("Img_Background" + t, item.transform, typeof(Image)).GetComponent<Image>(), Color_Text = t == 0 ? Color.white : Color.black };
		}
		phone.MobileChatItemPrefab = item;
	}

	/// <summary>
	/// Each UI gets one subtitle panel, which serves as both its only subtitle panel and its
	/// default NPC panel. With withMenu false it returns before any menu panel is added.
	/// </summary>
	static T DialogueUI<T>(string name, Transform canvas, bool withMenu = true) where T : StandardDialogueUI
	{
		var ui = Ui(name, canvas, typeof(T), typeof(CanvasGroup)).GetComponent<T>();
		var subtitle = Ui("SubtitlePanel", ui.transform, typeof(DialogueSystemCustomizedSubtitlePanel)).GetComponent<DialogueSystemCustomizedSubtitlePanel>();
		subtitle.subtitleText.uiText = Ui("Text", subtitle.transform, typeof(Text)).GetComponent<Text>();
		ui.conversationUIElements.subtitlePanels = new StandardUISubtitlePanel[] { subtitle };
		ui.conversationUIElements.defaultNPCSubtitlePanel = subtitle;
		if (!withMenu) return ui;
		var menu = MenuPanel<DialogueSystemCustomizedMenuPanel>("MenuPanel", ui.transform);
		// The portrait image is nested one level down, inside a "CentralPortrait" object.
		menu.Img_CentralPortrait = Ui("Img_CentralPortrait", Ui("CentralPortrait", menu.transform).transform, typeof(Image)).GetComponent<Image>();
		menu.HorizontalSpacer_Left = Ui("HorizontalSpacer_Left", menu.transform);
		menu.HorizontalSpacer_Right = Ui("HorizontalSpacer_Right", menu.transform);
		ui.conversationUIElements.menuPanels = new StandardUIMenuPanel[] { menu };
		return ui;
	}

	/// <summary>
	/// Each panel gets three response buttons. The Button and the StandardUIResponseButton sit on
	/// one object, with the label text on a child.
	/// </summary>
	static T MenuPanel<T>(string name, Transform parent) where T : StandardUIMenuPanel
	{
		var panel = Ui(name, parent, typeof(T), typeof(Animator)).GetComponent<T>();
		panel.pcImage = Ui("PC Image", panel.transform, typeof(Image), typeof(LayoutElement)).GetComponent<Image>();
		panel.buttons = new StandardUIResponseButton[3];
		for (int i = 0; i < panel.buttons.Length; i++)
		{
			var button = Button("Response" + i, panel.transform);
			button.gameObject.AddComponent<LayoutElement>();
			panel.buttons[i] = button.gameObject.AddComponent<StandardUIResponseButton>();
			panel.buttons[i].button = button;
			panel.buttons[i].label.uiText = Ui("Label", button.transform, typeof(Text)).GetComponent<Text>();
		}
		return panel;
	}

	static ImageSwapManagement ImageSwap(string name, Transform parent)
	{
		// Two images, Img0 and Img1, are built as children of the swapper.
		var swap = Ui(name, parent, typeof(ImageSwapManagement)).GetComponent<ImageSwapManagement>();
		swap.Img0 = Ui("Img0", swap.transform, typeof(Image)).GetComponent<Image>();
		swap.Img1 = Ui("Img1", swap.transform, typeof(Image)).GetComponent<Image>();
		return swap;
	}

	static void BuildManagers(Main main, Canvas canvas)
	{
		// Progress management lives on the same object as the game manager.
		var gameManager = Obj("GameManager", main.transform, typeof(GameManagement), typeof(GameProgressManagement)).GetComponent<GameManagement>();
		main.GameManager = gameManager;
		gameManager.GameContainer = Obj("GameContainer", gameManager.transform).transform;
		gameManager.AiManager = new AIManagement();
		// The private list is set to an empty one through reflection.
		Set(gameManager.AiManager, "aiSequences", new System.Collections.Generic.List<AISequence>());
		// The popup prefab is built under the inactive Prefabs holder.
		gameManager.EntityManager.Characters.Prefab_PopUpManager = PopUps();
		var progress = gameManager.GetComponent<GameProgressManagement>();
		gameManager.GameProgressManager = progress;
		var defaults = new GameProgressManagement.GameStatus.MyDictionary();
		// Defaults for each progress variable. RythmGame and GameResponsesPercentage are sized per
		// act (3 with three acts) and are permanent. GameData is permanent with size 1. All others
		// have size 1 and are not permanent.
		foreach (GameProgressManagement.VariableEnum variable in Enum.GetValues(typeof(GameProgressManagement.VariableEnum)))
		{
			var value = new GameProgressManagement.GameStatus.ProgressVariable();
			bool perAct = variable == GameProgressManagement.VariableEnum.RythmGame || variable == GameProgressManagement.VariableEnum.GameResponsesPercentage;
			value.Permanent = perAct || variable == GameProgressManagement.VariableEnum.GameData;
			value.DoReset(perAct ? Acts : 1);
			defaults.Add(variable, value);
		}
		// Stored in the status's private field through reflection.
		Set(progress.CurGameStatus, "defaultDictionary", defaults);

		var cutScenes = gameManager.LevelManager.CutScenesManager;
		var title = cutScenes.CutScene_LevelTitle = CutScene<CutSceneBase>("CutScene_LevelTitle", canvas.transform);
		// Its timeline: the act's title conversation, the timeline paused until it ends, then the cutscene's finish.
		Timelines.EzEventsTimeline(title.Director, Timelines.Clip(0, 0.5, title, "Dialogue_StartLevelTitle", true), Timelines.Clip(1, 0.5, title, "CutScene_Finish"));
		var examine = cutScenes.CutScene_Examine = CutScene<CutSceneExamine>("CutScene_Examine", canvas.transform);
		// A template per ExamineUITemplateEnum value, their Continue buttons the cutscene's buttons; its timeline arms them and waits for Continue, then finishes.
		examine.Templates = new CutSceneExamine.TemplateConfiguration[3];
		// Each template root is named after the enum value with that number.
		for (int i = 0; i < 3; i++)
		{
			var root = Ui(((CutSceneExamine.ExamineUITemplateEnum)i).ToString(), examine.transform);
			examine.Templates[i] = new CutSceneExamine.TemplateConfiguration { Root = root.transform, Btn_Continue = Button("Btn_Continue", root.transform, true), Img = Ui("Img", root.transform, typeof(Image)).GetComponent<Image>(), IconDrag = Ui("IconDrag", root.transform, typeof(RawImage)).GetComponent<RawImage>() };
			// Template roots and drag icons start inactive.
			root.SetActive(false);
			examine.Templates[i].IconDrag.gameObject.SetActive(false);
		}
		// The buttons follow template order.
		examine.Buttons = Array.ConvertAll(examine.Templates, t => t.Btn_Continue);
		Timelines.EzEventsTimeline(examine.Director, Timelines.Clip(0, 0.1, examine, "CutScene_BtnContinue", true), Timelines.Clip(0.1, 0.1, examine, "Timeline_PlayControl", CommandsDispatching.TimelinePlayStatusEnum.Pause), Timelines.Clip(0.5, 0.1, examine, "CutScene_Finish"));
		var rythm = CutScene<CutSceneRythmGame>("CutScene_RythmGame", canvas.transform);
		cutScenes.CutScene_RythmGame = rythm;
		var pool = rythm.EmissionManager.NotesPoolManager;
		pool.NotesConfigTemplates = new[] { new CutSceneRythmGame.NotesConfigurationTemplate() };
		pool.Container_Stored = Obj("NotesStored", rythm.transform).transform;
		rythm.EmissionManager.Container_NotesPlaying = Obj("NotesPlaying", rythm.transform).transform;
		// The note and tap-zone templates live under the inactive Prefabs holder.
		var note = Ui("RythmNoteTap", Prefabs, typeof(RythmNote), typeof(CircleCollider2D), typeof(Animator)).GetComponent<RythmNote>();
		note.Img = Ui("Img", note.transform, typeof(RawImage)).GetComponent<RawImage>();
		note.Img_Glow = Ui("Img_Glow", note.transform, typeof(RawImage)).GetComponent<RawImage>();
		note.Trail = Obj("Trail", note.transform, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
		note.Trail.material = Player.MakeMaterial("Trail");
		pool.RythmNoteTap_Prefab = note;
		// Radius 1, with the layer looked up by the name that Build added first.
		var tapZone = Ui("RythmNoteTapZone", Prefabs, typeof(RythmNoteTapZone), typeof(CircleCollider2D), typeof(Animator)).GetComponent<RythmNoteTapZone>();
		tapZone.GetComponent<CircleCollider2D>().radius = 1;
		tapZone.gameObject.layer = LayerMask.NameToLayer("RythmTap");
		pool.RythmNoteTapZone_Prefab = tapZone;
		rythm.Container_SlidesImages = Ui("Slides", rythm.transform).transform;
		rythm.ProgressUI = Ui("Progress", rythm.transform, typeof(GuiProgressCircular)).GetComponent<GuiProgressCircular>();
		rythm.Text_BigMessage = Ui("Text_BigMessage", rythm.transform, typeof(Text), typeof(Animator)).GetComponent<Text>();
		rythm.Text_SmallMessage = Ui("Text_SmallMessage", rythm.transform, typeof(TextMeshProUGUI), typeof(Animator), typeof(TypeWriter)).GetComponent<TextMeshProUGUI>();
		rythm.ProgressUI.ImgProgress = Ui("ImgProgress", rythm.ProgressUI.transform, typeof(Image)).GetComponent<Image>();
		rythm.ProgressUI.TextProgress = Ui("TextProgress", rythm.ProgressUI.transform, typeof(Text)).GetComponent<Text>();
		rythm.ProgressUI.ParticleFx_0 = Obj("ParticleFx_0", rythm.ProgressUI.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		// Two slide images; the timeline below turns on the first one.
		var slides = new[] { Ui("Slide0", rythm.Container_SlidesImages, typeof(Image)), Ui("Slide1", rythm.Container_SlidesImages, typeof(Image)) };
		// One pattern (a note from the left to the tap point at the centre) for two sequences over a 4 s music; the counts as the editor computes them.
		var pattern = Ui("Pattern", rythm.transform, typeof(RythmNoteEmissionPattern)).GetComponent<RythmNoteEmissionPattern>();
		// The couple sits two levels down, at Pattern/Group/Couple, placed at x -6, left of Dest
		// at the cutscene's origin.
		var couple = Ui("Couple", Ui("Group", pattern.transform, typeof(RythmNoteEmissionCoupleGroup)).transform, typeof(RythmNoteEmissionCouple)).GetComponent<RythmNoteEmissionCouple>();
		couple.transform.localPosition = new Vector3(-6, 0, 0);
		couple.Dest = Ui("Dest", rythm.transform).transform;
		// Both sequences reuse the same pattern object.
		var sequences = new[] { new CutSceneRythmGame.EmissionManagement.Level.Sequence { EmissionPatterns = new[] { pattern } }, new CutSceneRythmGame.EmissionManagement.Level.Sequence { EmissionPatterns = new[] { pattern } } };
		rythm.EmissionManager.Levels = new[] { new CutSceneRythmGame.EmissionManagement.Level { NoteDuration = 1, Sequences = sequences } };
		rythm.MusicDuration = 4;
		// Must run after Levels and MusicDuration are set, since it computes from both.
		rythm.EmissionManager.Editor_CalculateEmissionsDuration(rythm.MusicDuration);
		rythm.SkipTimelineTime = 1;
		rythm.Buttons = new[] { Button("Btn_Skip", rythm.transform) };
		// The music starts on execution; the timeline: title (paused until it ends), game start, a pause per sequence (the first one's slide between), final score, finish.
		rythm.EzEvents_OnExecution.TargetGameObject = rythm.gameObject;
		// MusicPlay is called with an empty argument list.
		rythm.EzEvents_OnExecution.Events = new[] { Timelines.Event(rythm, "MusicPlay", new object[0]) };
		var pause = CommandsDispatching.TimelinePlayStatusEnum.Pause;
		// GameObject_SetActiveStatus gets the first slide and true as its arguments, and each
		// Timeline_PlayControl clip gets the pause value.
		Timelines.EzEventsTimeline(rythm.Director, Timelines.Clip(0, 0.1, rythm, "ShowTitle"), Timelines.Clip(0.1, 0.1, rythm, "StartGame"), Timelines.Clip(0.2, 0.1, rythm, "Timeline_PlayControl", pause),
			Timelines.Clip(0.3, 0.1, rythm, "GameObject_SetActiveStatus", slides[0], true), Timelines.Clip(0.4, 0.1, rythm, "Timeline_PlayControl", pause),
			Timelines.Clip(1, 0.1, rythm, "ShowFinalScoreMsg"), Timelines.Clip(3, 0.1, rythm, "CutScene_Finish"));

		// The listener and listener management share the audio manager's object.
		var audio = Obj("AudioManager", main.transform, typeof(AudioManagement), typeof(AudioListenerManagement), typeof(AudioListener)).GetComponent<AudioManagement>();
		main.AudioManager = audio;
		audio.AudioListenerManager = audio.GetComponent<AudioListenerManagement>();
		var database = ScriptableObject.CreateInstance<AudioDatabase>();
		var musics = new AudioConfigurationData.CMusic[Acts];
		// Music names are read back from the config, so the audio database and each act's
		// RythmGameConfig use the same strings.
		for (int i = 0; i < Acts; i++) musics[i] = new AudioConfigurationData.CMusic { Name = main.GameConfig.SceneConfiguration.LevelsConfig.Atti[i].RythmGameConfig.MusicName, Clip = Player.MakeAudioClip("RythmGameMusic" + (i + 1), 60) };
		database.ConfigurationsData.Musics = musics;
		// The name matches the phone's Sound_IncomingAlert, with NumberOfInstances 2.
		database.ConfigurationsData.SoundEffects = new[] { new AudioConfigurationData.CSoundEffects { Name = "PHONE_INCOMING_ALERT", Clip = Player.MakeAudioClip("PhoneIncomingAlert", 1), NumberOfInstances = 2 } };
		Set(audio, "audioCommonDatabase", database);
		foreach (var name in new[] { "musicManager", "soundFxManager" })
		{
			// Both private managers are read through reflection and given containers named after
			// them, such as "musicManager_Playing" and "musicManager_Storage".
			var manager = (AudioManagement.ManagementBase)Get(audio, name);
			manager.PlayingContainer = Obj(name + "_Playing", audio.transform).transform;
			manager.StorageContainer = Obj(name + "_Storage", audio.transform).transform;
		}
	}

	/// <summary>The popups every character carries: an icon bubble and a bark label, each fading in and out with a legacy animation.</summary>
	static EntityPopUpManagement PopUps()
	{
		// Built under the inactive Prefabs holder.
		var manager = Obj("PopUpManager", Prefabs, typeof(EntityPopUpManagement)).GetComponent<EntityPopUpManagement>();
		var icon = Obj("PopUpIcon", manager.transform, typeof(PopUpIcon)).GetComponent<PopUpIcon>();
		icon.Bubble = Obj("Bubble", icon.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		icon.CurSpriteRenderer = Obj("Icon", icon.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		// Two icon sprites: talk, then look.
		icon.SourceSpriteIcons = new[] { Player.MakeSprite("Icon_Talk"), Player.MakeSprite("Icon_Look") };
		var bark = Obj("PopUpBark", manager.transform, typeof(PopUpBark)).GetComponent<PopUpBark>();
		bark.Label = Ui("Label", bark.transform, typeof(Text)).GetComponent<Text>();
		foreach (PopUpBase popUp in new PopUpBase[] { icon, bark })
		{
			var animation = popUp.GetComponent<Animation>();
			// Each clip is added under the name the popup reports for that fade, with length 0.3.
			animation.AddClip(Player.MakeAnimationClip(popUp.FadeInAnimationName, 0.3f), popUp.FadeInAnimationName);
			animation.AddClip(Player.MakeAnimationClip(popUp.FadeOutAnimationName, 0.3f), popUp.FadeOutAnimationName);
		}
		// Both private fields are set through reflection.
		Set(manager, "popupIcon", icon);
		Set(manager, "popupBark", bark);
		return manager;
	}

	static Transform BuildDialogueSystem()
	{
		// Parentless, so it stays under the loading holder until Build releases it; a new database
		// is created for it on each call.
		var controller = Obj("DialogueManager").AddComponent<DialogueSystemController>();
		controller.initialDatabase = Dialogues.Database();
		return controller.transform;
	}

	static T CutScene<T>(string name, Transform parent) where T : CutSceneBase
	{
		// A PlayableDirector shares the object. With playOnAwake off, the timeline stays idle
		// until something starts it.
		var cutScene = Ui(name, parent, typeof(T), typeof(PlayableDirector)).GetComponent<T>();
		cutScene.Director = cutScene.GetComponent<PlayableDirector>();
		cutScene.Director.playOnAwake = false;
		return cutScene;
	}

	/// <summary>A GameObject under the given parent (or a root of the scene) with the given components.</summary>
	public static GameObject Obj(string name, Transform parent = null, params Type[] components)
	{
		var go = new GameObject(name);
		// The parent is the given one, else the loading holder while Build runs, else the scene
		// root. SetParent with false keeps the new object's local values unchanged.
		go.transform.SetParent(parent != null ? parent : loading != null ? loading : null, false);
		foreach (var type in components) go.AddComponent(type);
		return go;
	}

	/// <summary>A UI object: as <see cref="Obj"/>, with a RectTransform.</summary>
	public static GameObject Ui(string name, Transform parent = null, params Type[] components)
	{
		// The RectTransform is passed to the constructor, so the object's transform is a
		// RectTransform from the start.
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent != null ? parent : loading != null ? loading : null, false);
		foreach (var type in components) go.AddComponent(type);
		return go;
	}

	public static Button Button(string name, Transform parent, bool withLabel = false)
	{
		var button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
		// The button's own Image is its target graphic.
		button.targetGraphic = button.GetComponent<Image>();
		if (withLabel) Label("Label", button.transform);
		return button;
	}

	public static TextMeshProUGUI Label(string name, Transform parent)
	{
		return Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
	}

	/// <summary>A panel that opens and closes with no animation, as a panel with no transition clips does.</summary>
	public static T Panel<T>(string name, Transform parent, GuiPanel.PanelGroupIdEnum group) where T : GuiPanel
	{
		var panel = Ui(name, parent, typeof(T)).GetComponent<T>();
		panel.PanelGroupID = group;
		// Panels start in the Deactivated state.
		panel.DefaultState = GuiComponent.StatusEnum.Deactivated;
		return panel;
	}

	/// <summary>Sets a private serialized field, as the scene file would.</summary>
	public static void Set(object target, string field, object value)
	{
		// The field is found on the target's runtime type or one of its base types.
		FieldOf(target, field).SetValue(target, value);
	}

	public static object Get(object target, string field)
	{
		// Uses the same lookup as Set; the value comes back as object and must be cast by the
		// caller.
		return FieldOf(target, field).GetValue(target);
	}

	static FieldInfo FieldOf(object target, string field)
	{
		// Climbs the base types because GetField with NonPublic does not return private fields
		// declared on a base class; the most derived match wins.
		for (var type = target.GetType(); type != null; type = type.BaseType)
		{
			var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info != null) return info;
		}
		// Reached when no type in the chain declares the field; the exception carries the target's
		// type name and the field name.
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
