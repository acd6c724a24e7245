/*
 * Scripts the tutorial fight, in which the enemy unit is a helper who coaches the player with
 * lines chosen by tutorialProgress. OnTurnStart, OnMoveSelected and OnTargetSelected advance that
 * counter and start HelperSayLine coroutines. One handle is kept so each new turn can cut off the
 * previous line. Start locks the item panel until ThrowPotionsSequence opens it once mana runs
 * low, and EndBattleSequence plays the player's closing lines and records the TutorialComplete
 * flag.
 */
using System.Collections;

using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FlashbackSorceress
{
	public class TutorialBattleSequencer : SpecialBattleSequencer
	{
		private DialogueSpeaker helper;
		private DialogueSpeaker player;

		private Coroutine dialogueCoroutine;

		/// <summary>
		/// Step 0 asks for a spell and then a target, and steps 1 to 5 cover healing, other spells,
		/// potions and practice. Selecting Item_EvilBook jumps to step 6, and steps 6 to 9 play the
		/// darker lines. Turn starts at 5 or 9 say nothing.
		/// </summary>
		private int tutorialProgress = 0;
		
		private void Start()
		{
			// The helper's speaker is on the enemy unit itself; the player's is looked up among
			// children.
			helper = BattleManager.instance.EnemyUnits[0].GetComponent<DialogueSpeaker>();
			player = BattleManager.instance.PlayerUnits[0].GetComponentInChildren<DialogueSpeaker>();

			BattleManager.instance.PlayerUnits[0].BuffCrit(-0.15f);

			// Items stay locked, hidden and disabled until ThrowPotionsSequence.
			BattleUI.instance.itemPanel.SetLocked(true);
			BattleUI.instance.itemPanel.HideButton();
			BattleUI.instance.itemPanel.SetEnabled(false);
		}
		
		public override void OnUnitDead(BattleUnit unit)
		{
			// Scheduled, not awaited: the loop switches to broken_hum after 0.25 s and is stopped
			// at 1.25 s.
			CustomCoroutine.WaitThenExecute(0.25f, () =>
			{
				AudioController.Instance.SetLoop("broken_hum");
				AudioController.Instance.RestartLoop();
			});

			CustomCoroutine.WaitThenExecute(1.25f, () => AudioController.Instance.StopLoop());
		}

		private IEnumerator HelperSayLine(string line, bool repeat = false)
		{
			// Music ducks to half volume while the helper talks. If this coroutine is stopped
			// early, the final restore never runs, so each caller that stops it sets the volume
			// back to 1 itself.
			AudioController.Instance.SetLoopVolume(0.5f);

			if (helper.isSpeaking)
			{
				helper.Interrupt();
			}
			yield return new WaitForSeconds(0.25f);

			while (true)
			{
				helper.SpeakMessage(line);

				while (helper.isSpeaking)
				{
					yield return new WaitForEndOfFrame();
				}

				if (!repeat)
				{
					break;
				}
				// With repeat set, the line replays 12 seconds after it finishes until the
				// coroutine is stopped.
				yield return new WaitForSeconds(12f);
			}
			
			AudioController.Instance.SetLoopVolume(1f);
		}
		
		private IEnumerator ThrowPotionsSequence()
		{
			AudioController.Instance.SetLoopVolume(0.5f);

			yield return new WaitForSeconds(1f);
			yield return StartCoroutine(HelperSayLine("Oh![w:0.3] You've used all your [c:U][w:0.4]m a n a[w:0.3][c:B].", false));
			yield return new WaitForSeconds(0.5f);
			// Each HelperSayLine restores full volume when it ends, so the music briefly returns
			// to 1 between these two lines.
			yield return StartCoroutine(HelperSayLine("Here,[w:0.3] take my potion![w:0.3] Teehee!", false));
			BattleUI.instance.itemPanel.SetLocked(false);
			BattleUI.instance.itemPanel.ShowButton();
			helper.GetComponent<BattleUnit>().anim.SetTrigger("throwpotions");
			yield return new WaitForSeconds(1f);

			// The panel becomes usable only after the one-second wait that follows the throw
			// trigger.
			BattleUI.instance.itemPanel.SetEnabled(true);

			AudioController.Instance.SetLoopVolume(1f);
		}
		
		public override IEnumerator EndBattleSequence()
		{
			yield return new WaitForSeconds(2f);
			
			TwitchChatDisplayer.instance.ShowHelperDead();
			yield return new WaitForSeconds(4f);
			
			player.SpeakMessage("[e:Happy]What?[w:0.4][e:Quiet] Don't tell me I was the only one getting annoyed with that [w:0.2]thing.");
			while (player.isSpeaking)
			{
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(1f);
			
			player.SpeakMessage("[e:Calm]Oh[w:0.2] get over it.");
			while (player.isSpeaking)
			{
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForSeconds(1.5f);

			// Added only if the coroutine runs to its end, after both lines have finished.
			GameData.SorceressData.AddFlag("TutorialComplete");
		}

		public override void OnIntroDialogue()
		{
			player.GetComponentInParent<BattleUnit>().anim.SetTrigger("stretch");
		}

		public override void OnTurnStart(BattleUnit unit)
		{
			// Every turn start cuts off the previous helper line, repeating or not, and restores
			// the volume the stopped coroutine would have restored.
			if (dialogueCoroutine != null)
			{
				StopCoroutine(dialogueCoroutine);
				AudioController.Instance.SetLoopVolume(1f);
			}

			if (unit.IsFriendly)
			{
				switch (tutorialProgress)
				{
					case 0:
						dialogueCoroutine = StartCoroutine(HelperSayLine("Click on one of those low level spells,[w:0.4] teehee!", true));
						break;
					
					case 1:
						dialogueCoroutine = StartCoroutine(HelperSayLine("I [w:0.4][p][c:G][t:0.12]h e a l e d[c:B][t:0] myself.[w:0.3] Get it?[w:0.2] Teehee?"));
						tutorialProgress++;
						break;
					
					case 2:
						dialogueCoroutine = StartCoroutine(HelperSayLine("Try out your other Level 1 spells,[w:0.4] teehee."));
						tutorialProgress++;
						break;
					
					case 3:
						// Example: at 8 mana on a friendly turn at step 3, potions are thrown and
						// progress moves to 4; at 10 or more the step waits for a later turn. This
						// coroutine is not stored in dialogueCoroutine, so the next turn start
						// does not stop it.
						if (unit.info.currentMana < 10)
						{
							StartCoroutine(ThrowPotionsSequence());
							tutorialProgress++;
						}

						break;
					
					case 4:
						dialogueCoroutine = StartCoroutine(HelperSayLine("Let's keep practising.[w:0.3] You'll need all the exp you can get to defeat Dark Lord Vallamir."));
						tutorialProgress++;
						break;
					
					case 6:

						dialogueCoroutine = StartCoroutine(HelperSayLine("[e:Angry]T-[w:0.3]that was the mark of Vallamir."));
						tutorialProgress++;
						break;
						
					case 7:
						dialogueCoroutine = StartCoroutine(HelperSayLine("[e:Quiet]I... [w:0.3]just wanted to jog your memory."));
						tutorialProgress++;
						break;
					
					case 8:
						// Step 8 waits until the helper's normalized health drops below 0.4 before
						// pleading.
						if (BattleManager.instance.EnemyUnits[0].info.NormalizedHealth < 0.4f)
						{
							dialogueCoroutine = StartCoroutine(HelperSayLine("[e:Quiet][t:0.12]Spare me please.[w:0.5] Tee[w:0.3] hee."));
							tutorialProgress++;
						}
						break;
				}
			}
			else if (tutorialProgress == 6)
			{
				dialogueCoroutine = StartCoroutine(HelperSayLine("[e:Angry]Where did you get that?"));
			}
		}
		
		public override void OnMoveSelected(BattleUnit unit)
		{
			if (unit.IsFriendly)
			{
				switch (tutorialProgress)
				{
					case 0:
						// At step 0, choosing a spell swaps the repeating prompt for one asking
						// the player to target the helper.
						StopCoroutine(dialogueCoroutine);
						AudioController.Instance.SetLoopVolume(1f);
						dialogueCoroutine = StartCoroutine(HelperSayLine("Now click on me to target me.[w:0.4] It's OK[w:0.2] I can take it.", true));
						break;

					case 4:
						dialogueCoroutine = StartCoroutine(HelperSayLine("Using an item is like picking a spell.[w:0.3] It ends your turn."));
						break;	
				}

				// Checked after the switch, so selecting this item at any step replaces the
				// dialogue and jumps to step 6.
				if (unit.currentMove.MoveId == "Item_EvilBook")
				{
					dialogueCoroutine = StartCoroutine(HelperSayLine("[e:Angry]Teehee?"));
					tutorialProgress = 6;
				}
			}
		}

		public override void OnTargetSelected(BattleUnit unit)
		{
			if (unit.IsFriendly)
			{
				switch (tutorialProgress)
				{
					case 0:
						// Targeting completes step 0. If the helper is between repeats, the prompt
						// coroutine is left running for the next OnTurnStart to stop.
						if (helper.isSpeaking)
						{
							StopCoroutine(dialogueCoroutine);
							AudioController.Instance.SetLoopVolume(1f);
							helper.Interrupt();
						}
						tutorialProgress++;
						break;
				}
			}
		}
	}
}
