/*
 * Shows a chat message being typed out by the TypeWriter on Text, then notifies listeners with the
 * message's actor id once typing has ended and DelayOnFinishedTyping seconds have passed. SetText
 * stores the actor id and starts typing. onTypeWriterFinished stamps the finish time, and Update
 * fires the queued handlers on the first frame after the delay. The handlers are then dropped, so
 * each callback runs once. IsActive plays the Show or Hide animator trigger and clears the text on
 * hide.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DialogueSystem = DialogueSystem_PhoneChatDialogueUI;

public class GuiDialogueMobileMsgEditor : MonoBehaviour
{
	public TMP_Text Text;
	public float DelayOnFinishedTyping = 1;

	private System.EventHandler<DialogueSystem.EventArgs_MsgEditorFinished> eventHandler_TypeWriterFinished;
	private TypeWriter typeWriter;
	private bool _isActive;

	/// <summary>
	/// -1 means no notification is pending; any other value is the Time.time at which typing ended.
	/// </summary>
	private float finishedTypingAtTime;
	private int actorID;

	#region Custom Methods

	public bool IsActive
	{
		get { return _isActive; }
		set
		{
			// Triggers fire only on a real change, so setting the same value again does not replay
			// the animation.
			if (value != _isActive)
			{
				if (value)
				{
					finishedTypingAtTime = -1;
					GetComponent<Animator>().SetTrigger("Show");
				}
				else
				{
					clear();
					finishedTypingAtTime = -1;
					GetComponent<Animator>().SetTrigger("Hide");
				}
			}
			_isActive = value;
		}
	}

	private void Awake()
	{
		typeWriter = Text.GetComponent<TypeWriter>();
		finishedTypingAtTime = -1;
	}

	private void Start()
	{
		// Types a single space under actor id -1 so the box has content and layout before any real
		// message arrives.
		SetText(" ", -1);
	}

	public void AddListener_TypeWriterFinished(System.EventHandler<DialogueSystem.EventArgs_MsgEditorFinished> callBack)
	{
		eventHandler_TypeWriterFinished += callBack;
	}

	public void SetText(string text, int actorId, System.EventHandler<DialogueSystem.EventArgs_MsgEditorFinished> callBack = null)
	{
		finishedTypingAtTime = -1;
		actorID = actorId;
		LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
		typeWriter.OriginalText = text;
		typeWriter.AddListener_Finished(onTypeWriterFinished);
		typeWriter.Play(TypeWriter.TimeModeEnum.Scaled);

		if (callBack != null)
		{
			AddListener_TypeWriterFinished(callBack);
		}
	}

	private void clear()
	{
		typeWriter.Clear(" ");
		LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
	}

	private void onTypeWriterFinished(object sender, System.EventArgs e)
	{
		finishedTypingAtTime = Time.time;
	}

	private void Update()
	{
		// Example: typing ends at 10.0 with a delay of 1, so the handlers fire on the first frame
		// where Time.time is at least 11.0.
		if (finishedTypingAtTime > -1 && Time.time - finishedTypingAtTime >= DelayOnFinishedTyping)
		{
			if (eventHandler_TypeWriterFinished != null)
			{
				eventHandler_TypeWriterFinished(this, new DialogueSystem.EventArgs_MsgEditorFinished(actorID));
				// Clearing after the call makes every callback passed to SetText one-shot.
				eventHandler_TypeWriterFinished = null;
			}
			finishedTypingAtTime = -1;
		}
	}

	#endregion
}
