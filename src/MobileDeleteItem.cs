/*
 * Deletes one list entry on click. It records the click time, marks the session busy and plays its
 * Animation, and Update later reports the deletion and destroys the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Events;

[RequireComponent(typeof(Animation))]
public class MobileDeleteItem : MonoBehaviour
{
    public Button Btn_Main;

    private MobileDeleteSession linkedSession;
    private Animation animComponent;
    public float DeletingStart = -1;
    public void Init(MobileDeleteSession session)
    {
        this.linkedSession = session;
        this.animComponent = GetComponent<Animation>();

        Main.Instance.GuiManager.RegisterButtonPress(this.Btn_Main, onBtnClicked_Main);
    }

    private void onBtnClicked_Main()
    {
        if (!linkedSession.ItemIsDeleting)
        {
            DeletingStart = Time.time;
            linkedSession.ItemIsDeleting = true;
            animComponent.Play();
        }
    }

    private void Update()
    {
        // Waits at least 0.2 seconds after the click and until the animation stops; DeletingStart
        // stays -1 until the item is clicked.
        if (DeletingStart > -1 && ((Time.time - DeletingStart) >= 0.2f) && !animComponent.isPlaying)
        {
            linkedSession.onItemDeleted(this);
            Destroy(gameObject);
        }
    }
}
