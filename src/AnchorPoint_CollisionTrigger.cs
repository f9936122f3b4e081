/*
 * Turns an anchor into a 2D box trigger. A character that enters and passes the name filter can be
 * pushed just outside the box, and then triggers the interaction. A successful one-shot trigger
 * switches its collider off. Subclasses use the cached box, the filter and the exit handler to
 * drive continuous effects.
 */
using UnityEngine;

public class AnchorPoint_CollisionTrigger : AnchorPointInteractible
{
    protected BoxCollider2D boxCollider2D;

    public bool OnEnter_MoveToBorders = false;

    public EntityManagement_Characters.CharactersNameEnum[] CharactersFiltering;

    private bool triggeredEnteredOnce;


    public override void Init()
    {
        base.Init();
        // Subclasses read this collider in their trigger and FixedUpdate handlers, so Init must
        // run before any of them.
        boxCollider2D = GetComponent<BoxCollider2D>();
    }

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        // The && binds first. The enter is handled whenever no interaction has succeeded yet, or,
        // for an anchor that is not one-shot, when no enter has been seen since the last exit.
        if (!triggeredEnteredOnce && !InteractOnce || !interactedOnce)
        {
            // A collider without a Character is ignored, as in the Stay handlers.
            Character ch = collision.GetComponent<Character>();

            if (ch != null && filterInteraction(ch))
            {
                if (OnEnter_MoveToBorders)
                {
                    moveToBorder(ch);
                }

                ExecuteInteraction(ch);
            }
        }

        // Set after every enter, handled or not, and cleared only by OnTriggerExit2D.
        triggeredEnteredOnce = true;
    }

    private void moveToBorder(Character ch)
    {
        // The character lands half its width beyond the edge on the side of the box it is on; for
        // example, with the box's right edge at x 10 and a width of 2 it is placed at x 11.
        float halfWidth = ch.Bounds.Width * 0.5f;

        if (ch.transform.position.x - boxCollider2D.bounds.center.x >= 0)
        {
            ch.SetPosition(new Vector2(boxCollider2D.bounds.max.x + halfWidth, ch.transform.position.y));
        }
        else
        {
            ch.SetPosition(new Vector2(boxCollider2D.bounds.min.x - halfWidth, ch.transform.position.y));
        }
    }


    public override bool ExecuteInteraction(Object obj)
    {
        bool result = base.ExecuteInteraction(obj);

        if (InteractOnce && result)
        {
            // A one-shot trigger turns its collider off once it has run, so no further enter or
            // stay events arrive; a refused one stays armed.
            boxCollider2D.enabled = false;
        }

        return result;
    }


    protected virtual bool filterInteraction(Character ch)
    {
        // An empty list lets every character through. Otherwise none entries are skipped, CURRENT
        // matches the current main character, and any other entry must equal the character's name.
        // A list with no match, including one of only none, rejects the character.
        if (CharactersFiltering.Length > 0)
        {
            for (int i = 0; i < CharactersFiltering.Length; i++)
            {
                if (CharactersFiltering[i] != EntityManagement_Characters.CharactersNameEnum.none)
                {
                    if (CharactersFiltering[i] == EntityManagement_Characters.CharactersNameEnum.CURRENT)
                    {
                        if (ch == Main.Instance.GameManager.EntityManager.Characters.CurrentMainCharacter)
                        {
                            return true;
                        }
                    }
                    else if (CharactersFiltering[i] == ch.NameFromEnum)
                    {
                        return true;
                    }
                }
            }
        }
        else
        {
            return true;
        }

        return false;
    }

    protected virtual void OnTriggerExit2D(Collider2D collision)
    {
        // Subclasses that override this call the base so the enter flag is reset.
        triggeredEnteredOnce = false;
    }
}
