// Stand-in for PixelCrushers Standard Dialogue UI: dialogue UI, subtitle and menu panels, response buttons, wrappers, UITextField.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers
{
	[Serializable]
	public class UITextField
	{
		/// <summary>
		/// Only a Unity UI Text is wrapped in this stub, while the Dialogue System's text field can
		/// also hold a TextMesh Pro text.
		/// </summary>
		public Text uiText;

		public string text
		{
			get { return uiText != null ? uiText.text : ""; }
			set { if (uiText != null) uiText.text = value; }
		}
	}
}

namespace PixelCrushers.DialogueSystem
{
	public class StandardDialogueUI : MonoBehaviour
	{
		public StandardUIDialogueControls conversationUIElements = new StandardUIDialogueControls();

		[field: NonSerialized] public event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

		public virtual void Awake()
		{
			conversationUIElements.Initialize();
			conversationUIElements.HideAll();
		}

		public virtual void Open()
		{
			conversationUIElements.Initialize();
		}

		public virtual void Close()
		{
			conversationUIElements.HideAll();
		}

		public virtual void ShowSubtitle(Subtitle subtitle)
		{
			var panel = conversationUIElements.PanelFor(subtitle);
			if (panel != null) panel.ShowSubtitle(subtitle);
		}

		public virtual void HideSubtitle(Subtitle subtitle)
		{
			var panel = conversationUIElements.PanelFor(subtitle);
			if (panel != null) panel.HideSubtitle(subtitle);
		}

		public virtual void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
		{
			var menu = conversationUIElements.defaultMenuPanel;
			// The menu panel first gets the portrait of the player actor who says the responses (the sprite's rect stays empty: nothing is rendered).
			var portrait = DialogueManager.MasterDatabase.GetActor(responses[0].destinationEntry.ActorID)?.portrait;
			if (menu != null && menu.pcImage != null) menu.pcImage.sprite = portrait != null ? Sprite.Create(portrait, default, new Vector2(0.5f, 0.5f)) : null;
			if (menu != null) menu.ShowResponses(subtitle, responses, transform);
		}

		public virtual void HideResponses()
		{
			var menu = conversationUIElements.defaultMenuPanel;
			if (menu != null) menu.HideResponses();
		}

		// A response button sends "OnClick" with its response to the UI; the conversation view goes on at its destination.
		public virtual void OnClick(object data)
		{
			SelectedResponseHandler?.Invoke(this, new SelectedResponseEventArgs(data as Response));
		}

		public virtual void OnContinue()
		{
			OnContinueConversation();
		}

		public virtual void OnContinueConversation()
		{
			DialogueManager.conversationView?.OnConversationContinue(this);
		}

		protected virtual void SetSubtitle(Subtitle subtitle, bool value) { }
	}

	[Serializable]
	public class StandardUIDialogueControls
	{
		public StandardUISubtitlePanel[] subtitlePanels = new StandardUISubtitlePanel[0];
		public StandardUISubtitlePanel defaultNPCSubtitlePanel;
		public StandardUISubtitlePanel defaultPCSubtitlePanel;
		public StandardUIMenuPanel[] menuPanels = new StandardUIMenuPanel[0];
		public StandardUIMenuPanel defaultMenuPanel;
		[NonSerialized] StandardUISubtitleControls subtitleControls;

		public StandardUISubtitleControls standardSubtitleControls => subtitleControls ??= new StandardUISubtitleControls();

		// Empty defaults fall back to the first panels (the PC panel to the second subtitle panel).
		public void Initialize()
		{
			if (defaultNPCSubtitlePanel == null && subtitlePanels.Length > 0) defaultNPCSubtitlePanel = subtitlePanels[0];
			if (defaultPCSubtitlePanel == null && subtitlePanels.Length > 1) defaultPCSubtitlePanel = subtitlePanels[1];
			if (defaultMenuPanel == null && menuPanels.Length > 0) defaultMenuPanel = menuPanels[0];
		}

		internal StandardUISubtitlePanel PanelFor(Subtitle subtitle)
		{
			return subtitle.speakerInfo.isPlayer && defaultPCSubtitlePanel != null ? defaultPCSubtitlePanel : defaultNPCSubtitlePanel;
		}

