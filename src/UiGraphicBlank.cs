using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// A blank <see cref="Graphic"/> that is not rendered.
/// </summary>
public class UiGraphicBlank : Graphic
{
    /// <summary>
    /// Skipping the dirty flags means no material or mesh rebuild is ever requested; the graphic
    /// can still receive raycasts.
    /// </summary>
    public override void SetMaterialDirty() { return; }
    public override void SetVerticesDirty() { return; }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clearing the mesh leaves nothing to draw.
        vh.Clear();
    }
}
