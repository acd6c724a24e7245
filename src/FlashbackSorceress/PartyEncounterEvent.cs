/*
 * Party event that starts its linked enemy encounter once the base dialogue finishes. The
 * coroutine is then held open for 100 seconds instead of returning at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class PartyEncounterEvent : OverworldPartyEvent
    {
        [Header ("Encounter")]
        [SerializeField] private OverworldEnemyEncounter encounter;
        protected override IEnumerator PostDialogue()
        {
            EncounterManager.instance.StartEncounter(encounter.encounter, encounter);
            yield return new WaitForSeconds(100f);
        }
    }
}
