/*
 * Gives random destinations along the width of a trigger BoxCollider2D, with y and z fixed at 0;
 * Init must run before GetRandomPoint.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class AiWalkableArea : MonoBehaviour
{
    BoxCollider2D walkCollider;
    public void Init()
    {
        walkCollider = GetComponent<BoxCollider2D>();
        walkCollider.isTrigger = true;
    }
    public Vector3 GetRandomPoint()
    {
        float x = Random.value * walkCollider.bounds.size.x;
        float y = 0;
        float z = 0;
        return new Vector3(walkCollider.bounds.min.x + x, y, z);
    }

}
