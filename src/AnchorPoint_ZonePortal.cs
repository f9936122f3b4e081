/*
 * Starts a zone travel for the current main character when the anchor interaction succeeds, either
 * toward a linked portal or directly into a zone.
 */
using static GameManagement;
using System;
using UnityEngine;

public class AnchorPoint_ZonePortal : AnchorPointInteractible
{
    /// <summary>
    /// Zona di destinazione di questo portale OPPURE richiamo di un altro componente per la condivisione verso la Zona di destinazione.
    /// </summary>
    public Zone TargetZone;
    public AnchorPoint_ZonePortal TargetZonePortal;

    public override void Init()
    {
        base.Init();
    }


    protected override void onClickInteractBtn()
    {
        if(InteractInputMode != InteractInputEnum.Click)
            return;

        base.onClickInteractBtn();
    }

    protected override void onReachedProximity(object sender, EnventArgs_TargetObject args)
    {
        base.onReachedProximity(sender, args);
    }

    public override bool ExecuteInteraction(UnityEngine.Object obj)
    {
        bool result = base.ExecuteInteraction(obj);

        if (result)
        {
            // With no TargetZone set, travel goes from this portal to TargetZonePortal; otherwise
            // it goes from LinkedZone to TargetZone. The triggering object is not used, and the
            // current main character always travels.
            if (TargetZone == null)
                Main.Instance.GameManager.LevelManager.CurLevel.ZoneTravel_Start(Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter, this, TargetZonePortal);
            else
                Main.Instance.GameManager.LevelManager.CurLevel.ZoneTravel_Start(Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter, LinkedZone, TargetZone);
        }

        return result;
    }
}
