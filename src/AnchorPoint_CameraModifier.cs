/*
 * Sets the game camera's zoom multiplier from how far a filtered character inside the trigger box
 * is from its centre, horizontally, relative to the box's half width. Stay events raise a flag,
 * and the next FixedUpdate applies one update and clears it.
 */
using UnityEngine;

public class AnchorPoint_CameraModifier : AnchorPoint_CollisionTrigger
{
    public enum ModeEnum
    {
        None,
        ZoomIn,
        ZoomOut
    }

    public ModeEnum Mode = ModeEnum.ZoomIn;

    public float Zoom_RangeMin;

    public float Zoom_RangeMax = 1f;

    private bool currentlyActive;


    private void OnTriggerStay2D(Collider2D collision)
    {
        Character ch = collision.GetComponent<Character>();

        if (ch != null && filterInteraction(ch))
        {
            if (ch != lastInteractedObject)
                ExecuteInteraction(ch);

            currentlyActive = true;
        }
    }

    private void FixedUpdate()
    {
        if (currentlyActive)
        {
            Character ch = lastInteractedObject as Character;

            if (ch != null)
            {
                // Height is dropped, so 0 is the centre and 1 is the left or right edge or beyond.
                float zoomMultiplier = Mathf.Clamp01((ch.transform.position - boxCollider2D.bounds.center).SetY(0f).magnitude / boxCollider2D.bounds.extents.x);

                setCameraZoomMultiplier(zoomMultiplier);
            }
        }

        currentlyActive = false;
    }

    private void setCameraZoomMultiplier(float zoomMultiplier)
    {
        switch (Mode)
        {
            case ModeEnum.ZoomOut:
                // ZoomIn passes the distance straight to the clamp; for example, 0.3 with a range
                // of 0.5 to 1 gives 0.5. ZoomOut maps it to 1 + (1 − d) × Zoom_RangeMax, so with
                // Zoom_RangeMax 2 the centre gives 3, clamped to 2, and the edge gives 1.
                zoomMultiplier = 1f + (1f - zoomMultiplier) * (Zoom_RangeMax);
                break;
        }

        Main.Instance.CameraManager.GameCamera.Modifier_ZoomMultiplier = Mathf.Clamp(zoomMultiplier, Zoom_RangeMin, Zoom_RangeMax);
    }

    private void OnDisable()
    {
        currentlyActive = false;
    }
}
