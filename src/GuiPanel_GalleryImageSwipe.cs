/*
 * Shows a swipeable image gallery. Configure replaces the slides in a horizontal layout with one
 * SlidePrefab instance per ImgSlideConfiguration. While dragging, DragHandler moves the layout
 * directly. Each Update derives the nearest slide index from the layout's local x and, when not
 * dragging, eases toward that slide; a drag pushed past either end is cancelled. rebuildLayout
 * sets negative paddings from the gap between canvas width and layout width, and reruns whenever
 * the layout width changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI.Extensions;
using TMPro;

public class GuiPanel_GalleryImageSwipe : GuiPanel
{
    public UnityEngine.UI.HorizontalLayoutGroup HorizontalLayout;
    public GuiDragAndDropElementBase DragHandler;

    public GuiImgGallerySlide SlidePrefab;

    float curSwipeNormPos;
    /// <summary>
    /// The slide nearest to the current scroll position, clamped to 0..numImages-1 and shown
    /// 1-based in the label.
    /// </summary>
    public int curSwipeStablePosIndex;

    RectTransform parentCanvasRectTrans;
    RectTransform swipeRectTrans;
    /// <summary>
    /// Canvas width minus layout width. Each slide step spans the layout width plus half of this
    /// value.
    /// </summary>
    float bordersDiffTotal;

    int numImages;

    public override void Init(object[] objs)
    {
        base.Init(objs);
        DragHandler.Init();
        DragHandler.AddDraggingListener(onDragging);
        DragHandler.AddDragBeginListener(onDragBegin);
        DragHandler.AddDragEndListener(onDragEnd);

        // Requires the panel to sit under a Canvas.
        parentCanvasRectTrans = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        swipeRectTrans = HorizontalLayout.GetComponent<RectTransform>();
    }

    void onDragBegin(object sender, EventArgs e)
    {
        // Records the offset from the pointer to the layout, so dragging keeps the grabbed point
        // under the pointer.
        DragHandler.CalculateDragStartOffset(HorizontalLayout.transform);
    }

    void onDragging(object sender, EventArgs e)
    {
        HorizontalLayout.transform.position = DragHandler.WantedDragWorldPos;
    }

    void onDragEnd(object sender, EventArgs e)
    {
    }

    public override void Configure(object[] objs)
    {
        for (int i = 0; i < HorizontalLayout.transform.childCount; i++)
        {
            // Unity's Destroy is deferred to the end of the frame, so childCount stays constant
            // while this loop walks the indexes.
            Destroy(HorizontalLayout.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < objs.Length; i++)
        {
            GuiImgGallerySlide slide = GuiManagement.Instantiate(SlidePrefab, HorizontalLayout.transform);
            // Each entry must be a boxed ImgSlideConfiguration, otherwise the unboxing cast
            // throws.
            slide.Configure((ImgSlideConfiguration)objs[i]);
        }

        numImages = objs.Length;
    }

    public override void SetStatus(UnityEngine.UI.Selectable calledFrom, StatusEnum status, EventHandler completionCallback = null, bool skipTransition = false)
    {
        base.SetStatus(calledFrom, status, completionCallback, skipTransition);

        if (status == StatusEnum.Active)
        {
            for (int i = 0; i < HorizontalLayout.transform.childCount; i++)
            {
                GuiImgGallerySlide slide = HorizontalLayout.transform.GetChild(i).GetComponent<GuiImgGallerySlide>();
            }
        }
    }

    public void GotoSlideInstant(int index)
    {
        // Rebuilds first, so the width and bordersDiffTotal used for the position are current.
        rebuildLayout();
        gotoSlidePosition(index, false);
    }

    void rebuildLayout()
    {
        // Example: canvas 1000, layout 800 and 3 images give bordersDiffTotal 200 and leftPadding
        // 50, so padding.left is -50 and padding.right is -(800*2) - (300 - 50) = -1850.
        bordersDiffTotal = parentCanvasRectTrans.rect.width - swipeRectTrans.rect.width;
        float leftPadding = bordersDiffTotal * 0.25f;

        float offset = 0;
        for (int i = 0; i < HorizontalLayout.transform.childCount; i++)
        {
            offset += HorizontalLayout.transform.GetChild(i).GetComponent<RectTransform>().rect.width;
        }

        HorizontalLayout.padding.left = -(int)leftPadding;
        HorizontalLayout.padding.right = -(int)(swipeRectTrans.rect.width * (numImages - 1)) - (int)((bordersDiffTotal * numImages * 0.5f - leftPadding));

        HorizontalLayout.CalculateLayoutInputHorizontal();
        // Forces the new paddings to apply this frame rather than at the next layout pass.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(swipeRectTrans);

        UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(swipeRectTrans);

        // Stored so Update can detect a width change and rebuild.
        curSwipeWidth = swipeRectTrans.rect.width;
    }

    float curSwipeWidth;

    protected override void Update()
    {
        if (curSwipeWidth != swipeRectTrans.rect.width)
        {
            rebuildLayout();
        }

        // Converts the x offset into slide units. With width 800 and bordersDiffTotal 200, one
        // step is 900, so x = -1200 gives 1.33, which rounds to slide 1.
        curSwipeNormPos = -swipeRectTrans.localPosition.x / (swipeRectTrans.rect.width + bordersDiffTotal * 0.5f);

        curSwipeStablePosIndex = Mathf.Clamp(Mathf.RoundToInt(curSwipeNormPos), 0, numImages - 1);

        if (!DragHandler.IsDragging)
        {
            // Eases toward the nearest slide every frame while released, which snaps the gallery
            // onto a slide after a drag.
            gotoSlidePosition(curSwipeStablePosIndex, true);
        }
        else
        {
            // Cancels the drag when it keeps moving left beyond -width*numImages or right beyond
            // 0. The next frame then eases the layout back within range.
            float rightMax = -swipeRectTrans.rect.width * numImages;
            if ((Main.Instance.InputManager.MouseViewportDeltaMove.x < 0f && swipeRectTrans.localPosition.x < rightMax) || (Main.Instance.InputManager.MouseViewportDeltaMove.x > 0f && swipeRectTrans.localPosition.x > 0))
                DragHandler.IsDragging = false;
        }

        Label_SlideNumber.text = (curSwipeStablePosIndex+1) + " / " + numImages;
    }

    void gotoSlidePosition(int p, bool lerp)
    {
        float wantedLocalPosX = swipeRectTrans.rect.width * p + bordersDiffTotal * p * 0.5f;
        // The lerp factor uses unscaled time, so easing works even while Time.timeScale is 0. At
        // 60 fps and speed 10, each frame covers about a sixth of the remaining distance.
        float lerpedX = lerp ? Mathf.Lerp(swipeRectTrans.localPosition.x, -wantedLocalPosX, Time.unscaledDeltaTime * stableAdjustmentSpeed) : -wantedLocalPosX;
        swipeRectTrans.localPosition = new Vector3(lerpedX, swipeRectTrans.localPosition.y, swipeRectTrans.localPosition.z);
    }

    public TextMeshProUGUI Label_SlideNumber;
    public float stableAdjustmentSpeed = 10f;

    public struct ImgSlideConfiguration
    {
        public Sprite ImgSprite;
        public string Subtitle;

        public ImgSlideConfiguration(Sprite sprite, string subtitle)
        {
            ImgSprite = sprite;
            Subtitle = subtitle;
        }
    }
}
