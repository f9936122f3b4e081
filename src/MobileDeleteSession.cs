/*
 * Tracks the deletable items under it and lets only one item delete at a time through
 * ItemIsDeleting. It tells its cutscene when every item has been deleted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;
using System.Linq;

public class MobileDeleteSession : MonoBehaviour
{
    public String SessionName;


    private MobileDeleteItem[] deleteItems;

    [NonSerialized]
    public Boolean Completed;

    private CutSceneMobileDelete linkedCutScene;

    public Boolean ItemIsDeleting = false;
    public void Init(CutSceneMobileDelete cutScene)
    {
        this.linkedCutScene = cutScene;
        // Items without Btn_Main are left out, so they never block completion.
        this.deleteItems = GetComponentsInChildren<MobileDeleteItem>(true).Where(x => x.Btn_Main != null).ToArray();
        foreach (var item in this.deleteItems)
        {
            item.Init(this);
        }
    }

    public void onItemDeleted(MobileDeleteItem mobileDeleteItem)
    {
        Boolean completed = true;
        // Cleared first so the next item can be clicked.
        ItemIsDeleting = false;
        foreach (var item in this.deleteItems)
        {
            // Any item still at -1 has not been clicked yet.
            if (item.DeletingStart == -1)
            {
                completed = false;
            }
        }

        Completed = completed;

        if (completed)
        {
            linkedCutScene.OnSessionCompleted(this);
        }
    }
}
