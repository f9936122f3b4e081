/*
 * A target zone that judges one note. Spawn places it, links the note and sets its lifetime, and
 * Update drives its animation by the fraction of that lifetime elapsed. Its collider turns on
 * after 40% of the lifetime. If no click has happened by 6% of the lifetime past EndTime, the note
 * counts as Missed. ApplyResult records the result, starts destroying both zone and note, plays
 * the animations, adds Worth to the current level's NotesPassed and refreshes progress. After
 * DestroyDuration, dispose clears the effects and raises the dispose callback.
 */
using System;
using UnityEngine;

public class RythmNoteTapZone : MonoBehaviour
{
    private float totalDuration;

    public float DestroyDuration = 2.0f;

    public float Worth = 1.0f;

    System.EventHandler eventHandler_dispose;

	public ParticleSystem Effect_Missed;
	public ParticleSystem Effect_Success;
	public ParticleSystem Effect_Fail;

	Collider2D mainCollider;

    [System.NonSerialized]
    public RythmNote LinkedRythmNote;
    Vector3 startScale;
    float startTime;
    [NonSerialized]
    public float EndTime;
    bool isDestroying;
    float startDestroyTime;
    /// <summary>
    /// Set by Fail and Success results; Update checks it before applying an automatic Missed.
    /// </summary>
    public bool ClickedOnce;

    Animator animator;

    public CutSceneRythmGame.NoteResult CurResult;


	// Use this for initialization
	public void Init (EventHandler disposeCallBack) {
        eventHandler_dispose += disposeCallBack;

        mainCollider = GetComponent<Collider2D>();

        animator = GetComponent<Animator>();

        gameObject.SetActive(false);
	}

	public static RythmNoteTapZone Create(RythmNoteTapZone prefab, EventHandler disposeCallBack)
	{
		RythmNoteTapZone sc = Instantiate(prefab);
		sc.Init(disposeCallBack);

		return sc;
	}

	public void Spawn(RythmNote rythmNote, Vector3 worldPos, float worth, float duration)
	{
		LinkedRythmNote = rythmNote;
		CurResult = CutSceneRythmGame.NoteResult.None;
	    
		gameObject.SetActive (true);
		startTime = Time.time;
		EndTime = startTime + duration;
		totalDuration = duration;

		// The world position is converted into the parent's space, so the zone needs a parent.
		transform.localPosition = transform.parent.InverseTransformPoint(worldPos);

        Worth = worth;

        ClickedOnce = false;
		isDestroying = false;
        // The collider stays off at first; Update enables it once 40% of the lifetime has passed.
        mainCollider.enabled = false;

        animator.Play("Normal");
	}

    public bool HasNoteOver()
    {
        // True while this zone's collider touches the linked note's collider. With either collider
        // disabled, as before 40% of the lifetime or after destruction starts, no contact is
        // reported.
        return mainCollider.IsTouching(LinkedRythmNote.MainCollider);
    }

    // Update is called once per frame
    void Update () {
		
		if (!isDestroying)
		{
		    float startTimeDelta = Time.time - startTime;
		    float normalizedTime = startTimeDelta / totalDuration;

            // The window ends 6% of the lifetime after EndTime. For example, a zone spawned at 10
            // s with duration 2 has EndTime 12, and its window ends at 12.12, where normalizedTime
            // is 1.06.
            if (Time.time < (EndTime + totalDuration * 0.06f))
            {
                animator.SetFloat("CurLifetime", normalizedTime);

                
                // Happens once; with duration 2 the collider turns on after 0.8 s.
                if (normalizedTime > .4f && !mainCollider.enabled)
                {
                    mainCollider.enabled = true;
                }
            }
            else
            {
                if (!ClickedOnce)
                {
                    // ApplyResult sets isDestroying, so this Missed result is applied only once.
                    ApplyResult(CutSceneRythmGame.NoteResult.Missed);
                }
            }
        }
        else
        {
            if (Time.time - startDestroyTime > DestroyDuration)
            {
                dispose();
            }
        }

    }

    /// <summary>
    /// CurResult must be set before StartDestroy, because both this zone and the note check it to
    /// decide whether to play GameEnding.
    /// </summary>
    public void ApplyResult(CutSceneRythmGame.NoteResult result)
    {
        CurResult = result;

        StartDestroy();

        switch (result)
        {
            case CutSceneRythmGame.NoteResult.Missed:

                animator.Play("Missed");
                LinkedRythmNote.ApplyResult(CutSceneRythmGame.NoteResult.Missed);
                break;
            case CutSceneRythmGame.NoteResult.Fail:
                ClickedOnce = true;

                animator.Play("Fail");
                LinkedRythmNote.ApplyResult(CutSceneRythmGame.NoteResult.Fail);
                break;
            case CutSceneRythmGame.NoteResult.Success:
                ClickedOnce = true;

                animator.Play("Success");
                LinkedRythmNote.ApplyResult(CutSceneRythmGame.NoteResult.Success);
                break;
            default:

                
                break;
        }

        // Worth is added whatever the result, so NotesPassed counts resolved notes, not hits;
        // three notes of Worth 1 with one missed still add 3.
        LinkedRythmNote.LinkedCutSceneRythmGame.EmissionManager.GetCurLevel().NotesPassed += Worth;
        LinkedRythmNote.LinkedCutSceneRythmGame.UpdateProgress();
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

    /// <summary>
    /// Starts the note's destroy first. When CurResult is still None, as when this is called
    /// directly rather than from ApplyResult, both zone and note play GameEnding.
    /// </summary>
    public void StartDestroy()
    {
        LinkedRythmNote.StartDestroy();

        if (CurResult == CutSceneRythmGame.NoteResult.None)
        {
            animator.Play("GameEnding");
        }
        
		mainCollider.enabled = false;
		isDestroying = true;
		startDestroyTime = Time.time;
	}

    /// <summary>
    /// Clears the success and fail effects and stops the Missed effect before the owner is told.
    /// </summary>
    void dispose()
    {
        if (Effect_Success != null)
        {
            Effect_Success.Clear();
        }

        if (Effect_Fail != null)
        {
            Effect_Fail.Clear();
        }

        if (Effect_Missed != null)
        {
            Effect_Missed.Stop();
        }
        // Send event...
        eventHandler_dispose(this, null);
	}

}
