// Stand-in for PixelCrushers DialogueManager/DialogueSystemController: the database, display settings and the running conversation.
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
	[Serializable]
	public class DisplaySettings
	{
		public GameObject dialogueUI;
		public SubtitleSettings subtitleSettings = new SubtitleSettings();
		public InputSettings inputSettings = new InputSettings();

		[Serializable]
		public class SubtitleSettings
		{
			public enum ContinueButtonMode { Never, Always }

			public bool showNPCSubtitlesDuringLine = true;
			public bool showPCSubtitlesDuringLine = false;
			public float subtitleCharsPerSecond = 30;
			public float minSubtitleSeconds = 2;
			public ContinueButtonMode continueButton = ContinueButtonMode.Never;
		}

		[Serializable]
		public class InputSettings
		{
			public bool alwaysForceResponseMenu = true;
		}
	}

	public class DialogueSystemController : MonoBehaviour
	{
		public DialogueDatabase initialDatabase;
		public DisplaySettings displaySettings = new DisplaySettings();

		/// <summary>
		/// MasterDatabase here is the initial database itself, created empty when none is assigned,
		/// unlike the Dialogue System, whose master database is a separate database that loaded
		/// databases are merged into.
		/// </summary>
		public DialogueDatabase MasterDatabase
		{
			get
			{
				if (initialDatabase == null) initialDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
				return initialDatabase;
			}
		}

		private void Update()
		{
			if (DialogueManager.instance == this) DialogueManager.conversationView?.Tick(Time.unscaledDeltaTime);
		}
	}

	public static class DialogueTime
	{
		public static bool IsPaused { get; set; }
	}

	public static class DialogueManager
	{
		static DialogueSystemController m_instance;
		static ConversationController m_controller;

		public static DialogueSystemController instance
		{
			get
			{
				if (m_instance == null) m_instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
				if (m_instance == null) m_instance = new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>();
				return m_instance;
			}
		}

		public static DialogueSystemController Instance => instance;
		public static DialogueDatabase MasterDatabase => instance.MasterDatabase;
		public static DisplaySettings displaySettings => instance.displaySettings;
		public static ConversationController ConversationController => m_controller;
		public static ConversationView conversationView => m_controller?.ConversationView;
		public static ConversationModel ConversationModel => m_controller?.ConversationModel;
		public static ConversationState CurrentConversationState { get; internal set; }

		public static void UseDialogueUI(GameObject gameObject)
		{
			displaySettings.dialogueUI = gameObject;
		}

		/// <summary>
		/// The actor and conversant transforms are ignored in this stub, unlike the Dialogue
		/// System, which uses them as the conversation's participants.
		/// </summary>
		public static void StartConversation(string title, Transform actor = null, Transform conversant = null, int initialDialogueEntryID = -1)
		{
			var db = MasterDatabase;
			var conv = db.GetConversation(title);
			var entry = conv == null ? null : initialDialogueEntryID >= 0 ? conv.GetDialogueEntry(initialDialogueEntryID)
				: conv.GetDialogueEntry(0) ?? (conv.dialogueEntries.Count > 0 ? conv.dialogueEntries[0] : null);
			if (entry == null)
			{
				Debug.LogWarning("Dialogue System: Conversation '" + title + "' (entry " + initialDialogueEntryID + ") not found in database.");
				return;
			}
			StopConversation();
			var go = displaySettings.dialogueUI;
			var view = new ConversationView();
			var controller = new ConversationController(new ConversationModel(db), view);
			m_controller = controller;
			view.Initialize(go != null ? go.GetComponent<StandardDialogueUI>() : null);
			if (controller.IsActive) controller.GotoState(controller.ConversationModel.GetState(entry));
		}

		public static void StopConversation()
		{
			m_controller?.Close();
		}

		public static void Pause()
		{
			DialogueTime.IsPaused = true;
		}

		public static void Unpause()
		{
			DialogueTime.IsPaused = false;
		}

		internal static void OnControllerClosed(ConversationController controller)
		{
			if (m_controller != controller) return;
			m_controller = null;
			CurrentConversationState = null;
		}

		internal static void ResetStatics()
		{
			m_instance = null;
			m_controller = null;
			CurrentConversationState = null;
			DialogueTime.IsPaused = false;
			Localization.Language = "";
		}
	}
}
