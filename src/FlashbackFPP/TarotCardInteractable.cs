/*
 * A collectible tarot card. It hides itself on load if GameData already lists the card; on click
 * release it adds the card to that list without duplicating it, hides itself and plays the pickup
 * sound.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class TarotCardInteractable : InteractableObject
    {
        public TarotCard card;
        [SerializeField]
        private string pickupSound = "Pickup_Coin";

        private void Awake()
        {
            if (GameData.FPPData.collectedCards.Contains(card))
            {
                gameObject.SetActive(false);
            }
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.PixelHand;
        }

        public override void OnCursorSelectEnd()
        {
            if (!GameData.FPPData.collectedCards.Contains(card))
            {
                GameData.FPPData.collectedCards.Add(card);
            }
            gameObject.SetActive(false);
            AudioController.Instance.PlaySound(pickupSound);
        }
    }
}
