/*
 * Runs an affection minigame against the kraken. OnTargetSelected records which flirt the player's
 * chosen move stands for. On the kraken's next pre-turn, the sequencer plays a reaction dialogue
 * and changes affection. Affection of 0 or less ends the battle as a loss, and 100 or more ends it
 * as a win. Once affection passes 75, a player pre-turn switches the wanted flirt from tickle to
 * pinch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
    public class KrakenBattleSequencer : SpecialBattleSequencer
    {
        /// <summary>
        /// Both fields start as Tickle, the enum's zero value, so a kraken turn before any
        /// selection counts as a wanted tickle.
        /// </summary>
        private Flirt desiredFlirt;
        private Flirt lastFlirt;

        private const string TICKLE_MOVE = "Spacemarine_AOE";
        private const string PINCH_MOVE = "Spacemarine_HipShot";
        private const string NONE_MOVE = "Spacemarine_Reload";

        private KrakenBattleUnit kraken;
        private bool battleOver;

        enum Flirt { Tickle, Pinch, None }

        public KrakenBattleSequencer()
      : base()
        {
        }

        public override IEnumerator PreTurnSequence(BattleUnit unit)
        {
            if (battleOver)
                yield break;

            if (!unit.IsFriendly)
            {
                // kraken is assigned only on enemy turns; the player branch below checks it for
                // null first.
                kraken = unit as KrakenBattleUnit;

                // The id is the flirt name plus a suffix, for example
                // "FlashbackKrakenPinchNOTDesired".
                string dialogueId = "FlashbackKraken" + lastFlirt.ToString();
                int affectionChange = 0;

                if (lastFlirt == desiredFlirt)
                {
                    dialogueId += "Desired";
                    affectionChange = S6Debug.SkipKeyHeld() ? 100 : 15;
                }
                else
                {
                    dialogueId += "NOTDesired";
                    // A match gains 15. A mismatch costs 5 while affection is 35 or more,
                    // otherwise 15. Holding the debug skip key makes the change +100 or -100
                    // instead. Example: from 40, three wrong flirts give 35, 30 and then 15.
                    affectionChange = S6Debug.SkipKeyHeld() ? -100 : (kraken.Affection >= 35 ? -5 : -15);
                }

                StartDialogue(dialogueId);
                yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

                // Affection changes only after the reaction dialogue has finished.
                kraken.ChangeAffection(affectionChange);

                if(kraken.Affection <= 0)
                {
                    yield return new WaitForSeconds(1f);

                    AudioController.Instance.PauseLoop();
                    StartDialogue("FlashbackRnDKrakenLose");
                    yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

                    kraken.anim.SetTrigger("lose");
                    yield return new WaitForSeconds(5);
                    kraken.Die();

                    // battleOver makes every later pre-turn return at once.
                    battleOver = true;
                }
                else if (kraken.Affection >= 100)
                {
                    yield return new WaitForSeconds(1f);

                    StartDialogue("FlashbackRnDKrakenWin");
                    yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

                    kraken.anim.SetTrigger("win");
                    yield return new WaitForSeconds(0.5f);
                    kraken.GetComponentInChildren<DialogueSpeaker>().SpeakMessage("Call me!");

                    yield return new WaitForSeconds(3.5f);
                    kraken.Die();

                    battleOver = true;

                    AchievementManager.Unlock(Achievement.ACH_SPACEMARINE_SECRET);
                    yield return new WaitForSeconds(1f);
                    BattleTextDisplayer.instance.ShowMessage("[t:0.02]" + Localization.LocalizeText("You find a wet slip of paper with a phone number on it.") + "[w:0.6]");
                }
            }
            else if(kraken != null && kraken.Affection > 75 && desiredFlirt == Flirt.Tickle)
            {
                // This runs only once, since desiredFlirt is no longer Tickle afterwards.
                desiredFlirt = Flirt.Pinch;
                StartDialogue("FlashbackRnDKraken2");
                yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            }
        }
        
        public override void OnTargetSelected(BattleUnit unit)
        {
            if(unit.IsFriendly && unit.currentMove != null)
            {
                // Only friendly units with a move are recorded, and any move other than the two
                // named ones counts as None.
                switch(unit.currentMove.name)
                {
                    case TICKLE_MOVE: lastFlirt = Flirt.Tickle; break;
                    case PINCH_MOVE: lastFlirt = Flirt.Pinch; break;
                    default: lastFlirt = Flirt.None; break;
                }
            }
        }

        private void StartDialogue(string id)
        {
            DialogueHandler.instance.RunEventById(id, new DialogueSpeaker[] { BattleManager.instance.PlayerUnits[0].GetComponentInChildren<DialogueSpeaker>(), kraken.GetComponentInChildren<DialogueSpeaker>() });
        }
    }
}
