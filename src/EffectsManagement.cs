/*
 * Passes calls from one entity on to its array of effect configurations. Init stores the entity
 * and gives each configuration the entity, this manager and its array index. DoReset, DoUpdate and
 * ApplyGameSpeed repeat the call on every entry in index order, and ApplyGameSpeed skips null
 * entries.
 */
using System;
using UnityEngine;

[Serializable]
public class EffectsManagement
{

    /// <summary>
    /// Not serialized, because Init assigns the owning entity at run time.
    /// </summary>
    [NonSerialized]
    Entity linkedEntity;
    public EventEffectConfiguration[] EffectsConfig;


    public void Init(Entity e)
    {
        linkedEntity = e;

        for (int i = 0; i < EffectsConfig.Length; i++)
        {
            EffectsConfig[i].Init(linkedEntity, this, i);
        }
    }

    public void DoReset()
    {


        for (int i = 0; i < EffectsConfig.Length; i++)
        {
            EffectsConfig[i].DoReset();
        }
    }

    public void DoUpdate()
    {
        for (int i = 0; i < EffectsConfig.Length; i++)
        {
            EffectsConfig[i].DoUpdate();
        }

    }

    public void ApplyGameSpeed(float gameSpeed)
    {
        for (int i = 0; i < EffectsConfig.Length; i++)
        {
            if (EffectsConfig[i] != null)
            {
                EffectsConfig[i].ApplyGameSpeed(gameSpeed);
            }
        }
    }
}
