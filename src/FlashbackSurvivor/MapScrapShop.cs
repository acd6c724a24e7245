/*
 * Runs a scrap shop on the map. SetOpen switches the animator and the music loop. On opening,
 * StartShopSequence waits a second and runs the shop dialogue between the mechanic and the player.
 * It then either opens ScrapShopPanel with the upgrades the player lacks and raises the camera
 * above the shop, or, once hardcore mode has started, walks the player back to previousNode.
 * OnUpgradePurchased and OnCantAfford build a randomized mechanic line for a purchase or a failed
 * one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FlashbackSorceress;

namespace FlashbackSurvivor
{
    public class MapScrapShop : MonoBehaviour
    {
		[SerializeField]
		private string dialogueId;
        [SerializeField]
        private OverworldDialogue mechanic;
        [SerializeField]
        private MapNode previousNode;

		[Header("Inventory")]
        [SerializeField]
        private bool freeUpgrade;
        [SerializeField]
        private UpgradeData glassesUpgrade;
        [SerializeField]
        private List<UpgradeData> inventory;

        private bool open;

        public bool HasFreeUpgrade
        {
            // True only when the shop is set to give a free upgrade and the FreeUpgradeUsed flag
            // is not yet recorded.
            get { return freeUpgrade && !GameData.SurvivorData.progressFlags.Contains("FreeUpgradeUsed"); }
        }

        public void ForceWalkAway()
        {
            PlayerMapMovement.instance.OnNodePressed(previousNode);
        }

		public void SetOpen(bool open)
		{
			// Acts only on a change of state, so repeated calls neither re-fire the animator
			// trigger nor start a second shop sequence; the field is stored after the comparison.
			if (open != this.open)
			{
				GetComponent<Animator>().SetTrigger(open ? "open" : "close");
                if (open)
                {
                    AudioController.Instance.SetLoop("survivor_scrapshop");
                    StartCoroutine(StartShopSequence());
                }
                else
                {
                    AudioController.Instance.SetLoop("wasteland");
                    if (mechanic.isSpeaking)
                    {
                        mechanic.Interrupt();
                    }
                    ScrapShopPanel.instance.Close();
                    MapCameraController.instance.ClearFocusPoint();
                }
            }
			this.open = open;
		}

        private IEnumerator WaitThenSpeakMessage(string message, float wait, bool interrupt = true)
        {
            // After the delay, a mechanic who is still speaking is either interrupted or, with
            // interrupt false, left alone and this message dropped.
            yield return new WaitForSeconds(wait);
            if (mechanic.isSpeaking)
            {
                if (interrupt) { mechanic.Interrupt(); }
                else { yield break; }
            }
            mechanic.SpeakMessage(message);
        }

        private IEnumerator StartShopSequence()
        {
            yield return new WaitForSeconds(1);
            DialogueHandler.instance.RunEventById(dialogueId,
                new List<DialogueSpeaker>() { mechanic, PlayerMapMovement.instance.GetComponentInChildren<DialogueSpeaker>() }
            );
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            if (!GameData.SurvivorData.progressFlags.Contains("HardcoreModeStarted"))
            {
                // Shows the inventory minus owned upgrades. The glasses are added only if at least
                // one inventory item is owned and the ShrewdGlasses quest is at 3: with 1 of 3
                // owned, 2 items show plus the glasses.
                List<UpgradeData> displayedUpgrades = new List<UpgradeData>(inventory);
                displayedUpgrades.RemoveAll(x => GameData.SurvivorData.Upgrades.Contains(x));

                if (displayedUpgrades.Count < inventory.Count
                    && GameData.GetSideQuestState("ShrewdGlasses").intVal == 3)
                {
                    displayedUpgrades.Add(glassesUpgrade);
                }
                ScrapShopPanel.instance.OpenWithUpgrades(displayedUpgrades, this);
                // Keeps the camera's current x but targets two units above the shop;
                // SetOpen(false) clears this focus.
                MapCameraController.instance.SetFocusPoint(new Vector2(MapCameraController.instance.transform.position.x, transform.position.y + 2), 0);

                if (HasFreeUpgrade)
                {
                    yield return new WaitForSeconds(1);
                    mechanic.SpeakMessage("[c:G]Just take one![w:0.3] You'll need to be geared up for the BOSS RUSH.");
                }
			}
			else
			{
				ForceWalkAway();
			}
		}

        public void OnUpgradePurchased(UpgradeData upgrade)
        {
            if (upgrade.name == glassesUpgrade.name)
            {
                // Moving the quest past 3 stops StartShopSequence from offering the glasses again.
                GameData.GetSideQuestState("ShrewdGlasses").intVal = 4;
            }

            string upgradeName = Localization.LocalizeText(upgrade.displayedName);
            string message = CustomString.ConstructRandomizedString(false, 
                new List<string>()
                {
                    string.Format(Localization.LocalizeText("{0} eh?[w:0.5] "), upgradeName),
                    "That one?[w:0.3] ",
                    string.Format(Localization.LocalizeText("{0} huh?[w:0.5] "), upgradeName),
                    string.Format(Localization.LocalizeText("Woof![w:0.3] A {0}?[w:0.5] "), upgradeName),
                    "Sure.[w:0.3] ",
                },
                new List<string>()
                {
                    "Nice.",
                    "Good choice.",
                    "Not bad.",
                    "I can make that.",
                    "Cool."
                }
            );
            // Purchase lines wait one second and cut off whatever the mechanic is saying.
            StartCoroutine(WaitThenSpeakMessage(message, 1));
        }

        public void OnCantAfford(UpgradeData upgrade)
        {
            string upgradeName = Localization.LocalizeText(upgrade.displayedName);
            string message = CustomString.ConstructRandomizedString(false,
                new List<string>()
                {
                    string.Format(Localization.LocalizeText("That {0}...[w:0.5] "), upgradeName),
                    "Sorry.[w:0.3] ",
                    "Oh...[w:0.5] ",
                    "Hmmm...[w:0.3] ",
                    "Yikes.[w:0.3] ",
                },
                new List<string>()
                {
                    "Too expensive.",
                    "You'll need more scrap.",
                    "You don't have quite enough.",
                    "You're a little[w:0.3] light.",
                    "You're coming up short.",
                }
            );
            // Can't-afford lines come after 0.1 seconds and are dropped if the mechanic is already
            // talking.
            StartCoroutine(WaitThenSpeakMessage(message, 0.1f, false));
        }
	}
}
