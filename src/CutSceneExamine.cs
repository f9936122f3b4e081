/*
 * Shows an examination image inside a timeline cutscene, using one of several UI layouts. The
 * caller sets NeedDragToContinue, ImgTextureIndex and Template first. The Template setter
 * activates only the matching layout root and caches its configuration. Execute then fills that
 * layout's image from the current level's examination sprites and shows or hides its drag icon.
 * Every layout's continue button is routed to button index 0 of the base dispatch, after which the
 * timeline is resumed.
 */
using System;
using System.Runtime.InteropServices;
using Dalsato.TimelineEzEvents;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CutSceneExamine : CutSceneBase
{
    /////////////////////////////////////////////////////////////////////////
    public enum ExamineUITemplateEnum
    {
        Swipe,
        FullScreenBG,
        FullScreenNoBG
    }

    /////////////////////////////////////////////////////////////////////////
    private ExamineUITemplateEnum _template;

    /////////////////////////////////////////////////////////////////////////
    public TemplateConfiguration[] Templates;

    /////////////////////////////////////////////////////////////////////////
    private Boolean _needDragToContinue;

    /////////////////////////////////////////////////////////////////////////
    [NonSerialized]
    public int ImgTextureIndex = 0;

    /////////////////////////////////////////////////////////////////////////
    private TemplateConfiguration curTemplateConfig;

    /////////////////////////////////////////////////////////////////////////
    [Serializable]
    public class TemplateConfiguration
    {
        public Transform Root;
        public Button Btn_Continue;
        public Image Img;
        public RawImage IconDrag;
    }

    /////////////////////////////////////////////////////////////////////////
    public override void Init()
    {
        base.Init();

        foreach (var template in Templates)
        {
            if (template.Btn_Continue != null)
            {
                // Every template's continue button reports index 0, so it fires whatever handler
                // the timeline bound to button 0.
                UnityAction action = () => { this.onBtnClicked(0); };
                Main.Instance.GuiManager.RegisterButtonPress(template.Btn_Continue, action);
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////
    /// <param name="cutSceneResumeOnFinish"> If specified, the cutscene will resume when this cutscene finishes its execution.</param>
    public override void Execute(int levelIndex, [Optional, DefaultParameterValue(null)] CutSceneBase cutSceneResumeOnFinish, UnityEngine.Object[] objs)
    {
        base.Execute(levelIndex, cutSceneResumeOnFinish, objs);
        // Relies on Template having been set beforehand, and ImgTextureIndex must be a valid index
        // into that sprite array.
        curTemplateConfig.Img.sprite = Main.Instance.GameManager.LevelManager.CurLevel.TexturesConfig.Examination.Sprites[ImgTextureIndex];

        if (curTemplateConfig.IconDrag != null)
        {
            curTemplateConfig.IconDrag.gameObject.SetActive(NeedDragToContinue);
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public Boolean NeedDragToContinue
    {
        get { return _needDragToContinue; }
        set
        {
            _needDragToContinue = value;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public ExamineUITemplateEnum Template
    {
        get { return _template; }
        set
        {
            _template = value;

            for (int i = 0; i < Templates.Length; i++)
            {
                // Enum order maps to array order: Swipe is 0, FullScreenBG 1 and FullScreenNoBG 2,
                // so Templates needs at least as many entries as the highest value used.
                Templates[i].Root.gameObject.SetActive(((Int32)this.Template) == i);
            }
            curTemplateConfig = Templates[(int)Template];
        }
    }

    /////////////////////////////////////////////////////////////////////////
    protected override void onBtnClicked(int btnIndex)
    {
        base.onBtnClicked(btnIndex);

        // Resumes after the base has run and cleared the button handlers, whether or not a handler
        // was bound for this index.
        Director.Resume();
    }
}
