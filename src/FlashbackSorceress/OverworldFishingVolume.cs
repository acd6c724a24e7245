/*
 * Lets the player fish inside this volume once the FishingRod side-quest state is above zero. A
 * coroutine holds the player in a fishing pose and toggles a hook-bitten state on random timers
 * until Confirm is pressed. The outcome runs only if the hook is bitten at that moment. One kind
 * of volume plays dialogue, the other draws a weighted random catch. The Locket side-quest state
 * links the two: the random catch moves it from 0 to 1, and the dialogue volume moves it from 1 to
 * 2.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress
{
	public class OverworldFishingVolume : MonoBehaviour
	{
		[HeaderAttribute("Fish")]
		[SerializeField] private bool isRnDVolume;
		[SerializeField] private ItemData messageInBottle;
		[SerializeField] private ItemData locket;
		[SerializeField] private List<ItemData> goodFish;
		[SerializeField] private List<ItemData> badFish;
		[SerializeField] private OverworldEnemyEncounter encounter;

		private void OnTriggerEnter2D(Collider2D other)
		{
			OverworldPlayerController player = other.GetComponent<OverworldPlayerController>();
			if (player != null)
            {
				if (GameData.GetSideQuestState("FishingRod").intVal > 0)
                {
					StartCoroutine(FishingSequence(player));
                }
			}
		}

		private IEnumerator FishingSequence(OverworldPlayerController player)
        {
			OverworldCharacterAnim characterAnim = player.GetComponentInChildren<OverworldCharacterAnim>();
			player.movementEnabled = false;
			characterAnim.SetFishing(true);

			AudioController.Instance.PlaySoundAtLimitedFrequency("Sahagin_Attack 1", 0.1f, 1.0f, 1.0f, string.Empty);

			bool hookBitten = false;
			float switchTimer = GetSwitchTime();
			// Input is polled once per frame, and the loop ends on the first frame Confirm is
			// held, whatever the hook state.
			while (!Input.GetButton("Confirm"))
			{
				// Bitten time runs five times faster, so a wait of 2 to 7 seconds becomes a bite
				// window of 0.4 to 1.4 seconds.
				switchTimer -= Time.deltaTime * (hookBitten ? 5f : 1.0f);

				if (switchTimer < 0)
				{
					switchTimer = GetSwitchTime();
					hookBitten = !hookBitten;
					characterAnim.SetHookBitten(hookBitten);
				}

				yield return new WaitForEndOfFrame();
			}

			AudioController.Instance.PlaySoundAtLimitedFrequency("Sahagin_Attack 1", 0.1f, 1.0f, 1.0f, string.Empty);

			if (hookBitten)
			{
				yield return StartCoroutine(FishingOutcome());
			}

            player.movementEnabled = true;
            characterAnim.SetFishing(false);
            yield break;
        }

		private float GetSwitchTime()
        {
			// Random.value lies in [0, 1], so the result is between 2 and 7 seconds.
			return 2.0f + Random.value * 5.0f;
        }

		protected virtual IEnumerator FishingOutcome()
        {
			if (isRnDVolume)
			{
				DialogueSpeaker speaker = OverworldPlayerController.instance.GetComponentInChildren<DialogueSpeaker>();

				OverworldCharacterAnim characterAnim = OverworldPlayerController.instance.GetComponentInChildren<OverworldCharacterAnim>();
				characterAnim.SetFishing(false);

				/// Add locket to shards
				if (GameData.GetSideQuestState("Locket").intVal == 1)
				{
					// Moving the state to 2 before speaking makes this dialogue play only once.
					// Each line waits for the speaker to finish, then pauses briefly.
					GameData.GetSideQuestState("Locket").intVal = 2;
					speaker.SpeakMessage("Hmm.[w:0.3] Half of an old locket...");
					yield return new WaitUntil(() => !speaker.isSpeaking);
					yield return new WaitForSeconds(0.5f);
					speaker.SpeakMessage("Let me see...[w:0.3] Yeah,[w:0.3] wow.[w:0.5] I still have that old thing that Chandrelle fished up.");
					yield return new WaitUntil(() => !speaker.isSpeaking);
					yield return new WaitForSeconds(0.5f);
					speaker.SpeakMessage("They fit perfectly together...[w:0.3] forming some kind of message.");
					yield return new WaitUntil(() => !speaker.isSpeaking);
					yield return new WaitForSeconds(0.5f);
					speaker.SpeakMessage("Some kind of crazy alphabet...[w:0.3] I can't read it.[w:0.3] I wonder who could.");
					yield return new WaitUntil(() => !speaker.isSpeaking);
				}
				/// RnD quip
				else
				{
					bool doRandomization = true;
					string message = CustomString.ConstructRandomizedString(doRandomization,
						new List<string>[] { new List<string>() { "Hm.[w:0.6]", "Oh.[w:0.6]", "Great...[w:0.6]", "Uh...[w:0.4]" },
						new List<string>() { "An old boot?[w:0.5]", "A rusty piece of metal...[w:0.5]", "A really tiny fish.[w:0.5]", "Simple detritus.[w:0.4]", "A basic piece of garbage.[w:0.5]" },
						new List<string>() { "No use for this...[w:0.2]", "I'll chuck it back.[w:0.2]", "I don't need it.[w:0.2]", "Not what I want right now.[w:0.3]", "Catch and return.[w:0.4]" } });
					speaker.SpeakMessage(message);
					yield return new WaitUntil(() => !speaker.isSpeaking);
				}
			}
			/// Vallamir fishing
			else
			{
				// Integer Random.Range excludes the upper bound, so result is 1 to 100, checked
				// top down. 96 to 100 gives the bottle if it is not already owned, and otherwise
				// falls through to the encounter. 86 to 95 gives the encounter. 71 to 85 gives the
				// locket half while its state is 0, and otherwise a good fish. 51 to 70 gives a
				// good fish, 26 to 50 a bad fish and 1 to 25 gold.
				int result = Random.Range(1, 101);
				/// Empty
				ItemData item = null;
				/// Message in a bottle
				if (result > 95 && !GameData.SorceressData.Inventory.Contains(messageInBottle))
				{
					item = messageInBottle;
				}
				/// Enemy encounter
				else if (result > 85)
				{
					encounter.gameObject.SetActive(true);
					encounter.Trigger();
					// The encounter object is switched on and alerted, then started after 1.5
					// seconds without the player having to touch it.
					CustomCoroutine.WaitThenExecute(1.5f, () => encounter.StartEncounter(), false);
				}
				/// Locket
				else if (result > 70 && GameData.GetSideQuestState("Locket").intVal == 0)
				{
					GameData.GetSideQuestState("Locket").intVal = 1;
					BattleTextDisplayer.instance.ShowMessage(Localization.LocalizeText("You pull up what appears to be half of a rusty old locket...[w:0.3] You give it to Lazarus for safekeeping."), false);
				}
				else if(result > 50)
                {
					// goodFish and badFish must not be empty, since an index from 0 to Count minus
					// 1 is drawn.
					item = goodFish[Random.Range(0, goodFish.Count)];
				}
				else if (result > 25)
                {
					item = badFish[Random.Range(0, badFish.Count)];
				}
				/// Some gold!
				else
                {
					// Gives 2 to 24 gold, because the upper bound is excluded.
					int coinCount = Random.Range(2, 25);
					AudioController.Instance.PlaySound("Shop_Buy");
					AudioController.Instance.PlaySoundAtLimitedFrequency("success", 0.5f, 1.0f, 1.0f, string.Empty);
					BattleTextDisplayer.instance.ShowMessage(string.Format(Localization.LocalizeText("You pulled up a chest with {0} {1}!"), coinCount.ToString(), ShopItemInteractable.GetRandomGoldSynonym()), true);
					GameData.SorceressData.gold += coinCount;
                }

                if(item != null)
                {
					string message = "[t:0.04]" + string.Format(Localization.LocalizeText("You pulled up a {0}!") + "[w:0.3]", Localization.LocalizeText(item.DisplayName));
					// With a full inventory the catch message still shows, with a note that the
					// item was thrown back, and the item is not added.
					if (!GameData.SorceressData.InventoryFull)
                    {
						AudioController.Instance.PlaySoundAtLimitedFrequency("success", 0.5f, 1.0f, 1.0f, string.Empty);
						GameData.SorceressData.AddItem(item);
                    }
					else
                    {
						message += " " + Localization.LocalizeText("...But your inventory is full so you threw it back.") + "[w:0.3]";
                    }
					BattleTextDisplayer.instance.ShowMessage(message);
				}
				// Runs after every outcome of this branch, including gold and encounters where no
				// item changed.
				ItemUseManager.instance.UpdateItemsOverworld();
			}
		}
	}
}
