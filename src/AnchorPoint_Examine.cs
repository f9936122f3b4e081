/*
 * Adds nothing to the base interaction; its overrides pass straight through, so clicks, walks to
 * the anchor and condition checks behave exactly as in AnchorPointInteractible.
 */
using static GameManagement;
using System;
using UnityEngine;
using Dalsato.TimelineEzEvents;
using static GuiManagement;

public class AnchorPoint_Examine : AnchorPointInteractible
{
    public override void Init()
    {
        base.Init();
    }


    protected override void onClickInteractBtn()
    {
        if (InteractInputMode != InteractInputEnum.Click)
            return;

        base.onClickInteractBtn();
    }

    protected override void onReachedProximity(object sender, EnventArgs_TargetObject args)
    {
        base.onReachedProximity(sender, args);
    }

    public override bool ExecuteInteraction(UnityEngine.Object obj)
    {
        return base.ExecuteInteraction(obj);
    }
}
