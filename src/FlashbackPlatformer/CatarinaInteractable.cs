/*
 * Dialogue NPC for the platformer that makes a side-quest step depend on the player's coin count.
 * Start hides the object unless the Catarina side-quest value has reached one below
 * sideQuestProgression. A click while grounded starts DoInteraction, which locks the player and
 * camera height and runs one of two dialogue events through DoDialogue. It then restores movement,
 * camera height and loop volume. The success branch writes sideQuestProgression into the shared
 * quest state.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackPlatformer
{
	public class CatarinaInteractable : PlatformerInteractable
	{
		[SerializeField] private int coinsRequired;
		[SerializeField] private string noCoinsDialogueId;
		[SerializeField] private string hasCoinsDialogueId;
		[SerializeField] private int sideQuestProgression;
		[SerializeField] private bool unlockAchievement;

		[SerializeField] private GameObject coinsUI;

		private DialogueSpeaker speaker;
		/// <summary>
		/// Set by the first refusal, and the success branch needs it, so enough coins still get the
		/// refusal dialogue on the first talk unless coinsRequired is zero.
		/// </summary>
		private bool hadFirstInteraction;

		private void Start()
		{
			speaker = GetComponent<DialogueSpeaker>();

			//prevent the cat from ruining the silly little coin picking extravaganza that is the final square of the flashback platformer.
			if (GameData.GetSideQuestState("Catarina").intVal < sideQuestProgression - 1)
			{
				// Example: with sideQuestProgression 3 the cat is hidden while the stored value is
				// 0 or 1, and stays while it is 2 or more.
				this.gameObject.SetActive(false);
			}
		}

		public override CursorType GetInteractionType()
		{
			return CursorType.Dialogue;
		}
		public override void OnCursorSelectStart()
		{
			if (PlatformerController.instance.Grounded)
			{
				StartCoroutine(DoInteraction());
			}
		}

		private IEnumerator DoInteraction()
		{
			PlatformingCameraController.instance.FixHeightForDialogue = true;

			PlatformerController.instance.movementLocked = true;
			PlatformerController.instance.SetFacing(Facing.Right);

			AudioController.Instance.SetLoopVolume(0.4f);

			// Example: coinsRequired 5 and 7 coins on the first talk takes the else branch; the
			// count line is skipped because HasCoins is true, and the next talk succeeds.
			if ((HasCoins() && hadFirstInteraction) || coinsRequired == 0)
			{
				if (coinsUI != null)
				{
					coinsUI.SetActive(false);
				}

				GameData.GetSideQuestState("Catarina").intVal = sideQuestProgression;

				yield return StartCoroutine(DoDialogue(hasCoinsDialogueId));

				if (unlockAchievement)
				{
					AchievementManager.Unlock(Achievement.ACH_PLATFORMER_SECRET);
				}
			}
			else
			{
				hadFirstInteraction = true;

				yield return StartCoroutine(DoDialogue(noCoinsDialogueId));

				//Show how many coins they have
				yield return new WaitForSeconds(0.25f);

				if (!HasCoins())
				{
					speaker.SpeakMessage(string.Format(Localization.LocalizeText("You have {0} right now...", false), PlatformerController.instance.CoinCount.ToString()));
				}

				if (coinsUI != null)
				{
					coinsUI.SetActive(true);
				}
			}

			AudioController.Instance.SetLoopVolume(1f);

			PlatformerController.instance.movementLocked = false;

			PlatformingCameraController.instance.FixHeightForDialogue = false;

			yield break;
		}

		/// <summary>
		/// Starts the event with the player as first speaker and this NPC as second, then waits
		/// until the handler reports no interaction in progress.
		/// </summary>
		IEnumerator DoDialogue(string id)
		{
			DialogueHandler.instance.RunEventById(id,
				PlatformerController.instance.GetComponent<DialogueSpeaker>(), this.GetComponent<DialogueSpeaker>());

			yield return new WaitUntil(() => { return DialogueHandler.instance.interactionOccurring == false; });
		}
		
		private bool HasCoins()
		{
			return (PlatformerController.instance.CoinCount >= coinsRequired);
		}
	}
}
