/*
 * Shop version of an item pickup. The price tag shows the item's gold value, and the cursor shows
 * Buy when it is affordable. Clicking completes the purchase only when the player can afford it
 * and has inventory room; otherwise the shopkeeper is interrupted and speaks a randomized refusal.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace FlashbackSorceress
{
    public class ShopItemInteractable : OverworldItemInteractable
    {
        [SerializeField] private DialogueSpeaker shopKeep;
        [SerializeField] private GameObject priceTag;
        [SerializeField] private bool isGlasses;
        private bool spokeGlassesMessage = false;
        private void Start()
        {
            if (priceTag != null)
            {
                // The price text goes on the first TextMeshPro found among the price tag's
                // children.
                priceTag.GetComponentInChildren<TextMeshPro>().text = item.goldValue.ToString();
            }
        }

        /// <summary>
        /// Range(0, 5) yields 0 to 4; 0 lands in the default case, giving "gold".
        /// </summary>
        public static string GetRandomGoldSynonym()
        {
            string synonym;
            switch (UnityEngine.Random.Range(0, 5))
            {
                default:
                    synonym = "gold";
                    break;
                case 1:
                    synonym = "bucks";
                    break;
                case 2:
                    synonym = "coins";
                    break;
                case 3:
                    synonym = "gold schmeckles";
                    break;
                case 4:
                    synonym = "dollars";
                    break;
            }

            return Localization.LocalizeText(synonym);
        }

        public override CursorType GetInteractionType()
        {
            // The cursor checks only gold, so a full inventory still shows Buy.
            if (CanAfford())
                return CursorType.Buy;
            
            return CursorType.Dialogue;
        }

        protected override void TryGrabItem()
        {
            if (CanAfford() && CanFitInInventory())
            {
                // Gold is deducted before the base grab, which uses the overridden purchase
                // message.
                PurchaseItem();
                base.TryGrabItem();
            }
            else
            {
                shopKeep.Interrupt();
                // When both checks fail, the can't-afford message wins over the full-inventory
                // one.
                if (!CanAfford())
                {

                    shopKeep.SpeakMessage(this.GenerateCantAffordMessage());
                }
                else
                {

                    shopKeep.SpeakMessage(GenerateInventoryFullMessage());
                }
            }
        }

        protected override string PickUpMessage()
        {
            return String.Format(Localization.LocalizeText("You bought a {0}.[w:0.3]"), Localization.LocalizeText(CustomString.SpaceCamelCase(item.DisplayName)));
        }

        private bool CanAfford()
        {
            // An exact amount is enough. Example: with 10 gold and a value of 10 the item is
            // affordable and the purchase leaves 0.
            return GameData.SorceressData.gold >= item.goldValue;
        }

        private bool CanFitInInventory()
        {
            return !GameData.SorceressData.InventoryFull;
        }

        private void PurchaseItem()
        {
            AudioController.Instance.PlaySound("Shop_Buy");
            GameData.SorceressData.gold -= item.goldValue;

            if (isGlasses)
            {
                // Sets the quest value to 2, so OverworldShopStock no longer shows the glasses,
                // since it shows them only at 1.
                GameData.GetSideQuestState("ShrewdGlasses").intVal = 2;
            }
        }

        /// <summary>
        /// Three fragment lists are passed with includeSpace false; the fragments in the first two
        /// lists already end with a space.
        /// </summary>
        private string GenerateCantAffordMessage()
        {
            bool includeSpace = false;
            return CustomString.ConstructRandomizedString(includeSpace, new List<string>[]
            {
                new List<string>
                {
                    "Heh-[w:0.3] ",
                    "Uh.[w:0.3] ",
                    "Oh boy.[w:0.3] ",
                    "Yuck.[w:0.3] "
                },
                new List<string>
                {
                    "You, uh,[w:0.3] ",
                    "You...[w:0.3] ",
                },
                new List<string>
                {
                    "don't have enough for that.",
                    "can't afford that one.",
                    "don't have enough dough.",
                }
            });
        }
        
        private string GenerateInventoryFullMessage()
        {
            bool includeSpace = false;
            return CustomString.ConstructRandomizedString(includeSpace, new List<string>[]
            {
                new List<string>
                {
                    "Damn.[w:0.3] ",
                    "I'd love to sell it but...[w:0.3] ",
                    "I would, but...[w:0.3] ",
                    "Sorry.[w:0.3] "
                },
                new List<string>
                {
                    "You, uh,[w:0.3] ",
                    "You...[w:0.3] ",
                },
                new List<string>
                {
                    "your bag is full.",
                    "your inventory is at capacity.",
                    "you're full up.",
                }
            });
        }


    }
}
