/*
 * Filters 2D trigger enter and exit events on this GameObject by layer and passes them on to
 * subscribed handlers. Each call carries this object's own collider and the other collider. Awake
 * caches the local collider, and the AddListener methods build up two multicast delegates. The
 * Unity trigger callbacks invoke those delegates only when the other object's layer is in
 * CollisionLayerMask. Disabling or destroying the component drops every listener, so subscribers
 * have to register again after it is re-enabled.
 */
using System;
using Dalsato.TimelineEzEvents;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;

public class Collider2DContactManagement : MonoBehaviour
{
    /////////////////////////////////////////////////////////////////////////
    private Collider2D ColliderSource = null;

    /////////////////////////////////////////////////////////////////////////
    /// <summary> The layer to detect contact. If something collides with it, then the event is sent. </summary>
    public LayerMask CollisionLayerMask;

    /////////////////////////////////////////////////////////////////////////
    private EventHandler<EventArgs_CollisionInfo> eventHandler_TriggerEnter;
    private EventHandler<EventArgs_CollisionInfo> eventHandler_TriggerExit;

    /////////////////////////////////////////////////////////////////////////
    private void Awake()
    {
        // Taken from the same GameObject; if there is none, every event reports a null
        // SourceCollider.
        ColliderSource = GetComponent<Collider2D>();
    }

    /////////////////////////////////////////////////////////////////////////
    public void AddListener_OnTriggerEnter(EventHandler<EventArgs_CollisionInfo> callback)
    {
        // Delegates are combined, so registering the same callback twice makes it run twice per
        // event.
        eventHandler_TriggerEnter += callback;
    }

    /////////////////////////////////////////////////////////////////////////
    public void AddListener_OnTriggerExit(EventHandler<EventArgs_CollisionInfo> callback)
    {
        eventHandler_TriggerExit += callback;
    }

    /////////////////////////////////////////////////////////////////////////
    private void OnTriggerEnter2D(Collider2D otherCollider)
    {
        // The shift binds before the AND. For an object on layer 8, 1 << 8 is 256, so the event
        // passes only if bit 8 of the mask is set; a mask of 0 blocks everything.
        if ((CollisionLayerMask.value & 1 << otherCollider.gameObject.layer) != 0)
        {
            if (eventHandler_TriggerEnter != null)
            {
                eventHandler_TriggerEnter(this, new EventArgs_CollisionInfo(ColliderSource, otherCollider));
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void OnTriggerExit2D(Collider2D otherCollider)
    {
        if ((CollisionLayerMask.value & 1 << otherCollider.gameObject.layer) != 0)
        {
            if (eventHandler_TriggerExit != null)
            {
                eventHandler_TriggerExit(this, new EventArgs_CollisionInfo(ColliderSource, otherCollider));
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public class EventArgs_CollisionInfo : EventArgs
    {
        public Collider2D SourceCollider;
        public Collider2D OtherCollider;

        /////////////////////////////////////////////////////////////////////////
        public EventArgs_CollisionInfo(Collider2D sourceCollider, Collider2D coll)
        {
            SourceCollider = sourceCollider;
            OtherCollider = coll;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    private void OnDisable()
    {
        // Clearing here means listeners do not survive a disable and enable cycle.
        RemoveListeners();
    }

    /////////////////////////////////////////////////////////////////////////
    private void OnDestroy()
    {
        RemoveListeners();
    }

    /////////////////////////////////////////////////////////////////////////
    public void RemoveListeners()
    {
        eventHandler_TriggerEnter = null;
        eventHandler_TriggerExit = null;
    }
}
