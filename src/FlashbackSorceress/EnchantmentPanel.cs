/*
 * Keeps an enchantment panel hidden until ShowEnchantment fills it with that enchantment's icon
 * and description, shows its text box only while hovered, and plays an activation clip on request.
 */
using TMPro;
using UnityEngine;

namespace FlashbackSorceress
{
    public class EnchantmentPanel : InteractableObject
    {
        public EnchantmentData Data { get; set; }

        [SerializeField] private GameObject textBox;
        [SerializeField] private TextMeshPro descriptionText;
        [SerializeField] private SpriteRenderer icon;
        [SerializeField] private SpriteRenderer iconEffect;

        private void Awake()
        {
            // Hidden from the start, so the panel appears only once ShowEnchantment activates it.
            gameObject.SetActive(false);
        }

        public void ShowEnchantment(EnchantmentData data)
        {
            Data = data;
            gameObject.SetActive(true);
            // Both renderers get the same sprite, so the effect layer matches the icon.
            iconEffect.sprite = icon.sprite = data.iconSprite;
            descriptionText.text = data.GetDescription();
        }

        public void ShowActivation()
        {
            // Needs an Animation component on this GameObject with a clip of this name.
            GetComponent<Animation>().Play("enchantment_panel_activate");
        }

        public override void OnCursorEnter()
        {
            textBox.SetActive(true);
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            // Hides the box whether or not the exit came from a drag.
            textBox.SetActive(false);
        }
    }
}
