/*
 * A rhythm-game note that travels in a straight line from a start point to a destination over a
 * set duration, paired with a tap zone that judges it. Create instantiates the note and hides it.
 * Emit applies a texture template, places the note in its parent's space, resets the trail and
 * shows the note. Update then moves it along the path each frame and fades the trail. When the tap
 * zone reports a result, ApplyResult starts destruction, plays the matching animation and detaches
 * the image. Once DestroyDuration has passed, dispose stops the effects, puts the image back and
 * raises the callback given to Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RythmNote : MonoBehaviour
{
    public CutSceneRythmGame.EmissionManagement.NotesPoolManagement.RythmNoteTypeEnum NoteType;
    [System.NonSerialized]
    public float TotalDuration;

    public ParticleSystem Effect_Emission;
    public ParticleSystem Effect_Success;
    public ParticleSystem Effect_Fail;
    public ParticleSystem Effect_Missed;
    public ParticleSystem Effect_Destroy;

    /// <summary>
    /// Filled by Init and raised with this note as sender once the destroy delay ends.
    /// </summary>
    System.EventHandler eventHandler_dispose;

    Vector3 startLocalPosition;
    Vector3 endLocalPosition;
    RythmNoteTapZone linkedTapZone;

    public float DestroyDuration = 1.0f;

    float startSinusAmpl = 0;
    float startSinusFreq = 0;
    float startSinusOffset = 0;
    float startTime;
    bool isDestroying;
    float startDestroyTime;

    public TrailRenderer Trail;

    /// <summary>
    /// The image's local position captured at Init; it is restored on each Emit and dispose because
    /// ApplyResult reparents the image.
    /// </summary>
    Vector3 mainBtnGraphicOriginalLocalPos;

    /// <summary>
    /// Time of the last trail texture jitter, which limits the jitter to about ten changes a
    /// second.
    /// </summary>
    float lastMaterialUVsetOffsetTime;

    public RawImage Img;
    public RawImage Img_Glow;

    Animator animator;

    [SerializeField]
    Color trail_Color;
    /// <summary>
    /// Unit direction from start to end; Update uses its perpendicular (y, -x) as a side offset.
    /// </summary>
    Vector3 originalDeltaNormToTarget;
    [System.NonSerialized]
    public Collider2D MainCollider;




    public CutSceneRythmGame LinkedCutSceneRythmGame;

    /// <summary>
    /// Caches components and deactivates the object, so a freshly created note stays hidden until
    /// Emit.
    /// </summary>
    public void Init(CutSceneRythmGame cutScene, EventHandler disposeCallBack)
    {
        LinkedCutSceneRythmGame = cutScene;
        mainBtnGraphicOriginalLocalPos = Img.transform.localPosition;
        eventHandler_dispose += disposeCallBack;

        animator = GetComponent<Animator>();
        MainCollider = GetComponent<Collider2D>();

        gameObject.SetActive(false);
    }

    public static RythmNote Create(CutSceneRythmGame cutScene, RythmNote prefab, EventHandler disposeCallBack)
    {
        RythmNote sc = Instantiate(prefab);
        sc.Init(cutScene, disposeCallBack);

        return sc;
    }

    /// <summary>
    /// Positions arrive in world space and are converted into the parent's local space, because
    /// Update moves the note through localPosition; the note therefore needs a parent.
    /// </summary>
    public void Emit(CutSceneRythmGame.NotesConfigurationTemplate configTemplate, RythmNoteTapZone tapZone, Vector3 startWorldPos, Vector3 destWorldPos, float duration)
    {
        ApplyTemplate(configTemplate);

        linkedTapZone = tapZone;
        TotalDuration = duration;
        startTime = Time.time;

        // Reattaches the image, which ApplyResult moved to the grandparent, and restores its
        // original place.
        Img.transform.SetParent(transform, false);
        Img.transform.localPosition = mainBtnGraphicOriginalLocalPos;


        gameObject.SetActive(true);
        isDestroying = false;

        Vector3 startInParent = transform.parent.InverseTransformPoint(startWorldPos);

        Vector3 endInParent = transform.parent.InverseTransformPoint(destWorldPos);

        transform.localPosition = startLocalPosition = startInParent;

        endLocalPosition = endInParent;
        originalDeltaNormToTarget = (endInParent - startInParent).normalized;

        // The gradient and its keys are copies, so the changed key is written back to the trail.
        Gradient trailGradient = Trail.colorGradient;
        GradientColorKey[] trailColorKeys = trailGradient.colorKeys;
        // Only the first color key takes trail_Color; the other keys keep their prefab colors.
        trailColorKeys[0].color = trail_Color;
        trailGradient.colorKeys = trailColorKeys;
        Trail.colorGradient = trailGradient;
        // The note was already moved to its start, so clearing here drops the old points and no
        // streak is drawn from the previous position.
        Trail.Clear();
        Trail.emitting = true;

        MainCollider.enabled = true;



        animator.Play("Normal");
    }


    // Update is called once per frame
    void Update()
    {
        // Every 0.1 s the trail texture is shifted by a small random offset, at most 0.007
        // horizontally and 0.01 vertically.
        if ((Time.time - lastMaterialUVsetOffsetTime) > .1f)
        {
            Trail.material.SetTextureOffset("_MainTex", new Vector2(
                UnityEngine.Random.Range(-.007f, .007f),
                UnityEngine.Random.Range(-.01f, .01f)
                ));


            lastMaterialUVsetOffsetTime = Time.time;
        }

        float startTimeDelta = Time.time - startTime;
        // Elapsed flight as a fraction: 0 at Emit and 1 at arrival. It keeps growing past 1, so
        // LerpUnclamped carries the note beyond the destination along the same line. For example,
        // with a 2 s duration and 3 s elapsed the value is 1.5, half a path length past the end.
        float normalizedTime = startTimeDelta / TotalDuration;

        float transNormalizedTime = normalizedTime;

        Vector3 pathPosition = Vector3.LerpUnclamped(startLocalPosition, endLocalPosition, normalizedTime);

        if (isDestroying)
        {
            // For a failed or unresolved note, the fade value restarts at 1 when destruction
            // begins, so the trail fades from that moment. Missed and Success notes keep using
            // flight time.
            if (linkedTapZone.CurResult == CutSceneRythmGame.NoteResult.Fail || linkedTapZone.CurResult == CutSceneRythmGame.NoteResult.None)
            {
                transNormalizedTime = 1 + (Time.time - startDestroyTime);
            }


            // Once DestroyDuration seconds have passed since StartDestroy, dispose hands the note
            // back.
            if (Time.time - startDestroyTime > DestroyDuration)
            {
                dispose();
            }
        }


        float trailPreUnEmissionTransitionPort = 0.10f * TotalDuration;
        // Alpha is 1 until the fade value passes 1, then falls linearly to 0 over a span of 0.1 ×
        // TotalDuration. For example, TotalDuration 2 gives a span of 0.2: a value of 1.1 yields
        // (1 + 0.2 − 1.1) / 0.2 = 0.5, and 1.2 or more yields 0.
        float trailAlpha = transNormalizedTime <= 1 ? 1.0f : Mathf.Clamp01((1.0f + trailPreUnEmissionTransitionPort - transNormalizedTime) / trailPreUnEmissionTransitionPort);

        Trail.material.SetColor("_TintColor", new Color(1, 1, 1, trailAlpha));
        Vector3 sinusDelta = new Vector3(originalDeltaNormToTarget.y, -originalDeltaNormToTarget.x, 0);

        // The perpendicular has unit length, so the note rides one unit to the side of the
        // straight path.
        transform.localPosition = pathPosition + sinusDelta;
    }

    /// <summary>
    /// When called from the tap zone, the zone's StartDestroy has already started this note's
    /// destroy, so the StartDestroy call here is stopped by its guard. The animation for the result
    /// then replaces the current one.
    /// </summary>
    public void ApplyResult(CutSceneRythmGame.NoteResult result)
    {
        StartDestroy();



        switch (result)
        {
            case CutSceneRythmGame.NoteResult.Missed:

                animator.Play("Missed");

                break;
            case CutSceneRythmGame.NoteResult.Fail:

                animator.Play("Fail");

                break;
            case CutSceneRythmGame.NoteResult.Success:

                animator.Play("Success");

                break;
            default:


                break;
        }



        // Moves the image to the grandparent and keeps its world position, so the image stays
        // where the result happened while the note itself keeps moving.
        Img.transform.SetParent(transform.parent.parent,true);
    }

    /// <summary>
    /// Each effect is optional; a missing particle system is skipped.
    /// </summary>
    public void PlayEffect_Normal()
    {
        if (Effect_Emission != null)
        {
            Effect_Emission.Play();
        }
    }

    public void PlayEffect_Success()
    {
        if (Effect_Success != null)
        {
            Effect_Success.Play();
        }

    }
    public void PlayEffect_Fail()
    {
        if (Effect_Fail != null)
        {
            Effect_Fail.Play();
        }
    }

    public void PlayEffect_Missed()
    {
        if (Effect_Missed != null)
        {
            Effect_Missed.Play();
        }
    }

    public void ApplyTemplate(CutSceneRythmGame.NotesConfigurationTemplate noteConfigTemplate)
    {
        Img.texture = noteConfigTemplate.Texture;
        Img_Glow.texture = noteConfigTemplate.TextureGlow;

        startSinusAmpl = 40.0f;
        startSinusFreq = 2.0f;
        startSinusOffset = 0.0f;
    }

    /// <summary>
    /// The isDestroying guard makes repeated calls from the note and its tap zone start the destroy
    /// only once. Disabling the collider means the tap zone's HasNoteOver no longer sees the note.
    /// </summary>
    public void StartDestroy()
    {
        if (!isDestroying)
        {
            if (linkedTapZone.CurResult == CutSceneRythmGame.NoteResult.None)
            {
                animator.Play("GameEnding");
            }
            
            isDestroying = true;
            startDestroyTime = Time.time;
            MainCollider.enabled = false;

            if (Effect_Destroy != null)
            {
                Effect_Destroy.gameObject.SetActive(true);
            }
        }

    }




    /// <summary>
    /// Clears and stops the particle effects, puts the image back under the note and empties the
    /// trail before notifying the owner, leaving the object set up for the next Emit.
    /// </summary>
    void dispose()
    {
        if (Effect_Emission != null)
        {
            Effect_Emission.Clear();
        }

        if (Effect_Success != null)
        {
            Effect_Success.Clear();
        }

        if (Effect_Fail != null)
        {
            Effect_Fail.Clear();
        }


        if (Effect_Emission != null)
        {
            Effect_Emission.Stop();
        }

        if (Effect_Success != null)
        {
            Effect_Success.Stop();
        }

        if (Effect_Fail != null)
        {
            Effect_Fail.Stop();
        }


        if (Effect_Missed != null)
        {
            Effect_Missed.Stop();
        }


        Img.transform.SetParent(transform, false);
        Img.transform.localPosition = mainBtnGraphicOriginalLocalPos;



        Trail.emitting = false;
        Trail.Clear();
        // Send event...
        eventHandler_dispose(this, null);
    }

}
