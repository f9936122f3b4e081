/*
 * Tests conversations in the Pixel Crushers Dialogue System, driven through GuiManager in a booted
 * game. Talk adds a conversation to the master database. It then makes every entry the NPC actor's
 * line to actor id 2. Tests turn chosen entries into lines of actor 2 and edit links to build
 * menus, endings and unreachable history entries. Ui picks one of five dialogue UIs by the enum's
 * integer value. Timing asserts assume each subtitle lasts just under 2.1 s, so RunSeconds(2.1f)
 * advances one entry.
 */
using System;
using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using Xunit;
using UiType = GuiManagement.DialogConversationUiTypeEnum;

public class DialogueTests
{
	/// <summary>A linear conversation where Silvia (an NPC) talks to the conversation's actor Antonio.</summary>
	static Conversation Talk(string title, params string[] englishItalian)
	{
		var db = DialogueManager.MasterDatabase;
		// The NPC actor is added once per database, with an id one past the highest, so a second
		// Talk call reuses it.
		if (db.GetActor("Silvia") == null) db.actors.Add(new Actor { id = db.actors.Max(a => a.id) + 1, Name = "Silvia" });
		// Texts come in English/Italian pairs, one entry per pair; "Hello", "Ciao", "Bye", "Addio"
		// gives two entries.
		var conversation = Dialogues.Text(db, title, englishItalian);
		conversation.ActorID = 2;
		conversation.ConversantID = db.GetActor("Silvia").id;
		// Every entry becomes an NPC line here; tests switch single entries to ActorID 2
		// afterwards.
		foreach (var entry in conversation.dialogueEntries)
		{
			entry.ActorID = conversation.ConversantID;
			entry.ConversantID = 2;
		}
		return conversation;
	}

	/// <summary>
	/// The array is indexed by the enum's numeric value, so its order must follow the enum's order.
	/// </summary>
	static StandardDialogueUI Ui(Main main, UiType type) => new[] { main.GuiManager.DialogueUI_CustomizedStandard, main.GuiManager.DialogueUI_Overlay, main.GuiManager.DialogueUI_InGamePhoneChat, main.GuiManager.DialogueUI_VideoCall, main.GuiManager.DialogueUI_OffScreen }[(int)type].GetComponent<StandardDialogueUI>();

