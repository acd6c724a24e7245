/*
 * Completes a visual event once, passing waitTime, while something stays in the trigger. If a
 * required item is set, the currently selected character must wear or hold an object with that
 * item's name.
 */
using UnityEngine;

public class TriggerVisualEventVolume : CharacterCollisionVolume
{
    [SerializeField]
    private VisualEvent eventToTrigger;
    [SerializeField]
    private float waitTime;

    [Header("Requirements")]
    [SerializeField]
    private GrabbableObject requiredItem;

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!enabled)
        {
            return;
        }

        Character character = CharacterSelector.instance.currentCharacter;

        bool characterHasItem = true;
        if (requiredItem != null)
        {
            characterHasItem = (character.headObject != null && character.headObject.name == requiredItem.name) || (character.heldObject != null && character.heldObject.name == requiredItem.name);
        }

        if (characterHasItem)
        {
            eventToTrigger.Complete(waitTime);
            // The enabled check at the top makes this a one-shot, because stay callbacks keep
            // arriving after the component is disabled.
            enabled = false;
        }
    }
}
