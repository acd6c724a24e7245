/*
 * Chest that gives its gold once and stays open across saves. Start looks up an object state keyed
 * by saveLoadID; an existing record sets the open state, and otherwise a closed record is added to
 * the save data. Selecting the chest while it is closed and no encounter is running opens it,
 * plays the effects, shows a message, adds the gold and marks the record active.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldChestInteractable : InteractableObject
    {
        [SerializeField] private int gold;
        [SerializeField] private SpriteRenderer chest;
        [SerializeField] private Sprite openSprite;

        private bool open;

        private void Start()
        {
            var save = GetSaveState();
            if (save != null)
            {
                // An active record means the chest was already opened; SetOpen(false) leaves the
                // sprite as it is.
                SetOpen(save.active);
            }
            else
            {
                var state = new OverworldObjectState();
                state.id = this.saveLoadID.ToString();
                state.active = false;
                GameData.SorceressData.objectStates.Add(state);
            }
        }

        private OverworldObjectState GetSaveState()
        {
            // Returns the first record whose id matches, or null if there is none.
            return GameData.SorceressData.objectStates.Find(x => x.id == this.saveLoadID.ToString());
        }

        public override CursorType GetInteractionType()
        {
            if (CanOpen())
            {
                return CursorType.Action;
            }
            return CursorType.Default;
        }

        public override void OnCursorSelectStart()
        {
            if (CanOpen())
            {
                SetOpen(true);
                GetComponent<Animation>().Play();
                AudioController.Instance.PlaySound("Shop_Buy");
                AudioController.Instance.PlaySoundAtLimitedFrequency("success", 0.5f, 1.0f, 1.0f);
                string message = string.Format(Localization.LocalizeText("You found {0} {1}!"), gold.ToString(), ShopItemInteractable.GetRandomGoldSynonym());
                BattleTextDisplayer.instance.ShowMessage(message, true);
                GameData.SorceressData.gold += gold;
                ItemUseManager.instance.UpdateItemsOverworld();
            }
        }

        private bool CanOpen()
        {
            // Opening requires the chest to be closed and no encounter to be running; otherwise
            // the cursor shows Default and selection does nothing.
            return !open && !EncounterManager.EncounterOccurring;
        }

        private void SetOpen(bool open)
        {
            this.open = open;
            // The component stays disabled once the chest is open.
            this.enabled = !open;

            if (open)
            {
                var state = GetSaveState();
                if (state != null)
                {
                    // Changes the record held in objectStates in place, so the save data shows the
                    // chest as opened.
                    state.active = true;
                }

                chest.sprite = openSprite;
            }
        }
    }
}
