/*
 * Sets a music object's master volume from how far a filtered character inside the trigger box is
 * from its centre, horizontally, loudest at the centre. Stay events raise a flag that the next
 * FixedUpdate consumes and clears.
 */
using UnityEngine;

public class AnchorPoint_MusicModifier : AnchorPoint_CollisionTrigger
{
    public enum ModeEnum
    {
        None,
        Volume
    }

    public ModeEnum Mode = ModeEnum.Volume;

    public AudioObjBase AudioObj;
    private AudioObjBase cachedAudioObj;

    public string MusicName;

    public float Volume_Max = 1f;

    public float Volume_Min;

    private bool currentlyActive;


    private void OnTriggerStay2D(Collider2D collision)
    {
        Character ch = collision.GetComponent<Character>();

        if (ch != null && filterInteraction(ch))
        {
            if (ch != lastInteractedObject)
                ExecuteInteraction(ch);

            currentlyActive = true;
        }
    }

    private void FixedUpdate()
    {
        if (currentlyActive)
        {
            Character ch = lastInteractedObject as Character;

            if (ch != null)
            {
                // The target is resolved on the first active update and kept: the assigned
                // AudioObj if set, otherwise the music found by name.
                if (cachedAudioObj == null)
                {
                    if (AudioObj == null)
                    {
                        cachedAudioObj = Main.Instance.AudioManager.GetMusic(MusicName);
                    }
                    else
                    {
                        cachedAudioObj = AudioObj;
                    }
                }

                float volMultiplier = Mathf.Clamp01((ch.transform.position - boxCollider2D.bounds.center).SetY(0f).magnitude / boxCollider2D.bounds.extents.x);

                setVolumeMultiplier(volMultiplier);
            }
        }

        currentlyActive = false;
    }

    private void setVolumeMultiplier(float volMultiplier)
    {
        switch (Mode)
        {
            case ModeEnum.Volume:
                // Distance 0 at the centre gives Volume_Max; for example, a distance of 0.25 with
                // a range of 0 to 1 gives 0.75, and the edge gives Volume_Min.
                volMultiplier = Mathf.Clamp((1f - volMultiplier) * Volume_Max, Volume_Min, Volume_Max);

                // If no music was found, the volume is computed but not applied.
                if (cachedAudioObj != null)
                {
                    cachedAudioObj.MasterVolume = volMultiplier;
                }
                break;
        }
    }

    private void OnDisable()
    {
        currentlyActive = false;
    }
}
