/*
 * On player entry, triggers an enemy encounter, disables its own collider so it fires once,
 * freezes player movement, and after one second fires the creature's jump trigger. OnJumpPeak
 * moves the creature's sprite from the "EnvironmentBack" sorting layer set in Start to
 * "Character".
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class SahaginEncounter : MonoBehaviour
    {
        [SerializeField] private OverworldEnemyEncounter encounter;
        [SerializeField] private OverworldCharacterAnim sahaginAnim;

        private void Start()
        {
            if (sahaginAnim != null)
            {
                sahaginAnim.SetSortLayer("EnvironmentBack");
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The encounter object must be active in the hierarchy, so a disabled encounter makes
            // this volume do nothing.
            if (other.GetComponent<OverworldPlayerController>() && encounter != null && encounter.gameObject.activeInHierarchy)
            {
                TriggerEncounter();
            }
        }

        private void TriggerEncounter()
        {
            encounter.Trigger();
            GetComponent<BoxCollider2D>().enabled = false;
            
            OverworldPlayerController.instance.movementEnabled = false;
            
            // Jump runs one second later, when it sets the "jump" trigger on the creature's
            // animator.
            CustomCoroutine.WaitThenExecute(1f, Jump, false);
        }

        private void Jump()
        {
            sahaginAnim.Anim.SetTrigger("jump");
        }

        private void OnJumpPeak()
        {
            sahaginAnim.SetSortLayer("Character");
        }
    }
}
