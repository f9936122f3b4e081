/*
 * Anchor point on a Unity UI object that needs a CanvasGroup. Awake caches that CanvasGroup. Init
 * prepares the OnEnable event container, finds the enclosing Zone, makes sure MainPoint is set and
 * records the icon's starting local position and scale. GetMainPointDir turns the configured reach
 * side into a horizontal unit vector, and each enable fires the configured events.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Dalsato;
using Dalsato.TimelineEzEvents;


[RequireComponent(typeof(CanvasGroup))]
public class AnchorPoint : SmallEntity
{
    /// <summary>
    /// The side from which the main point is reached; Indifferent has no direction, so
    /// GetMainPointDir returns null for it.
    /// </summary>
    public enum InteractionEnum
    {
        Indifferent,
        Left,
        Right
    }



    public Image Icon;
    public float IconConstantSize = 0.1f;
    private float scaleForConstantSize = 1f;
    private Vector3 iconOriginalPos,iconOriginalScale;

    protected CanvasGroup canvasGroup;
    /// <summary>
    /// Not serialized, so it is never saved with the scene or set in the inspector; Init fills it
    /// at runtime.
    /// </summary>
    [NonSerialized]
    public Zone LinkedZone;
    


    public Transform MainPoint;
    public InteractionEnum MainPointReachDir;
    public float MainPointDistanceTolerance = 0.2f;

    public TimelineEzEventsContainer Events_OnEnable;    





    #region Awake
    protected override void Awake()
    {
        base.Awake();


        canvasGroup = GetComponent<CanvasGroup>();
    }

    #endregion

    #region Init
    public override void Init()
    {
        base.Init();
        Events_OnEnable.Init();
        // Passing true includes inactive parents, and the search starts at this object, so
        // FirstOrDefault takes the closest Zone. The result is null when there is none.
        LinkedZone = GetComponentsInParent<Zone>(true)
            .FirstOrDefault();

        // Falls back to this object's own transform, so MainPoint is non-null after Init.
        if (MainPoint == null)
        {
            MainPoint = transform;
        }

        if (Icon != null)
        {
            iconOriginalPos = Icon.transform.localPosition;
            iconOriginalScale = Icon.transform.localScale;
        }        
    }    
    #endregion

    /// <summary>
    /// Left gives (-1, 0), Right gives (1, 0), and Indifferent gives null. The method is virtual,
    /// so subclasses can replace this mapping.
    /// </summary>
    public virtual Vector2? GetMainPointDir()
    {
        if (MainPointReachDir == InteractionEnum.Left)
        {
            return new Vector2(-1f, 0f);
        }
        else if (MainPointReachDir == InteractionEnum.Right)
        {
            return new Vector2(1f, 0f);
        }
        else
            return null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        if (Icon != null &&
            Main.Instance != null)
        {
            updateIconConstantSize();
        }

        Events_OnEnable.InvokeEvents();
    }

    #region Update

    protected override void Update()
    {
        base.Update();
        if (Icon != null)
        {
            updateIconConstantSize();
        }

    }

    protected void updateIconConstantSize()
    {
    }

    #endregion
}