	[Theory]
	[InlineData(UiType.CharactersTalk)]
	[InlineData(UiType.Overlay)]
	[InlineData(UiType.CharactersPhoneChat)]
	[InlineData(UiType.VideoCall)]
	[InlineData(UiType.Offscreen)]
	public void ConversationPlaysInEachDialogueUIThenLiftsTheInputBlock(UiType type)
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var gui = main.GuiManager;
		Talk("TEST/TALK", "Hello", "Ciao", "Bye", "Addio");
		int steps = 0, completed = 0;
		gui.AddListener_DialogueConversationSubTitleCompleted((s, e) => steps++);
		gui.AddListener_DialogueConversationAllCompleted((s, e) => completed++);
		// Colours and font size given at start are expected on the NPC subtitle text.
		gui.Dialogue_StartConversation("TEST/TALK", uiType: type, bgColor: Color.blue, fontColor: Color.red, fontSize: 20);
		var panel = Ui(main, type).conversationUIElements.defaultNPCSubtitlePanel;
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal("Hello", panel.subtitleText.text);
		Assert.Equal(Color.red, panel.subtitleText.uiText.color);
		Assert.Equal(20, panel.subtitleText.uiText.fontSize);
		Assert.True(gui.Dialogue_IsConversationPlaying("TEST/TALK"));
		// While the conversation plays, some input constraint is expected to be applied; after it
		// ends, none is.
		Assert.NotEqual(InputManagement.InputConstraints.ConstraintTypeEnum.None, main.InputManager.GetAppliedConstraints().Get());
		Player.RunSeconds(2.1f);
		Assert.Equal("Bye", panel.subtitleText.text);
		// After the first entry, the subtitle-completed listener has fired once and the
		// all-completed listener not yet.
		Assert.Equal((1, 0), (steps, completed));
		Player.RunSeconds(2.1f);
		Game.NoExceptions();
		Assert.Equal((1, 1), (steps, completed));
		Assert.False(panel.gameObject.activeSelf);
		Assert.False(gui.Dialogue_IsConversationPlaying(""));
		Assert.Equal(InputManagement.InputConstraints.ConstraintTypeEnum.None, main.InputManager.GetAppliedConstraints().Get());
	}

	[Fact]
	public void StopAndCloseEndTheConversationEarly()
	{
		var main = Game.Boot();
		var gui = main.GuiManager;
		Talk("TEST/TALK", "Hello", "Ciao", "Bye", "Addio");
		int completed = 0;
		gui.AddListener_DialogueConversationAllCompleted((s, e) => completed++);
		gui.Dialogue_StartConversation("TEST/TALK");
		Assert.True(gui.Dialogue_IsConversationPlaying("TEST/TALK"));
		Assert.False(gui.Dialogue_IsConversationPlaying("GAME/WORDS/YES"));
		// Closing ends the conversation without raising all-completed, unlike
		// StopConversations(true) below.
		gui.Dialogue_CurrentConversationClose();
		Assert.False(gui.Dialogue_IsConversationPlaying("TEST/TALK"));
		Assert.Equal(0, completed);
		gui.Dialogue_StartConversation("TEST/TALK");
		gui.Dialogue_StopConversations(true);
		Game.NoExceptions();
		Assert.Equal(1, completed);
		Assert.Null(DialogueManager.ConversationController);
		Assert.False(Ui(main, UiType.CharactersTalk).conversationUIElements.defaultNPCSubtitlePanel.gameObject.activeSelf);
	}

	[Fact]
	public void LanguageButtonSwitchesTheDialogueTexts()
	{
		var main = Game.Boot();
		var gui = main.GuiManager;
		var root = (GuiPanel_MainMenu_Root)main.MainMenuManager.Panel_MainMenu.Panel_Pages[0];
		Assert.Equal("Yes", gui.Dialogue_GetConversationText("GAME/WORDS/YES"));
		Player.Click(root.LanguagesDict["it"].Btn.gameObject);
		Assert.Equal("Sì", gui.Dialogue_GetConversationText("GAME/WORDS/YES"));
		// The title is read with index 1 as its second argument.
		Assert.Equal("Atto 1", gui.Dialogue_GetConversationText("GAME/TITLES/ATTO1", 1));
		// An unknown title is expected to yield an empty string.
		Assert.Equal("", gui.Dialogue_GetConversationText("NO/SUCH/CONVERSATION"));
		Talk("TEST/TALK", "Hello", "Ciao");
		gui.Dialogue_StartConversation("TEST/TALK");
		Game.NoExceptions();
		Assert.Equal("Ciao", Ui(main, UiType.CharactersTalk).conversationUIElements.defaultNPCSubtitlePanel.subtitleText.text);
		main.GameManager.GameProgressManager.SaveGameStatus();
		var file = Player.PrefsFile;
		// The callback points the new boot at the saved prefs file, so the chosen language must
		// survive a restart.
		main = Game.Boot(m => Player.PrefsFile = file);
		Assert.Equal("Sì", main.GuiManager.Dialogue_GetConversationText("GAME/WORDS/YES"));
	}

	[Fact]
	public void ChosenResponseLeadsToItsDestinationAndScoresTheLevel()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var db = DialogueManager.MasterDatabase;
		Assert.True(db.GetActor("Antonio").IsPlayer);
		Assert.False(db.GetActor("Player").IsPlayer);
		db.GetActor("Antonio").portrait = new Texture2D(8, 8);
		// Five entries: the question, "Coffee", "Tea", the reply and "Thanks"; entries 1, 2 and 4
		// then become actor 2's lines.
		var c = Talk("TEST/CHOICE", "Coffee or tea?", "", "Coffee", "", "Tea", "", "Here is your tea.", "", "Thanks", "");
		foreach (int i in new[] { 1, 2, 4 }) c.dialogueEntries[i].ActorID = 2;
		// The extra link from entry 0 to 2 gives the question two responses. Entry 1 is relinked
		// to 3, so both choices lead to the reply.
		c.dialogueEntries[0].outgoingLinks.Add(new Link(c.id, 0, c.id, 2));
		c.dialogueEntries[1].outgoingLinks[0].destinationDialogueID = 3;
		var score = main.GameManager.GameProgressManager.GetVariable(GameProgressManagement.VariableEnum.CurLevelResponsesPercentage).Values[0];
		float before = score.FloatValue;
		// Template sub-index 1 is expected to show the right spacer only, centred labels and the
		// central portrait.
		main.GuiManager.Dialogue_StartConversation("TEST/CHOICE", templateSubIndex: 1);
		var ui = Ui(main, UiType.CharactersTalk);
		var menu = (DialogueSystemCustomizedMenuPanel)ui.conversationUIElements.defaultMenuPanel;
		Player.RunSeconds(2.1f);
		Assert.True(menu.gameObject.activeSelf && menu.HorizontalSpacer_Right.activeSelf && !menu.HorizontalSpacer_Left.activeSelf);
		Assert.Equal(new[] { "Coffee", "Tea" }, menu.buttons.Where(b => b.gameObject.activeSelf).Select(b => b.text));
		Assert.Equal(TextAnchor.MiddleCenter, menu.buttons[0].label.uiText.alignment);
		Assert.True(menu.Img_CentralPortrait.transform.parent.gameObject.activeSelf && !menu.pcImage.enabled);
		Assert.Same(db.GetActor("Antonio").portrait, menu.Img_CentralPortrait.sprite?.texture);
		Player.Click(menu.buttons[1].gameObject);
		// Choosing "Tea" raises the score by one; the later "Thanks" response is expected to leave
		// it unchanged.
		Assert.Equal(before + 1, score.FloatValue);
		Assert.Equal("Here is your tea.", ui.conversationUIElements.defaultNPCSubtitlePanel.subtitleText.text);
		Player.RunSeconds(2.1f);
		// The second menu is expected to be laid out differently: left-aligned labels, and the
		// player image instead of the central portrait.
		Assert.Equal(TextAnchor.MiddleLeft, menu.buttons[0].label.uiText.alignment);
		Assert.True(!menu.Img_CentralPortrait.transform.parent.gameObject.activeSelf && menu.pcImage.enabled);
		Player.Click(menu.buttons[0].gameObject);
		Game.NoExceptions();
		Assert.Equal(before + 1, score.FloatValue);
		Assert.Null(DialogueManager.ConversationController);
	}

	/// <summary>
	/// Texts of the chat bubbles in hierarchy order.
	/// </summary>
	static string[] Bubbles(DialogueSystem_PhoneChatDialogueUI phone) => phone.MobileMessagesContainer.GetComponentsInChildren<GuiDialogueMobileChatItem>().Select(b => b.Text.text).ToArray();

	[Fact]
	public void PhoneChatShowsBubblesTypesTheReplyAndGoesOnWithTheContinueButton()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		level.TexturesConfig.Misc.Sprites = new[] { Player.MakeSprite("Photo") };
		DialogueManager.displaySettings.subtitleSettings.continueButton = DisplaySettings.SubtitleSettings.ContinueButtonMode.Always;
		// Entries: an empty opener, "Are you there?", "On my way", "Hurry!" and "Yesterday".
		var c = Talk("TEST/CHAT", "", "", "Are you there?", "", "On my way", "", "Hurry!", "", "Yesterday", "");
		c.dialogueEntries[2].ActorID = 2;
		// Clearing entry 3's links ends the chat after "Hurry!", so entry 4 is never reached.
		c.dialogueEntries[3].outgoingLinks.Clear();
		// ImgIndex 0 makes the "Hurry!" bubble show the level's first misc sprite.
		Field.SetValue(c.dialogueEntries[3].fields, "ImgIndex", "0");
		// Tagged for history, the unreachable "Yesterday" entry is expected as the first bubble,
		// before the live messages.
		Field.SetValue(c.dialogueEntries[4].fields, "Tag_OnHistory", true);
		var silvia = DialogueManager.MasterDatabase.GetActor("Silvia");
		silvia.portrait = new Texture2D(8, 8);
		main.GuiManager.Dialogue_StartConversation("TEST/CHAT", uiType: UiType.CharactersPhoneChat);
		var phone = (DialogueSystem_PhoneChatDialogueUI)Ui(main, UiType.CharactersPhoneChat);
		Assert.Equal((silvia.portrait, "Silvia"), (phone.Img_ConversantPortrait.texture, phone.Text_ConversantName.text));
		Assert.Equal(new[] { "Yesterday", "Are you there?" }, Bubbles(phone));
		Assert.False(phone.Btn_Continue.gameObject.activeSelf);
		Player.RunSeconds(2.1f);
		Player.Click(phone.Btn_Continue.gameObject);
		Player.RunSeconds(0.1f);
		Assert.True(phone.MobileMessageEditor.IsActive && !phone.Btn_Continue.gameObject.activeSelf);
		// The player's reply is typed out; 0.1 s in, only 1 to 8 characters are visible.
		Assert.InRange(phone.MobileMessageEditor.Text.maxVisibleCharacters, 1, 8);
		Player.RunSeconds(1.5f);
		Assert.False(phone.MobileMessageEditor.IsActive);
		Assert.Equal(new[] { "Yesterday", "Are you there?", "On my way" }, Bubbles(phone));
		Player.RunSeconds(2.1f);
		Assert.True(phone.Btn_Continue.gameObject.activeSelf);
		Player.Click(phone.Btn_Continue.gameObject);
		var items = phone.MobileMessagesContainer.GetComponentsInChildren<GuiDialogueMobileChatItem>();
		Assert.Equal(("Hurry!", level.TexturesConfig.Misc.Sprites[0]), (items[3].Text.text, items[3].Img.sprite));
		// The NPC bubble's text is black and the player's white.
		Assert.Equal((Color.black, Color.white), (items[1].Text.color, items[2].Text.color));
		Player.RunSeconds(2.1f);
		Player.Click(phone.Btn_Continue.gameObject);
		Game.NoExceptions();
		Assert.Null(DialogueManager.ConversationController);
	}

	[Fact]
	public void PhoneChatReplaysTheLastMessagesAndSwitchesTemplates()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		var gui = main.GuiManager;
		Talk("TEST/CHAT1", "One", "", "Two", "", "Three", "");
		var c = Talk("TEST/CHAT2", "Four", "", "Yes", "", "No", "");
		// In CHAT2 "Yes" and "No" are player lines. Entry 1 gets no onward link, and entry 0 gains
		// a link to 2, so "Four" offers both as a menu.
		c.dialogueEntries[1].ActorID = c.dialogueEntries[2].ActorID = 2;
		c.dialogueEntries[1].outgoingLinks.Clear();
		c.dialogueEntries[0].outgoingLinks.Add(new Link(c.id, 0, c.id, 2));
		gui.Dialogue_StartConversation("TEST/CHAT1", uiType: UiType.CharactersPhoneChat);
		Player.RunSeconds(6.5f);
		Assert.Null(DialogueManager.ConversationController);
		// resumeLastMessages 2 replays the last two bubbles of the earlier chat ("Two", "Three")
		// before "Four".
		gui.Dialogue_StartConversation("TEST/CHAT2", uiType: UiType.CharactersPhoneChat, resumeLastMessages: 2);
		Player.Frame();
		var phone = (DialogueSystem_PhoneChatDialogueUI)Ui(main, UiType.CharactersPhoneChat);
		Assert.Equal(new[] { "Two", "Three", "Four" }, Bubbles(phone));
		Player.RunSeconds(2.1f);
		var panels = phone.conversationUIElements.menuPanels;
		Assert.Equal(new[] { true, false, false, false }, panels.Select(p => p.gameObject.activeSelf));
		// Switching to template 1 is expected to make that template's first response panel,
		// panels[2], the active menu.
		gui.Dialogue_SetTemplate(1, 1, true);
		Assert.Same(phone.MobileTemplates[1].ResponsePanels[0], phone.conversationUIElements.defaultMenuPanel);
		Assert.Equal(new[] { false, false, true, false }, panels.Select(p => p.gameObject.activeSelf));
		Assert.Equal(new[] { "Yes", "No" }, panels[2].buttons.Where(b => b.gameObject.activeSelf).Select(b => b.text));
		Player.Click(panels[2].buttons[1].gameObject);
		Player.RunSeconds(1.5f);
		Game.NoExceptions();
		Assert.Equal(new[] { "Two", "Three", "Four", "No" }, Bubbles(phone));
	}

	[Fact]
	public void VideoCallCommandCrossFadesTheImage()
	{
		var main = Game.Boot();
		var level = Game.LoadAct(main);
		level.TexturesConfig.Misc.Sprites = new[] { Player.MakeSprite("Room"), Player.MakeSprite("Face") };
		// The entry script sends SetImgRight with sprite index 1 to the video call panel.
		Talk("TEST/CALL", "Look", "").dialogueEntries[0].userScript = "Dialogue_CurPanel_SendCommand(\"SetImgRight\", 1)";
		main.GuiManager.Dialogue_StartConversation("TEST/CALL", uiType: UiType.VideoCall);
		var right = ((DialogueSystem_VideoCallDialogueUI)Ui(main, UiType.VideoCall)).ImgSwapper_Right;
		Player.RunSeconds(0.5f);
		// Halfway through, both images are partly transparent; after the fade only Img1 is
		// enabled, holding the new sprite.
		Assert.InRange(right.Img1.color.a, 0.4f, 0.6f);
		Assert.InRange(right.Img0.color.a, 0.4f, 0.6f);
		Player.RunSeconds(0.6f);
		Game.NoExceptions();
		Assert.Same(level.TexturesConfig.Misc.Sprites[1], right.Img1.sprite);
		Assert.True(right.Img1.enabled && !right.Img0.enabled);
	}

	[Fact]
	public void EntryScriptSendsCommandsToTheCutSceneAndToThePhoneNotification()
	{
		var main = Game.Boot();
		Game.LoadAct(main);
		Talk("TEST/PING", "Ping", "").dialogueEntries[0].userScript = "Dialogue_CutScene_SendCommand(\"Shake\", 2); Dialogue_CurPanel_SendCommand(\"Show_MsgNotification\", 3)";
		// Game.Log captures the log written while the conversation starts, so the cut scene
		// command can be found in it.
		var log = Game.Log(() => main.GuiManager.Dialogue_StartConversation("TEST/PING", uiType: UiType.CharactersPhoneChat));
		Game.NoExceptions();
		Assert.Contains("CutScene_Examine - Received command: Shake param: 2", log.ToString());
		var badge = ((DialogueSystem_PhoneChatDialogueUI)Ui(main, UiType.CharactersPhoneChat)).MessageNotificationsConfigs[0];
		// The notification count shows the command's parameter 3, and the incoming-alert sound is
		// expected to be playing.
		Assert.Equal((true, "Marco", "3"), (badge.Root.activeSelf, badge.Label_Sender.text, badge.Label_HowMany.text));
		Assert.Contains(main.AudioManager.GetComponentsInChildren<AudioSource>(), s => s.clip != null && s.clip.name == "PhoneIncomingAlert" && s.isPlaying);
	}
}
