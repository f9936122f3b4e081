/*
 * Records whether the pointer is over this UI object and when it entered; on exit, the start time
 * becomes -1. GuiToolTip polls these fields to time its hover delay.
 */
using UnityEngine ;
using UnityEngine.EventSystems ;
 
using UnityEngine.UI;
public class HoverObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler  
{
    public float PointerTimeOverStart;
    public bool IsPointerOver;
    public Image Img;

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        IsPointerOver = true;
        PointerTimeOverStart = Time.time;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        IsPointerOver = false;
        PointerTimeOverStart = -1f;
    }
}
