/*
 * Trigger volume that sends a named message to a target object when the player's collider enters
 * it, provided the target is active in the hierarchy. If this object also carries an
 * OverworldSavedObject, it is then saved as disabled, so it fires only once per save.
 */
using System;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldSendMessageVolume : MonoBehaviour
    {
        [SerializeField] private GameObject target;
        [SerializeField] private String message;
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.GetComponent<OverworldPlayerController>() && target != null && target.activeInHierarchy)
            {
                target.SendMessage(message);
                TrySave();
            }
        }

        private void TrySave()
        {
            // The saved-object component is optional; without it the volume stays active and can
            // fire again.
            var savedObject = GetComponent<OverworldSavedObject>();
            if (savedObject != null)
            {
                savedObject.SaveDisabled();
            }
        }
        
    }
}
