// Stand-in for PixelCrushers conversation runtime: model (states, scripts, responses), controller and view (line timing, continue, menu).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
	public enum CharacterType { PC, NPC }

	public class CharacterInfo
	{
		public int id;
		public string nameInDatabase;
		public CharacterType characterType;

		public CharacterInfo(int id, string nameInDatabase, CharacterType characterType)
		{
			this.id = id;
			this.nameInDatabase = nameInDatabase;
			this.characterType = characterType;
		}

		public bool isPlayer => characterType == CharacterType.PC;
		public bool isNPC => characterType == CharacterType.NPC;

		public static string GetLocalizedDisplayNameInDatabase(string nameInDatabase)
		{
			var actor = DialogueManager.MasterDatabase.GetActor(nameInDatabase);
			if (actor == null) return nameInDatabase;
			var n = string.IsNullOrEmpty(Localization.Language) ? null : Field.LookupValue(actor.fields, "Display Name " + Localization.Language);
			if (string.IsNullOrEmpty(n)) n = Field.LookupValue(actor.fields, "Display Name");
			return string.IsNullOrEmpty(n) ? actor.Name : n;
		}
	}

	public class FormattedText
	{
		public string text;

		public FormattedText(string text = "") { this.text = text; }

		/// <summary>
		/// Only [var=name] tags are replaced here; the real parser also handles its other markup
		/// codes, such as emphasis tags.
		/// </summary>
		public static FormattedText Parse(string rawText)
		{
			return new FormattedText(Regex.Replace(rawText ?? "", @"\[var=([^\]]+)\]", m => DialogueLua.GetVariable(m.Groups[1].Value).AsString));
		}
	}

	public class Subtitle
	{
		public CharacterInfo speakerInfo;
		public CharacterInfo listenerInfo;
		public FormattedText formattedText;
		public string sequence;
		public DialogueEntry dialogueEntry;

		public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
		{
			this.speakerInfo = speakerInfo;
			this.listenerInfo = listenerInfo;
			this.formattedText = formattedText;
			this.sequence = sequence;
			this.dialogueEntry = dialogueEntry;
		}
	}

	public class Response
	{
		public FormattedText formattedText;
		public DialogueEntry destinationEntry;
		public bool enabled;

		public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled = true)
		{
			this.formattedText = formattedText;
			this.destinationEntry = destinationEntry;
			this.enabled = enabled;
		}
	}

	public class SelectedResponseEventArgs : EventArgs
	{
		public Response response;

		public SelectedResponseEventArgs(Response response) { this.response = response; }

		public DialogueEntry DestinationEntry => response?.destinationEntry;
	}

	public class ConversationState
	{
		public Subtitle subtitle;
		public Response[] npcResponses;
		public Response[] pcResponses;

		public ConversationState(Subtitle subtitle, Response[] npcResponses, Response[] pcResponses)
		{
			this.subtitle = subtitle;
			this.npcResponses = npcResponses;
			this.pcResponses = pcResponses;
		}

		public bool hasNPCResponse => npcResponses.Length > 0;
		public bool hasPCResponses => pcResponses.Length > 0;
	}

	public class ConversationModel
	{
		readonly DialogueDatabase database;

		public ConversationModel(DialogueDatabase database) { this.database = database; }

		// Runs the entry's script on entering it, then builds its line and the responses its links lead to.
		public ConversationState GetState(DialogueEntry entry)
		{
			if (entry == null) return null;
			Lua.Run(entry.userScript);
			var subtitle = new Subtitle(Info(entry.ActorID), Info(entry.ConversantID), FormattedText.Parse(entry.currentDialogueText), entry.Sequence, entry);
			var npc = new List<Response>();
			var pc = new List<Response>();
			// Link conditions are not evaluated here, so every linked entry becomes an enabled
			// response; the real model checks each destination's condition first.
			foreach (var link in entry.outgoingLinks)
			{
				var dest = database.GetDialogueEntry(link);
				if (dest == null) continue;
				var text = dest.currentMenuText;
				var response = new Response(FormattedText.Parse(string.IsNullOrEmpty(text) ? dest.currentDialogueText : text), dest);
				(Info(dest.ActorID).isPlayer ? pc : npc).Add(response);
			}
			return new ConversationState(subtitle, npc.ToArray(), pc.ToArray());
		}

		public int GetConversationID(ConversationState state)
		{
			return state?.subtitle?.dialogueEntry?.conversationID ?? -1;
		}

		CharacterInfo Info(int actorID)
		{
			var actor = database.GetActor(actorID);
			return new CharacterInfo(actorID, actor?.Name, actor != null && actor.IsPlayer ? CharacterType.PC : CharacterType.NPC);
		}
	}

	public class ConversationController
	{
		ConversationState state;

		public ConversationModel ConversationModel { get; }
		public ConversationView ConversationView { get; }
		public bool IsActive { get; private set; }

		public ConversationController(ConversationModel model, ConversationView view)
		{
			ConversationModel = model;
			ConversationView = view;
			IsActive = true;
			view.FinishedSubtitleHandler += OnFinishedSubtitle;
			view.SelectedResponseHandler += OnSelectedResponse;
		}

		public void GotoState(ConversationState state)
		{
			if (!IsActive) return;
			if (state == null)
			{
				Close();
				return;
			}
			this.state = state;
			DialogueManager.CurrentConversationState = state;
			ConversationView.StartSubtitle(state.subtitle);
		}

		void OnFinishedSubtitle(object sender, EventArgs e)
		{
			if (!IsActive) return;
			if (state.hasNPCResponse) GotoState(ConversationModel.GetState(state.npcResponses[0].destinationEntry));
			else if (state.pcResponses.Length == 1 && !DialogueManager.displaySettings.inputSettings.alwaysForceResponseMenu) GotoState(ConversationModel.GetState(state.pcResponses[0].destinationEntry));
			else if (state.hasPCResponses) ConversationView.ShowResponses(state.subtitle, state.pcResponses, 0f);
			else Close();
		}

		void OnSelectedResponse(object sender, SelectedResponseEventArgs e)
		{
			GotoState(ConversationModel.GetState(e.DestinationEntry));
		}

		public void Close()
		{
			if (!IsActive) return;
			IsActive = false;
			ConversationView.Close();
			DialogueManager.OnControllerClosed(this);
		}
	}

	public class ConversationView
	{
		StandardDialogueUI ui;
		Subtitle current;
		bool lineActive, shown, waitForContinue;
		float remaining;

		public event EventHandler FinishedSubtitleHandler;
		public event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

		public void Initialize(StandardDialogueUI ui)
		{
			this.ui = ui;
			if (ui == null) return;
			ui.SelectedResponseHandler += OnSelectedResponse;
			ui.Open();
		}

		// A line is shown when it has text and its speaker's kind is shown; it ends after its sequence's Delay (default
		// max(minSubtitleSeconds, chars / charsPerSecond)) unless it waits for continue; unshown lines with no sequence end at once.
		public void StartSubtitle(Subtitle subtitle)
		{
			var settings = DialogueManager.displaySettings.subtitleSettings;
			var text = subtitle.formattedText.text;
			current = subtitle;
			shown = ui != null && !string.IsNullOrEmpty(text) && (subtitle.speakerInfo.isNPC ? settings.showNPCSubtitlesDuringLine : settings.showPCSubtitlesDuringLine);
			if (shown) ui.ShowSubtitle(subtitle);
			var sequence = string.IsNullOrWhiteSpace(subtitle.sequence) ? (shown ? "Delay({{end}})" : "") : subtitle.sequence;
			var end = Mathf.Max(settings.minSubtitleSeconds, text.Length / Mathf.Max(1f, settings.subtitleCharsPerSecond));
			sequence = sequence.Replace("{{default}}", "Delay({{end}})").Replace("{{end}}", end.ToString(CultureInfo.InvariantCulture));
			remaining = 0;
			// Only Delay(n) commands are read, and the longest one sets the line's time; the real
			// sequencer runs every command in the sequence.
			foreach (Match m in Regex.Matches(sequence, @"Delay\(\s*([0-9.]+)\s*\)"))
			{
				remaining = Mathf.Max(remaining, float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
			}
			waitForContinue = shown && settings.continueButton == DisplaySettings.SubtitleSettings.ContinueButtonMode.Always;
			lineActive = true;
			if (!waitForContinue && remaining <= 0) FinishSubtitle();
		}

		internal void Tick(float deltaTime)
		{
			if (!lineActive || waitForContinue || DialogueTime.IsPaused) return;
			remaining -= deltaTime;
			if (remaining <= 0) FinishSubtitle();
		}

		internal void OnConversationContinue(StandardDialogueUI sender)
		{
			if (lineActive && sender == ui) FinishSubtitle();
		}

		void FinishSubtitle()
		{
			lineActive = false;
			if (shown) ui.HideSubtitle(current);
			FinishedSubtitleHandler?.Invoke(this, EventArgs.Empty);
		}

		public void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
		{
			if (ui != null) ui.ShowResponses(subtitle, responses, timeout);
			else SelectResponse(new SelectedResponseEventArgs(responses[0]));
		}

		public void SelectResponse(SelectedResponseEventArgs e)
		{
			if (ui != null) ui.HideResponses();
			SelectedResponseHandler?.Invoke(this, e);
		}

		void OnSelectedResponse(object sender, SelectedResponseEventArgs e)
		{
			SelectResponse(e);
		}

		public void Close()
		{
			lineActive = false;
			if (ui == null) return;
			ui.SelectedResponseHandler -= OnSelectedResponse;
			ui.Close();
		}
	}
}
