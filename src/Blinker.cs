/*
 * Toggles the visibility of a sprite or a UI canvas group, either in step with a shared blink
 * state or on its own randomized timer. Awake caches both components. Update does nothing unless
 * at least one of them is present, and it prefers the SpriteRenderer when both exist. In Constant
 * mode the look follows Main.Instance.GuiManager.BlinkState, while in Custom mode it flips
 * whenever Time.time reaches a scheduled moment. Only the Blink effect changes anything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Blinker : MonoBehaviour
{
    public EffectTypeEnum EffectType;

    public enum EffectTypeEnum
    {
        Blink,
        Fade

    }
    public ModeEnum Mode;

    public enum ModeEnum
    {
        Constant,
        Custom
    }

    CanvasGroup canvasGroup;
    SpriteRenderer spriteRenderer;

    public float Custom_FrequencyRandom = 0.2f;
    public float Custom_FrequencyMin = 0.3f;
    /// <summary>
    /// Starts at 0, so the first Custom update flips the state at once.
    /// </summary>
    float customNextFlicker;


    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (spriteRenderer != null || canvasGroup != null)
        { 

            switch (Mode)
            {
                case ModeEnum.Constant:

                    switch (EffectType)
                    {
                        case EffectTypeEnum.Blink:

                            if (spriteRenderer != null)
                            {
                                spriteRenderer.enabled = Main.Instance.GuiManager.BlinkState;
                            }
                            else
                            {
                                canvasGroup.alpha = Main.Instance.GuiManager.BlinkState ? 1 : 0;
                            }

                            break;

                        case EffectTypeEnum.Fade:
                            break;
                    }

                    break;

                case ModeEnum.Custom:

                    switch (EffectType)
                    {
                        case EffectTypeEnum.Blink:

                            if (Time.time >= customNextFlicker)
                            {
                                if (spriteRenderer != null)
                                {
                                    spriteRenderer.enabled = !spriteRenderer.enabled;
                                }
                                else
                                {
                                    // Alpha 1 becomes 0 and 0 becomes 1; a partial alpha such as
                                    // 0.3 alternates with 0.7.
                                    canvasGroup.alpha = 1 - canvasGroup.alpha;
                                }
                                // With the defaults the next flip comes 0.3 to 0.5 seconds later;
                                // for example, a random draw of 0.15 schedules it 0.45 s ahead.
                                customNextFlicker = Time.time + Custom_FrequencyMin + UnityEngine.Random.Range(0, Custom_FrequencyRandom);
                            }

                            break;

                        case EffectTypeEnum.Fade:
                            break;
                    }

                    break;
            }
        }
    }
}
