/*
 * Fills the label with a conversation line, fetched by conversation name and entry id, then
 * applies the shared popup settings from PopUpBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpBark : PopUpBase
{
	public Text Label;

	public void SetBark(string conversationName, int dialogueEntryId, float lifeDuration = -1, bool restartIfPlaying = true, bool hideOnClick=true, System.EventHandler clickCallback = null,bool showAlso = true)
	{
		Label.text = Main.Instance.GuiManager.Dialogue_GetConversationText(conversationName,dialogueEntryId);
		set(lifeDuration,restartIfPlaying,hideOnClick,clickCallback,showAlso);
	}
}
