/*
 * Runs a drag-out mini game inside a timeline cutscene. StartGame pauses the timeline and sets a
 * flag, and Update then checks each frame whether any draggable GUI element still overlaps the pen
 * drive collider. As soon as none does, the flag is cleared and the timeline resumes, so the
 * resume happens once per StartGame call.
 */
using System;
using System.Runtime.InteropServices;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;

public class CutSceneArmadio : CutSceneBase
{
    /////////////////////////////////////////////////////////////////////////
    public PolygonCollider2D Collider_PenDrive;

    /////////////////////////////////////////////////////////////////////////
    public GuiDragAndDropElementBase[] ObjectsToMove;

    /////////////////////////////////////////////////////////////////////////
    private Boolean gameInProgress = false;

    /////////////////////////////////////////////////////////////////////////
    private Collider2D[] collidersOverlapping = new Collider2D[50];

    /////////////////////////////////////////////////////////////////////////
    public override void Init()
    {
        base.Init();
    }

    /////////////////////////////////////////////////////////////////////////
    /// <param name="cutSceneResumeOnFinish"> If specified, the cutscene will resume when this cutscene finishes its execution.</param>
    public override void Execute(int levelIndex, [Optional, DefaultParameterValue(null)] CutSceneBase cutSceneResumeOnFinish, UnityEngine.Object[] objs)
    {
        base.Execute(levelIndex, cutSceneResumeOnFinish, objs);
    }

    /////////////////////////////////////////////////////////////////////////
    public void StartGame()
    {
        this.gameInProgress = true;
        Timeline_PlayControl(TimelinePlayStatusEnum.Pause);
    }

    /////////////////////////////////////////////////////////////////////////
    private void Update()
    {
        if (this.gameInProgress)
        {
            // The shared 50-slot buffer avoids a new allocation each frame; count never exceeds
            // 50, so any overlaps beyond that go unreported.
            int count = Collider_PenDrive.OverlapCollider(new ContactFilter2D(), collidersOverlapping);

            int elementsDragging = 0;
            for (int i = 0; i < count; i++)
            {
                // Only overlapping colliders carrying a GuiDragAndDropElementBase are counted;
                // other colliders in the buffer are ignored.
                if (collidersOverlapping[i].GetComponent<GuiDragAndDropElementBase>() != null)
                {
                    elementsDragging++;
                }
            }

            if (elementsDragging <= 0)
            {
                // Cleared before resuming so later frames skip the check until StartGame runs
                // again.
                this.gameInProgress = false;
                Timeline_PlayControl(TimelinePlayStatusEnum.Resume);
            }
        }
    }
}
