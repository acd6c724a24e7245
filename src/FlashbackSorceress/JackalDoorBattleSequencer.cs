/*
 * Scripts the battle against Jack. PreTurnSequence counts Jack's turns and plays dialogue events
 * at set counts. It tells Jack's unit to spawn ankhs on his third turn, and after that chooses a
 * line depending on whether he can spawn again or is out of mana. OnUnitDead ties the ankhs to the
 * outcome: killing the unbugged ankh kills the others and heals the player, and Jack's death
 * removes every ankh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
    public class JackalDoorBattleSequencer : SpecialBattleSequencer
    {
        public JackalDoorBattleSequencer()
      : base()
        {
        }
        
        private DialogueSpeaker lazarus;
        private DialogueSpeaker jack;

        private int jackTurnCount;

        private void Start()
        {
            jack = BattleManager.instance.EnemyUnits[0].GetComponent<DialogueSpeaker>();
            lazarus = BattleManager.instance.PlayerUnits[0].GetComponentInChildren<DialogueSpeaker>();
        }

        public override void OnUnitDead(BattleUnit unit)
        {
            AnkhBattleUnit unitAnkh = unit.GetComponent<AnkhBattleUnit>();
            // Only an ankh whose Bugged flag is false starts the clear-out; a bugged ankh's death
            // does nothing here.
            if (unitAnkh != null && !unitAnkh.Bugged)
            {
                UnbuggedAnkhDead(unitAnkh);
            }

            if(jack != null && unit == jack.GetComponent<BattleUnit>())
            {
                JackDead();
            }
        }

        private void JackDead()
        {
            foreach(AnkhBattleUnit ankh in AnkhSpawnSpell.GetAnkhs())
            {
                ankh.DieAsBugged();
            }
        }

        private void UnbuggedAnkhDead(AnkhBattleUnit unbuggedAnkh)
        {
            List<AnkhBattleUnit> ankhs = AnkhSpawnSpell.GetAnkhs();
            // The dead ankh is removed first, so only the others are counted and told to die.
            ankhs.Remove(unbuggedAnkh);

            int buggedAnkhCount = 0;
            foreach (AnkhBattleUnit ankh in ankhs)
            {
                buggedAnkhCount++;
                ankh.Die();
            }

            // The heal is scheduled only if at least one other ankh was present. The delay is 1.5
            // seconds when hittingPlayerForIncorrectGuess is set, otherwise 0.5 seconds.
            if (buggedAnkhCount > 0)
                CustomCoroutine.WaitThenExecute((AnkhBattleUnit.hittingPlayerForIncorrectGuess ? 1.5f : 0.5f), () => HealPlayer());
        }

        private void HealPlayer()
        {
            // Heals player unit 0 by 100 and plays the potion sound; with no player units, nothing
            // happens.
            if (BattleManager.instance.PlayerUnits.Count > 0)
            {
                BattleManager.instance.PlayerUnits[0].Heal(100);
                AudioController.Instance.PlaySound("Sorceress_UsePotion");
            }
        }

        public override IEnumerator PreTurnSequence(BattleUnit unit)
        {
            if(unit.info.displayedName == "Jack")
            {
                // jackTurnCount counts Jack's completed turns. At 0 it plays event 2, and at 2 it
                // orders the ankh spawn. Above 2 it plays event 5 if the spawn spell is usable, or
                // the out-of-mana event if his mana is 0 or less. At 1 nothing plays.
                switch (jackTurnCount)
                {
                    case 0:
                        yield return new WaitForSeconds(0.5f);
                        DialogueHandler.instance.RunEventById("FlashbackJackBattle2", new List<DialogueSpeaker>() { lazarus, jack });
                        while (DialogueHandler.instance.interactionOccurring)
                            yield return new WaitForEndOfFrame();
                        break;
                    case 2:
                        jack.GetComponent<JackalDoorBattleUnit>().UseAnkhSpawnNext();
                        break;
                }

                // This runs after the switch, so the spawn order is given before event 3 plays.
                if(jackTurnCount == 2)
                {
                    yield return new WaitForSeconds(0.5f);
                    DialogueHandler.instance.RunEventById("FlashbackJackBattle3", new List<DialogueSpeaker>() { lazarus, jack });
                    while (DialogueHandler.instance.interactionOccurring)
                        yield return new WaitForEndOfFrame();
                }

                if (jackTurnCount > 2)
                {
                    if (jack != null && jack.GetComponent<JackalDoorBattleUnit>().CanUseSpawnSpell())
                    {
                        yield return new WaitForSeconds(0.5f);
                        DialogueHandler.instance.RunEventById("FlashbackJackBattle5", new List<DialogueSpeaker>() { lazarus, jack });
                        while (DialogueHandler.instance.interactionOccurring)
                            yield return new WaitForEndOfFrame();
                    }
                    else if (jack != null && unit.info.currentMana <= 0)
                    {
                        yield return new WaitForSeconds(0.5f);
                        DialogueHandler.instance.RunEventById("FlashbackJackBattleOOM", new List<DialogueSpeaker>() { lazarus, jack });
                        while (DialogueHandler.instance.interactionOccurring)
                            yield return new WaitForEndOfFrame();
                    }
                }

                // Incremented after the dialogue, so each count applies to exactly one Jack turn.
                jackTurnCount++;
            }
            else
            {
                // Other units check jackTurnCount minus 1, so event 4 plays on each non-Jack turn
                // while the count is 3, between Jack's third and fourth turns. Example: counts 0,
                // 1 and 2 pass and the count becomes 3; the next player turn sees 2 and runs the
                // event.
                switch (jackTurnCount - 1)
                {
                    case 2:
                        yield return new WaitForSeconds(0.5f);
                        DialogueHandler.instance.RunEventById("FlashbackJackBattle4", new List<DialogueSpeaker>() { lazarus, jack });
                        while (DialogueHandler.instance.interactionOccurring)
                            yield return new WaitForEndOfFrame();
                        break;
                }
                yield break;
            }
        }
    }
}
