/*
 * Cross-fades two groups of renderers as a character walks through a trigger box. The side of the
 * box where the tracked character stands pushes a normalised value toward 0 (left) or 1 (right).
 * The left group gets one minus that value and the right group gets the value itself. Trigger
 * stays pick the character and raise a flag, FixedUpdate turns the flag into one fade step and
 * clears it, and exit or disable snaps the value to the last side. Each renderer is faded through
 * the first that applies of Entity alpha, Spine skeleton colour, sprite colour or material colour.
 */
using UnityEngine;

public class AnchorPoint_AreaFader : AnchorPoint_CollisionTrigger
{
    [System.Serializable]
    public class FadeObjectsConfiguration
    {
        /// <summary>
        /// Each entry is faded either through all its child renderers, inactive ones included, or
        /// through a Renderer on the object itself; an entry without a Renderer is skipped.
        /// </summary>
        public GameObject[] TargetGameObject;

        public bool AlphaEnable;

        public bool ColorEnable;

        public Color ColorShow;

        public Color ColorHide;

        public bool Recursive;

        public bool EntityRendererDisableOnZero = true;

        public void ApplyFade(float timeNorm)
        {
            for (int i = 0; i < TargetGameObject.Length; i++)
            {
                if (Recursive)
                {
                    Renderer[] renderers = TargetGameObject[i].GetComponentsInChildren<Renderer>(true);

                    for (int j = 0; j < renderers.Length; j++)
                    {
                        fade(renderers[j], timeNorm);
                    }
                }
                else
                {
                    Renderer renderer = TargetGameObject[i].GetComponent<Renderer>();
                    fade(renderer, timeNorm);
                }
            }
        }

        private void fade(Renderer renderer, float timeNorm)
        {
            if (renderer != null)
            {
                Spine.Unity.SkeletonAnimation anm = renderer.GetComponent<Spine.Unity.SkeletonAnimation>();
                Entity ent = renderer.GetComponent<Entity>();
                Color color = new Color();
                SpriteRenderer spriteRenderer = renderer as SpriteRenderer;

                // Without a sprite or a _Color property the colour starts as all zeros, and among
                // non-Entity renderers only a Spine skeleton then receives it.
                bool withAlpha = renderer.material.HasProperty("_Color");

                if (spriteRenderer != null)
                {
                    color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a);
                }
                else if (withAlpha)
                {
                    color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, renderer.material.color.a);
                }

                // Entities fade through CurAlpha, so the colour lerp and the alpha are only applied
                // to non-Entity renderers. With ColorEnable and AlphaEnable off, the renderer's
                // current colour is written back as it was.
                if (ent == null)
                {
                    if (ColorEnable)
                        color = Color.Lerp(ColorHide, ColorShow, timeNorm);

                    if (AlphaEnable)
                        color.a = timeNorm;
                }

                if (ent != null)
                {
                    ent.CurAlpha = timeNorm;

                    // With the flag on, the renderer is switched off only at exactly 0, so an
                    // Entity at 0.01 still draws.
                    if (EntityRendererDisableOnZero)
                        renderer.enabled = timeNorm > 0f;
                }
                else if (anm != null)
                {
                     anm.Skeleton.SetColor(color);
                }
                else if (spriteRenderer != null)
                {
                    spriteRenderer.color = color;
                }
                else if (withAlpha)
                {
                    renderer.material.color = color;
                }
            }
        }
    }

    public enum DirEnum
    {
        None,
        Left,
        Right
    }

    public FadeObjectsConfiguration FadeObjs_Left;

    public FadeObjectsConfiguration FadeObjs_Right;

    public float FadeSpeed = 3f;

    public DirEnum OnInit_SetSide = DirEnum.None;

    private DirEnum curDir;

    /// <summary>
    /// Runs from 0 (fully left) to 1 (fully right) and persists between stays, so fading resumes
    /// from where it stopped.
    /// </summary>
    private float curDirNorm;

    private bool currentlyActive;


    public override void Init()
    {
        base.Init();

        if (OnInit_SetSide != DirEnum.None)
        {
            curDir = OnInit_SetSide;
            // Snapping at Init sets the starting look without waiting for a character.
            fade(true);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        Character ch = collision.GetComponent<Character>();

        if (ch != null && filterInteraction(ch))
        {
            // Only a character other than the last interacted one starts a new interaction. A
            // refused one is retried on each stay, because lastInteractedObject is set only on
            // success.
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
                // A character exactly at the box centre counts as Right.
                curDir = ch.transform.position.x - boxCollider2D.bounds.center.x >= 0 ? DirEnum.Right : DirEnum.Left;

                fade();
            }
        }

        currentlyActive = false;
    }

    private void fade(bool finish = false)
    {
        if (finish)
        {
            // DirEnum.None leaves the value untouched, so only Left or Right snap.
            switch (curDir)
            {
                case DirEnum.Left:
                    curDirNorm = 0f;
                    break;

                case DirEnum.Right:
                    curDirNorm = 1f;
                    break;
            }
        }
        else
        {
            switch (curDir)
            {
                case DirEnum.Left:
                    // Inside FixedUpdate, Time.deltaTime is the fixed step. With FadeSpeed 3 and a
                    // 0.02 s step the value moves 0.06 per step, so a full cross-fade takes about
                    // 17 steps.
                    curDirNorm -= FadeSpeed * Time.deltaTime;
                    break;

                case DirEnum.Right:
                    curDirNorm += FadeSpeed * Time.deltaTime;
                    break;
            }
        }

        curDirNorm = Mathf.Clamp01(curDirNorm);

        FadeObjs_Left.ApplyFade(1f - curDirNorm);
        FadeObjs_Right.ApplyFade(curDirNorm);
    }


    protected override void OnTriggerExit2D(Collider2D collision)
    {
        base.OnTriggerExit2D(collision);

        Character ch = collision.GetComponent<Character>();

        // The tracked character leaving snaps the fade to the side last seen, so a fast exit never
        // leaves a half-faded state.
        if (ch != null && lastInteractedObject == ch)
        {
            finish();
        }
    }

    private void finish()
    {
        fade(true);
        lastInteractedObject = null;
        currentlyActive = false;
    }

    private void OnDisable()
    {
        // Snapping on disable keeps the renderers from staying half-faded while the trigger is
        // off.
        if (currentlyActive)
            finish();

        currentlyActive = false;
    }
}
