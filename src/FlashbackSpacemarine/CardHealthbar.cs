/*
 * Shows a health value as a row of card objects: full cards for each whole share of health, plus
 * one card scaled horizontally for the remainder. Awake clones the template card into the row,
 * registers the static instance and hides the bar. ShowHealth then toggles and scales those cards,
 * so it needs SpawnCards to have filled the list first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class CardHealthbar : MonoBehaviour
    {
        public static CardHealthbar instance;

        [SerializeField] GameObject cardObj;
        [SerializeField] int numCards;
        [SerializeField] float cardSpacing;

        List<Transform> cards = new List<Transform>();

        /// <summary>
        /// Cards are built before the object hides itself, so the list is complete before any
        /// ShowHealth call. The bar stays hidden until other code activates it.
        /// </summary>
        void Awake()
        {
            SpawnCards();

            instance = this;

            gameObject.SetActive(false);
        }
        /// <summary>
        /// Example with numCards 4 and 0.55: maxCards 2.2 and baseCards 1, so cards 0–2 are active,
        /// cards 0 and 1 are full width, and card 2 is scaled to 0.2. At 1.0 all four cards are
        /// full and the partial step is skipped. At 0 only card 0 is active, and it has zero width.
        /// </summary>
        public void ShowHealth(float normalizedAmount)
        {
            normalizedAmount = Mathf.Clamp(normalizedAmount, 0, 1);

            float maxCards = (normalizedAmount * numCards);
            int baseCards = Mathf.FloorToInt(maxCards) - 1;

            for (int i = 0; i < numCards; i++)
            {
                cards[i].gameObject.SetActive(i <= baseCards + 1);
                if (i <= baseCards)
                {
                    cards[i].transform.localScale = Vector2.one;
                }
            }
            // This is the part of maxCards beyond the whole cards, from 0 up to but not including
            // 1.
            float fraction = maxCards - (baseCards + 1f);

            int partialCard = baseCards + 1;
            if (partialCard < numCards)
            {
                cards[partialCard].transform.localScale = new Vector2(fraction, 1);
            }
        }
        void SpawnCards()
        {
            // The template itself serves as card 0, so only numCards - 1 clones are made.
            cards.Add(cardObj.transform);
            for (int i = 1; i < numCards; i++)
            {
                GameObject newCard = Instantiate(cardObj);
                newCard.transform.SetParent(transform);
                // X and Y both use the template's local position, so cards are spaced from the template.
                newCard.transform.localPosition = new Vector2(cardObj.transform.localPosition.x + (i * cardSpacing), cardObj.transform.localPosition.y);
                cards.Add(newCard.transform);
            }
        }
    }
}