		internal void HideAll()
		{
			foreach (var p in new[] { defaultNPCSubtitlePanel, defaultPCSubtitlePanel })
			{
				if (p != null) p.HideImmediate();
			}
			foreach (var p in subtitlePanels)
			{
				if (p != null) p.HideImmediate();
			}
			foreach (var p in menuPanels)
			{
				if (p != null) p.HideImmediate();
			}
			if (defaultMenuPanel != null) defaultMenuPanel.HideImmediate();
		}
	}

	public class StandardUISubtitleControls
	{
		/// <summary>
		/// This is empty in this stub, unlike the Dialogue System, where it takes focus from every
		/// subtitle panel.
		/// </summary>
		public void UnfocusAll() { }
	}

	public class StandardUISubtitlePanel : MonoBehaviour
	{
		public UITextField subtitleText = new UITextField();

		[field: NonSerialized] protected bool haveSavedOriginalColor { get; set; }
		[field: NonSerialized] protected Color originalColor { get; set; }

		// Shows the line's text in the saved original colour (the text's own colour, unless one was set).
		public virtual void ShowSubtitle(Subtitle subtitle)
		{
			// No portrait, speaker name or typing effect is set here, unlike the Dialogue System's
			// subtitle panel.
			gameObject.SetActive(true);
			var t = subtitleText.uiText;
			if (t != null)
			{
				if (!haveSavedOriginalColor)
				{
					originalColor = t.color;
					haveSavedOriginalColor = true;
				}
				t.color = originalColor;
			}
			subtitleText.text = subtitle.formattedText.text;
		}

		public virtual void HideSubtitle(Subtitle subtitle)
		{
			// The panel hides at once in this stub, whatever its visibility, while the Dialogue
			// System's panels can stay open or animate closed according to their visibility
			// setting.
			HideImmediate();
		}

		public virtual void HideImmediate()
		{
			gameObject.SetActive(false);
		}
	}

	public class StandardUIMenuPanel : MonoBehaviour
	{
		public Image pcImage;
		public StandardUIResponseButton[] buttons = new StandardUIResponseButton[0];

		public virtual void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
		{
			gameObject.SetActive(true);
			SetResponseButtons(responses, target);
		}

		protected virtual void SetResponseButtons(Response[] responses, Transform target)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i] == null) continue;
				if (i < responses.Length) SetResponseButton(buttons[i], responses[i], target, i);
				else buttons[i].gameObject.SetActive(false);
			}
		}

		protected virtual void SetResponseButton(StandardUIResponseButton button, Response response, Transform target, int buttonNumber)
		{
			button.gameObject.SetActive(true);
			button.response = response;
			button.target = target;
			button.text = response.formattedText.text;
			button.Listen();
			button.isClickable = response.enabled;
		}

		public virtual void HideResponses()
		{
			HideImmediate();
		}

		public virtual void HideImmediate()
		{
			foreach (var b in buttons)
			{
				if (b != null) b.gameObject.SetActive(false);
			}
			gameObject.SetActive(false);
		}
	}

	public class StandardUIResponseButton : MonoBehaviour
	{
		public Button button;
		public UITextField label = new UITextField();
		[NonSerialized] public Response response;
		[NonSerialized] public Transform target;
		[NonSerialized] bool listening;

		public string text { get { return label.text; } set { label.text = value; } }

		public bool isClickable
		{
			get { return button != null && button.interactable; }
			set { if (button != null) button.interactable = value; }
		}

		public void OnClick()
		{
			if (target != null) target.SendMessage("OnClick", response);
		}

		internal void Listen()
		{
			if (button == null) button = GetComponent<Button>();
			if (button == null || listening) return;
			button.onClick.AddListener(OnClick);
			listening = true;
		}
	}
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
	public class StandardUIMenuPanel : global::PixelCrushers.DialogueSystem.StandardUIMenuPanel { }

	public class StandardUISubtitlePanel : global::PixelCrushers.DialogueSystem.StandardUISubtitlePanel { }
}
