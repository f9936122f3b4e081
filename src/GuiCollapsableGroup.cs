/*
 * Makes a panel that folds down to a fixed header height and unfolds to its original size, driven
 * by an optional Toggle. Init caches nearby layout components, links the toggle and applies the
 * default state. The IsCollapsed setter does all the work: it hides or shows the content and
 * background, mirrors the state onto the toggle, resizes the RectTransform and requests a layout
 * rebuild.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof (CanvasGroup))]
[RequireComponent(typeof (LayoutElement))]
public class GuiCollapsableGroup : GuiComponent {
    /// <summary>
    /// Height used while collapsed, in RectTransform size units.
    /// </summary>
    public float CollapsedHeight = 32;
    public bool DefaultIsCollapsed;
    public Image BackgroundImage;
    public GameObject Container;
    public Toggle ToggleCollapse;
    private VerticalLayoutGroup parentVertLayout;
    private VerticalLayoutGroup[] childVertLayouts;
    private ScrollRect parentScrollRect;

    public override void Init(object[] objs) {
        base.Init(objs);
        parentVertLayout = transform.parent.GetComponent<VerticalLayoutGroup>();
        childVertLayouts = transform.GetComponentsInChildren<VerticalLayoutGroup>();
        parentScrollRect = GetComponentInParent<ScrollRect>();

        if (ToggleCollapse != null) {
            Main.Instance.GuiManager.RegisterToggleValueChanged(ToggleCollapse, toggleCollapseClicked);
        }

        // Applied through the setter, so the default state also sizes the panel and syncs the
        // toggle.
        IsCollapsed = DefaultIsCollapsed;
    }

    private void toggleCollapseClicked(bool status) {
        IsCollapsed = status;
    }

    protected override void Start() {
        base.Start();
    }

    public override bool IsCollapsed {
        get => _isCollapsed;
        set {
            if (Container != null) { Container.SetActive(!value); }

            if (BackgroundImage != null) {
                BackgroundImage.enabled = !value;
            }

            if (ToggleCollapse != null) {
                ToggleCollapse.isOn = value;
            }
            // The width always stays at originalRectSize.x. With CollapsedHeight 32 and an
            // original height of 200, collapsing gives 32 and expanding restores 200.
            RectTrans.sizeDelta = new Vector2(originalRectSize.x, value ? CollapsedHeight : originalRectSize.y);
            _isCollapsed = value;
            // Marks the layout dirty so parent layout groups reflow around the new height.
            LayoutRebuilder.MarkLayoutForRebuild(RectTrans);
            transform.position = transform.position; //dirty hack to Set CanvasGroup to dirty
        }
    }
}
