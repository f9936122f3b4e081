// The dialogue database the main scene's Dialogue Manager would hold: the texts the menus and acts read, in English with an Italian field.
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Builds the database for the Dialogue Manager that MainScene creates; each text is a conversation
/// found by its title.
/// </summary>
public static class Dialogues
{
	/// <summary>
	/// Actor ids 1 and 3 are the player and narrator that Text uses as fixed speaker ids.
	/// </summary>
	public static DialogueDatabase Database()
	{
		var db = ScriptableObject.CreateInstance<DialogueDatabase>();
		db.actors.Add(Actor(1, "Player", true));
		db.actors.Add(Actor(2, "Antonio", false));
		db.actors.Add(Actor(3, "Narrator", false));
		// Conversations get ids in call order, starting at 1.
		Text(db, "GAME/WORDS/YES", "Yes", "Sì");
		Text(db, "GAME/WORDS/NO", "No", "No");
		Text(db, "GAME/WORDS/RESUME", "Resume", "Riprendi");
		Text(db, "GAME/WORDS/NEWGAME", "New game", "Nuova partita");
		Text(db, "GAME/WORDS/CONTINUEGAME", "Continue", "Continua");
		Text(db, "GAME/WORDS/QUITACT", "Quit act", "Esci dall'atto");
		Text(db, "GAME/WORDS/CREDITS", "Credits", "Riconoscimenti");
		Text(db, "GAME/WORDS/START", "Start", "Inizia");
		Text(db, "GAME/WORDS/RYTHMGAME", "Rhythm game", "Gioco ritmico");
		Text(db, "GAME/WORDS/ACT", "Act", "Atto");
		Text(db, "GAME/NEWGAMECONFIRMATION", "Start a new game? Progress will be lost.", "Iniziare una nuova partita? I progressi andranno persi.");
		Text(db, "GAME/QUITACTCONFIRMATION", "Quit this act?", "Uscire da questo atto?");
		Text(db, "GAME/CREDITS", "Made by the team.", "Realizzato dal gruppo.");
		Text(db, "GAME/TITLES/RYTHMGAME/FINALSCORE", "Slides: [var=rythmGameUnlockedImages] / [var=rythmGameTotalImages]", "Immagini: [var=rythmGameUnlockedImages] / [var=rythmGameTotalImages]");
		// Runs from 1 through Acts inclusive, giving the keys ATTO1 to ATTO3 that GameConfig and
		// ActScene build from a zero-based index plus one.
		for (int i = 1; i <= MainScene.Acts; i++)
		{
			// Two pairs, an empty one and then "Act i", so the title conversation has entries 0
			// and 1, linked in that order.
			Text(db, "GAME/TITLES/ATTO" + i, "", "", "Act " + i, "Atto " + i);
			Text(db, "GAME/TITLES/RYTHMGAME/ATTI/ATTO" + i + "_TITLE", "Rhythm " + i, "Ritmo " + i);
			Text(db, "GAME/SLIDES/ATTO" + i + "_1", "First slide", "Prima immagine");
			Text(db, "GAME/SLIDES/ATTO" + i + "_2", "Second slide", "Seconda immagine");
		}
		return db;
	}

	static Actor Actor(int id, string name, bool isPlayer)
	{
		// The id is set in the initializer, and the name and player flag through properties.
		var actor = new Actor { id = id };
		actor.Name = name;
		actor.IsPlayer = isPlayer;
		return actor;
	}

	/// <summary>A conversation whose entries, in order, hold the given English/Italian text pairs, the narrator speaking to the player.</summary>
	public static Conversation Text(DialogueDatabase db, string title, params string[] englishItalian)
	{
		// Taking the count before adding gives id 1 to the first conversation and keeps ids unique
		// as long as conversations are added only here.
		var conversation = new Conversation { id = db.conversations.Count + 1 };
		conversation.Title = title;
		conversation.ActorID = 1;
		conversation.ConversantID = 3;
		// Walks the strings two at a time, and a trailing odd string has no pair and is skipped.
		// For example, four strings give i = 0 and 2, which become entries 0 and 1.
		for (int i = 0; i + 1 < englishItalian.Length; i += 2)
		{
			var entry = new DialogueEntry { id = i / 2, conversationID = conversation.id };
			entry.ActorID = 3;
			entry.ConversantID = 1;
			entry.DialogueText = englishItalian[i];
			// The Italian text goes in a localization field named "it", the same code the main
			// menu's language buttons use.
			Field.SetValue(entry.fields, "it", englishItalian[i + 1], FieldType.Localization);
			// Links the previous entry to this one; for i = 2 it adds a link from entry 0 to entry
			// 1. It reads the previous entry by index, so it works before this entry is appended.
			if (i > 0) conversation.dialogueEntries[i / 2 - 1].outgoingLinks.Add(new Link(conversation.id, i / 2 - 1, conversation.id, i / 2));
			conversation.dialogueEntries.Add(entry);
		}
		db.conversations.Add(conversation);
		return conversation;
	}
}
