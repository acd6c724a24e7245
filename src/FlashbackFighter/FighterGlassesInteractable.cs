/*
 * Makes a pair of glasses in the fight scene that can be picked up once. Picking them up records a
 * side-quest flag, plays a short player line, and then reports a low hit on the opponent to the
 * fight sequencer. The glasses hide themselves on later loads once the flag is set.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackFighter
{
    public class FighterGlassesInteractable : InteractableObject
    {
        private void Start()
        {
            // Any value above 0 means already picked up.
            if (GameData.GetSideQuestState("ShrewdGlasses").intVal > 0)
            {
                gameObject.SetActive(false);
            }
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.Pickup;
        }

        public override void OnCursorSelectStart()
        {
            // The collider is disabled so the glasses cannot be selected again while the sequence
            // runs.
            GetComponent<BoxCollider2D>().enabled = false;
            GameData.GetSideQuestState("ShrewdGlasses").intVal = 1;
            StartCoroutine(PickupSequence());
        }

        private IEnumerator PickupSequence()
        {
            var player = FightSequencer.instance.player as PlayerFighterController;
            player.SetMovementLocked(true, true);
            player.enabled = false;

            var dialogue = player.GetComponentInChildren<DialogueSpeaker>();
            dialogue.SpeakMessage("[e:Quiet]Hey man.[w:0.4] Did you[w:0.4] drop those glasses?");
            yield return new WaitUntil(() => !dialogue.isSpeaking);
            yield return new WaitForSeconds(0.5f);
            // Sends a low hit to the sequencer's OnOpponentHit only after the line finishes and a
            // 0.5 s pause. Movement and the controller are restored only after that.
            FightSequencer.instance.SendMessage("OnOpponentHit", FighterController.StrikeType.FastLow);

            player.SetMovementLocked(false, false);
            player.enabled = true;
        }
    }
}
