/*
 * Jitters the object's local position around a base position at fixed intervals. In Auto mode
 * Update drives the jitter; in Manual mode a caller must call UpdateNoise; Off does nothing. The
 * base values are captured again whenever the parent changes, so moving to a new parent does not
 * jitter around the old offset.
 */
using System;
using UnityEngine;

public class TransformNoiseManagement : MonoBehaviour
{
    public enum OperateModeEnum
    {
        Off,
        Auto,
        Manual
    }

    public bool UnscaledTime;
    
    public OperateModeEnum OperateMode;
    public float NoiseAmplitude = 0.02f;
    public float NoiseFrequency = 0.15f;

    public Vector3 Intensity = new Vector3(1, 1, 0);

    private float lastNoiseTime = 0;

    private Vector3 originalPos;
    private Vector3 originalScale;

    private Transform originalParent;

    void Awake()
    {
        this.setBaseValues();
    }

    void OnEnable()
    {
        Update();
    }

    void Update()
    {
        if (transform.parent != this.originalParent)
        {
            this.setBaseValues();
        }
        
        if (OperateMode == OperateModeEnum.Auto)
        {
            UpdateNoise();
        }
    }

    private void setBaseValues()
    {
        this.originalParent = this.transform.parent;
        this.originalPos = transform.localPosition;
        this.originalScale = transform.localScale;
    }

    public void UpdateNoise()
    {
        if (NoiseAmplitude != 0 && NoiseFrequency != 0)
        {
            float time = this.UnscaledTime ? Time.unscaledTime : Time.time;
            
            // NoiseFrequency is the interval in seconds between jumps, so 0.15 gives a new offset
            // about 6.7 times a second.
            if (time >= this.lastNoiseTime + NoiseFrequency)
            {
                this.lastNoiseTime = time;

                // Each axis gets its own random offset scaled by Intensity and by localScale.x.
                // With amplitude 0.02, intensity (1,1,0) and scale 2, x and y move within ±0.04
                // and z stays put.
                transform.localPosition = originalPos + new Vector3(
                    UnityEngine.Random.Range(-NoiseAmplitude, NoiseAmplitude) * Intensity.x,
                    UnityEngine.Random.Range(-NoiseAmplitude, NoiseAmplitude) * Intensity.y,
                    UnityEngine.Random.Range(-NoiseAmplitude, NoiseAmplitude) * Intensity.z) * this.transform.localScale.x;
            }
        }
    }
}
