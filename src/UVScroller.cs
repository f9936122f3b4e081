/*
 * Slides the whole transform, not its texture coordinates, from its start position by Direction
 * per second. The offset wraps at the sprite's size, so the movement repeats.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour
{
    public Vector3 Direction;

    private Vector3 currentScroll;

    private Material material;

    private SpriteRenderer render;
    private Sprite sprite;
    private Bounds spriteBounds;

    private Vector3 originalPos;

    void Awake()
    {
        originalPos = transform.position;

        render = GetComponent<SpriteRenderer>();

        if (render != null)
        {
            material = render.material;
            sprite = render.sprite;
            // A SpriteRenderer must have a sprite, because its bounds are read here.
            spriteBounds = sprite.bounds;
        }
    }

    void Update()
    {
        if (render != null)
        {
            currentScroll = currentScroll + (Direction * Time.deltaTime);

            // C# % keeps the dividend's sign, so with a width of 4, an offset of 4.5 wraps to 0.5
            // and -4.5 wraps to -0.5.
            currentScroll.x = currentScroll.x % spriteBounds.size.x;
            currentScroll.y = currentScroll.y % spriteBounds.size.y;

            transform.position = originalPos + currentScroll;
        }
    }
}
