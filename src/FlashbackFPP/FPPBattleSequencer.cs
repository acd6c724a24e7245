/*
 * Scripts two code-puzzle encounters by triggering named CodePuzzleSequencer sequences at battle
 * events. Flags track the first friendly turn, the first encounter, the one-time mana dialogue and
 * the final block reveal. Winning the first encounter starts the second, and only then does a
 * friendly turn first wait for the reveal.
 */
using UnityEngine;
using System.Collections;

using FlashbackSorceress;

namespace FlashbackFPP
{
	public class FPPBattleSequencer : SpecialBattleSequencer 
	{
		bool firstTurn = true;
		bool firstEncounter = true;

		bool manaDialogueSpoken;
		bool finalBlockRevealed = false;

		public override IEnumerator PreTurnSequence(BattleUnit unit)
		{
			// Runs once, on the first friendly turn after the first encounter, holding the turn
			// until the sequence reports completed.
			if (unit.IsFriendly && !finalBlockRevealed && !firstEncounter)
			{
				CodePuzzleSequencer.instance.TriggerSequence("RevealFinalBlock");
				yield return new WaitUntil(()=>CodePuzzleSequencer.instance.SequenceIsCompleted("RevealFinalBlock"));
				finalBlockRevealed = true;
			}
		}

        public override void OnTurnStart(FlashbackSorceress.BattleUnit unit)
		{
			if (unit.IsFriendly)
			{
				if (firstTurn)
				{
					CodePuzzleSequencer.instance.TriggerSequence("FirstTurnDialogue");
					firstTurn = false;
				}
                else if (!manaDialogueSpoken && firstEncounter)
                {
                    // Fires at most once, in the first encounter, at 10 mana or less; until then
                    // these turns leave pausing and puzzles as they were.
                    if (unit.info.currentMana <= 10)
                    {
                        CodePuzzleSequencer.instance.TriggerSequence("NeedManaDialogue");
                        manaDialogueSpoken = true;
                    }
                }
				else 
				{
					// Switched back off by OnTargetSelected.
					GamePanel.instance.CanPause = true;
					NodesPanel.instance.PuzzlesAllowed = true;
				}
            }
        }

        public override void OnTargetSelected(FlashbackSorceress.BattleUnit unit)
		{
			GamePanel.instance.CanPause = false;
			NodesPanel.instance.PuzzlesAllowed = false;
		}

		public override void OnLoseEncounter()
		{
			CodePuzzleSequencer.instance.TriggerSequence("LoseEncounter");
		}

		public override void OnWinEncounter()
		{
			if (firstEncounter)
			{
				CodePuzzleSequencer.instance.TriggerSequence("StartSecondEncounter");
				firstEncounter = false;
			}
			else
			{
				CodePuzzleSequencer.instance.TriggerSequence("WinSecondEncounter");
			}
		}
	}
}
