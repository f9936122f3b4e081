/*
 * Plays a frame animation on UI Images: exactly one entry of Frames is enabled at a time, and
 * CurFrame wraps modulo the frame count. In Auto mode, Update advances one frame every charDelay
 * seconds of scaled time after Play. SetNormalizedTime picks a frame from a 0–1 time multiplied by
 * Speed.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using CodeControl;

public class GuiUiFrameAnimation : MonoBehaviour
{
    public enum UpdateModeEnum
    {
        Auto,
        Manual,
    }

    public UpdateModeEnum UpdateMode;
    public Image[] Frames;

    public float charDelay = 0.03f;
    public float Speed = 1f;

    float startTime;
    float nextFrameTime;

    int _curFrame;
    bool isPlaying;

    void Awake()
    {
        // Shows only the first frame from the start.
        CurFrame = 0;
    }

    public void Play()
    {
        CurFrame = 0;
        // The first advance happens charDelay seconds after Play.
        nextFrameTime = Time.time + charDelay;
        isPlaying = true;
    }

    public void Stop()
    {
        isPlaying = false;
    }

    void OnDisable()
    {
        // Disabling stops playback; Play must be called again after re-enabling.
        Stop();
    }

    public void SetNormalizedTime(float normTime)
    {
        // Example: with 8 frames and Speed 1, normTime 0.5 gives frame 4, and normTime 1 gives 8,
        // which wraps to frame 0.
        CurFrame = Mathf.RoundToInt(Frames.Length * (normTime * Speed));
    }

    public int CurFrame
    {
        get
        {
            return _curFrame;
        }
        set
        {
            // Wraps the value, so incrementing past the last frame returns to frame 0.
            _curFrame = value % Frames.Length;

            for (int i = 0; i < Frames.Length; i++)
            {
                Frames[i].enabled = (_curFrame == i);
            }
        }
    }

    void Update()
    {
        // Manual mode never advances here. Time.time is scaled, so playback halts while
        // Time.timeScale is 0.
        if (UpdateMode == UpdateModeEnum.Auto && isPlaying && Time.time >= nextFrameTime)
        {
            CurFrame++;
            nextFrameTime = Time.time + charDelay;
        }
    }
}
