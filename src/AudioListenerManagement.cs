/*
 * Each frame, moves the AudioListener on this object to the current main character, or to the game
 * camera object when there is none; if Init found no listener, it does nothing.
 */
using UnityEngine;

public class AudioListenerManagement : MonoBehaviour
{
    AudioListener audioListener;

    public void Init()
    {
        audioListener = GetComponent<AudioListener>();

    }

    private void Update()
    {
        if(audioListener!=null)
        if (Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter != null)
        {
            audioListener.transform.position = Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter.transform.position;
        }
        else
        {
            audioListener.transform.position = Main.Instance.CameraManager.GameCamera.CameraObj.transform.position;
        }

    }

    
}
