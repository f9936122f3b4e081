/*
 * Shows one gallery slide: Configure takes an ImgSlideConfiguration as its first argument, shows
 * its sprite, and sets its subtitle only when a subtitle label is assigned.
 */
using UnityEngine;
using TMPro;
using GalleryImageSwipe = GuiPanel_GalleryImageSwipe;
public class GuiImgGallerySlide : GuiComponent
{
	#region Prefab Slots
		public UnityEngine.UI.Image Img;
        public TextMeshProUGUI Label_SubTitle;
	#endregion

    #region Base Methods

	override public void Init(object[] objs)
	{
		base.Init(objs);
	}

	override public void Configure(object[] objs)
	{
		base.Configure(objs);

		// objs[0] must be an ImgSlideConfiguration, or this cast throws.
		GalleryImageSwipe.ImgSlideConfiguration config = (GalleryImageSwipe.ImgSlideConfiguration)objs[0];
		Sprite img = config.ImgSprite;
		if(Label_SubTitle != null)
			Label_SubTitle.text = config.Subtitle;
		Img.sprite = img;
		Img.enabled = true;
	}

	#endregion
}
