/*
 * Drives a circular progress display. SetProgressValue sets the fill of the progress image,
 * SetProgressText sets its label, and StartParticleFx_0 plays its particle effect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using TMPro;

public class GuiProgressCircular : GuiComponent {


    public Image ImgProgress;
    public Text TextProgress;

    
    public ParticleSystem ParticleFx_0;


    public override void Init(params object[] objs) {
        base.Init(objs);
        
    }

    //---------------------------------------------------------------------------------------------------
    //	SETUP
    //--------------------------------------------------------------------------------------------------->

   

    public void SetProgressValue(float value) {
        // Shows only when the image type is Filled. For example, 0.25 fills a quarter of the
        // circle, and values outside 0 to 1 are clamped.
        ImgProgress.fillAmount = value;
    }
	
    public void SetProgressText(string text) {
        TextProgress.text = text;
    }

    public void StartParticleFx_0() {
        ParticleFx_0.Play();
    }
}
