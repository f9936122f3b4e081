// Stand-in for PixelCrushers Dialogue System data: a database of actors and conversations built in code, fields, localization.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
	public enum FieldType { Text, Number, Boolean, Actor, Localization }

	[Serializable]
	public class Field
	{
		public string title;
		public string value;
		public FieldType type;

		public Field() { }
		public Field(string title, string value, FieldType type = FieldType.Text)
		{
			this.title = title;
			this.value = value;
			this.type = type;
		}

		public static Field Lookup(List<Field> fields, string title)
		{
			return fields?.Find(f => f.title == title);
		}

		public static string LookupValue(List<Field> fields, string title)
		{
			return Lookup(fields, title)?.value;
		}

		public static int LookupInt(List<Field> fields, string title)
		{
			return int.TryParse(LookupValue(fields, title), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
		}

		public static bool LookupBool(List<Field> fields, string title)
		{
			return bool.TryParse(LookupValue(fields, title), out var v) && v;
		}

		public static void SetValue(List<Field> fields, string title, string value, FieldType type = FieldType.Text)
		{
			var f = Lookup(fields, title);
			if (f == null)
			{
				fields.Add(new Field(title, value, type));
			}
			else
			{
				f.value = value;
			}
		}

		public static void SetValue(List<Field> fields, string title, int value, FieldType type = FieldType.Number)
		{
			SetValue(fields, title, value.ToString(CultureInfo.InvariantCulture), type);
		}

		public static void SetValue(List<Field> fields, string title, bool value)
		{
			SetValue(fields, title, value ? "True" : "False", FieldType.Boolean);
		}
	}

	[Serializable]
	public class Link
	{
		public int originConversationID;
		public int originDialogueID;
		public int destinationConversationID;
		public int destinationDialogueID;

		public Link() { }
		public Link(int originConversationID, int originDialogueID, int destinationConversationID, int destinationDialogueID)
		{
			this.originConversationID = originConversationID;
			this.originDialogueID = originDialogueID;
			this.destinationConversationID = destinationConversationID;
			this.destinationDialogueID = destinationDialogueID;
		}
	}

	[Serializable]
	public class Actor
	{
		public int id;
		public List<Field> fields = new List<Field>();
		public Texture2D portrait;

		public string Name { get { return Field.LookupValue(fields, "Name"); } set { Field.SetValue(fields, "Name", value); } }
		public bool IsPlayer { get { return Field.LookupBool(fields, "IsPlayer"); } set { Field.SetValue(fields, "IsPlayer", value); } }
	}

	[Serializable]
	public class DialogueEntry
	{
		public int id;
		public int conversationID;
		public List<Field> fields = new List<Field>();
		public List<Link> outgoingLinks = new List<Link>();
		public string userScript = "";

		public int ActorID { get { return Field.LookupInt(fields, "Actor"); } set { Field.SetValue(fields, "Actor", value, FieldType.Actor); } }
		public int ConversantID { get { return Field.LookupInt(fields, "Conversant"); } set { Field.SetValue(fields, "Conversant", value, FieldType.Actor); } }
		public string DialogueText { get { return Field.LookupValue(fields, "Dialogue Text") ?? ""; } set { Field.SetValue(fields, "Dialogue Text", value, FieldType.Localization); } }
		public string MenuText { get { return Field.LookupValue(fields, "Menu Text") ?? ""; } set { Field.SetValue(fields, "Menu Text", value, FieldType.Localization); } }
		public string Sequence { get { return Field.LookupValue(fields, "Sequence") ?? ""; } set { Field.SetValue(fields, "Sequence", value); } }

		// Localized text lives in a field titled with the language code ("it"); menu text in "Menu Text it".
		public string currentDialogueText => Localized(DialogueText, Localization.Language);
		public string currentMenuText => Localized(MenuText, "Menu Text " + Localization.Language);

		string Localized(string defaultText, string title)
		{
			var v = string.IsNullOrEmpty(Localization.Language) ? null : Field.LookupValue(fields, title);
			return string.IsNullOrEmpty(v) ? defaultText : v;
		}
	}

	[Serializable]
	public class Conversation
	{
		public int id;
		public List<Field> fields = new List<Field>();
		public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

		public string Title { get { return Field.LookupValue(fields, "Title"); } set { Field.SetValue(fields, "Title", value); } }
		public int ActorID { get { return Field.LookupInt(fields, "Actor"); } set { Field.SetValue(fields, "Actor", value, FieldType.Actor); } }
		public int ConversantID { get { return Field.LookupInt(fields, "Conversant"); } set { Field.SetValue(fields, "Conversant", value, FieldType.Actor); } }

		public DialogueEntry GetDialogueEntry(int dialogueEntryID)
		{
			return dialogueEntries.Find(e => e.id == dialogueEntryID);
		}
	}

	public class DialogueDatabase : ScriptableObject
	{
		public List<Actor> actors = new List<Actor>();
		public List<Conversation> conversations = new List<Conversation>();

		public Actor GetActor(int id)
		{
			return actors.Find(a => a.id == id);
		}

		public Actor GetActor(string actorName)
		{
			return actors.Find(a => a.Name == actorName);
		}

		public Conversation GetConversation(string conversationTitle)
		{
			return conversations.Find(c => c.Title == conversationTitle);
		}

		public Conversation GetConversation(int conversationID)
		{
			return conversations.Find(c => c.id == conversationID);
		}

		public DialogueEntry GetDialogueEntry(int conversationID, int dialogueEntryID)
		{
			return GetConversation(conversationID)?.GetDialogueEntry(dialogueEntryID);
		}

		public DialogueEntry GetDialogueEntry(Link link)
		{
			return link == null ? null : GetDialogueEntry(link.destinationConversationID, link.destinationDialogueID);
		}
	}

	public static class Localization
	{
		static string language = "";

		public static string Language { get { return language; } set { language = value ?? ""; } }
	}
}
