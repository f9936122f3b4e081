/*
 * Makes one light segment a 2D trigger area and, during each physics step a collider stays inside,
 * reports that object and this trigger to the owning ZoneLightsManagement. Init must run first,
 * because it sets the manager and the index and fetches the required BoxCollider2D.
 */
using System;
using UnityEngine;

public class LightTrigger : MonoBehaviour
{
    [NonSerialized] public int LightIndex;
    [NonSerialized] public BoxCollider2D Collider;

    private ZoneLightsManagement linkedLightsManagement;

    public Color LightColor = Color.white;

    public void Init(ZoneLightsManagement lightsManagement, int lightIndex)
    {
        this.linkedLightsManagement = lightsManagement;
        this.LightIndex = lightIndex;

        Collider = GetComponent<BoxCollider2D>();
        Collider.isTrigger = true;
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        linkedLightsManagement.EntityIsInsideLight(collision.gameObject, this);
    }
}
