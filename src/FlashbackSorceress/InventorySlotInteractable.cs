/*
 * Makes one inventory slot interactive. SetItem fills the slot and swaps its sprite, and clicking
 * an occupied slot or dragging the cursor off it leads to using the item. Items usable in the
 * world ask for confirmation through the panel first, while others are used at once. A successful
 * use notifies parent objects with OnItemUsed, and for consumables it removes the item from save
 * data and empties the slot.
 */
using System;
using UnityEngine;

namespace FlashbackSorceress
{
    public class InventorySlotInteractable : InteractableObject
    {
        // Fields
        public ItemData item;
        [SerializeField]
        private SpriteRenderer itemSprite;
        [SerializeField]
        private UIConfirmationPanel confirmationPanel;
        [SerializeField]
        private GameObject evilBookEffect;

        // Methods
        public void SetItem(ItemData newItem) {
            item = newItem;
            if (item != null)
            {
                itemSprite.sprite = item.sprite;
            }
            else
            {
                itemSprite.sprite = null;
            }
            if (evilBookEffect != null)
            {
                // Shows the extra effect only while the slot holds an item whose name is EvilBook.
                evilBookEffect.SetActive(newItem != null && newItem.name == "EvilBook");
            }
        }
        private void QueueConfirmation() {
            // With no panel assigned, world-usable items skip confirmation as well. Both callers
            // check that item is not null before calling.
            if (this.confirmationPanel != null && this.item.usableInWorld)
            {
                this.confirmationPanel.ShowPanel(string.Format(Localization.LocalizeText("Use a {0} on the party?", false), Localization.LocalizeText(item.DisplayName, false)), new Action<bool>(this.ConfirmationCallback));
            }
            else
            {
                this.UseItem();
            }
        }
        private void ConfirmationCallback(bool use)
        {
            if (use)
            {
                this.UseItem();
            }
        }
        private void UseItem() {
            // Passes the current battle player's unit info when a BattleManager exists, and null
            // otherwise.
            bool success = ItemUseManager.instance.UseItem(this.item, BattleManager.instance ? BattleManager.instance.CurrentPlayerUnit.info : null);
            if (success)
            {
                // Sent before the slot is cleared, so receivers still find this item in the slot.
                SendMessageUpwards("OnItemUsed", SendMessageOptions.DontRequireReceiver);
                if (this.item.consumable)
                {
                    GameData.SorceressData.RemoveItem(this.item);
                    this.SetItem(null);
                }
            }
        }
        public override int GetPriority()
        {
            return 5;
        }
        public override CursorType GetInteractionType()
        {
            if (this.item != null)
            {
                return CursorType.Action;
            }
            return base.GetInteractionType();
        }
        public override void OnCursorEnter()
        {
            // Hovering raises the slot's alpha from 0.25 to 0.5 and grows the item sprite to 1.2
            // through LerpScale.
            GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
            if (this.item != null)
            {
                LerpScale component = this.itemSprite.GetComponent<LerpScale>();
                component.Scale = new Vector2(1.2f, 1.2f);
            }
        }
        public override void OnCursorExit(bool wasDragOff)
        {
            GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.25f);
            if (this.item != null)
            {
                LerpScale component = this.itemSprite.GetComponent<LerpScale>();
                component.Scale = Vector2.one;
            }
            // Dragging the cursor off an occupied slot also uses the item, after its hover look
            // has been restored.
            if (wasDragOff && this.item != null)
            {
                this.QueueConfirmation();
            }
        }
        public override void OnCursorSelectEnd()
        {
            if (this.item != null)
            {
                QueueConfirmation();
            }
        }
    }
}
