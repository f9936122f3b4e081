/*
 * Lays out the child LightTriggers, inactive ones included, in the order they are found, and tints
 * Characters that stand in them. Init sizes each trigger's collider to reach the next trigger's x
 * position. EntityIsInsideLight blends the colours of the trigger and the next one by how far
 * along the character is.
 */
using UnityEngine;

public class ZoneLightsManagement : MonoBehaviour
{
    private LightTrigger[] lightTriggers;

    public void Init()
    {
        this.lightTriggers = GetComponentsInChildren<LightTrigger>(true);

        for (int i = 0; i < this.lightTriggers.Length; i++)
        {
            this.lightTriggers[i].Init(this, i);

            float sizeX = this.lightTriggers[i].Collider.size.x;
            float offsetX = this.lightTriggers[i].Collider.size.x * 0.5f;

            // Triggers at x 0 and 10 give the first a width of 10 and an offset of 5. The last
            // trigger keeps its own width, offset by half of it.
            if (i < this.lightTriggers.Length - 1)
            {
                sizeX = this.lightTriggers[i + 1].transform.position.x - this.lightTriggers[i].transform.position.x;
                offsetX = sizeX * 0.5f;
            }

            this.lightTriggers[i].Collider.size =
                new Vector2(sizeX, this.lightTriggers[i].Collider.size.y);

            this.lightTriggers[i].Collider.offset = new Vector2(offsetX, this.lightTriggers[i].Collider.offset.y);
        }
    }

    public void EntityIsInsideLight(GameObject go, LightTrigger lightTrigger)
    {
        Character c = go.GetComponent<Character>();

        if (c != null)
        {
            // The last trigger has no next colour, so a character inside it keeps its current
            // tint.
            if (lightTrigger.LightIndex < this.lightTriggers.Length - 1)
            {
                // A character at x 7.5, with the next trigger at 10 and a width of 10, gets 1 -
                // 2.5 / 10 = 0.75, that is 75% toward the next colour.
                float percentInsideLight = 1 - ((this.lightTriggers[lightTrigger.LightIndex + 1].transform.position.x - go.transform.position.x) /
                                          lightTrigger.Collider.size.x);

                c.CurTintColor = Color.Lerp(lightTrigger.LightColor, this.lightTriggers[lightTrigger.LightIndex + 1].LightColor,
                    percentInsideLight);
            }
        }
    }
}
