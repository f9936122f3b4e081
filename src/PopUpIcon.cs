/*
 * Shows the sprite at iconIndex in SourceSpriteIcons, which must be a valid index, then applies
 * the shared popup settings from PopUpBase.
 */
using Dalsato.TimelineEzEvents;
using UnityEngine;

public class PopUpIcon : PopUpBase
{
	public SpriteRenderer Bubble;
	public Sprite[] SourceSpriteIcons;
	public SpriteRenderer CurSpriteRenderer;

	

	public void SetIcon(int iconIndex, float lifeDuration = -1,  bool restartIfPlaying = true, bool hideOnClick=true, System.EventHandler clickCallback = null,bool showAlso = true)
	{
		this.CurSpriteRenderer.sprite = SourceSpriteIcons[iconIndex];
		set(lifeDuration, restartIfPlaying, hideOnClick, clickCallback,showAlso);
	}

	
}
