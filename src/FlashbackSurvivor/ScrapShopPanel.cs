/*
 * Runs the scrap shop panel. OpenWithUpgrades lists a shop's stock in one row of slot buttons and
 * the player's owned upgrades in another. Hovering or clicking a slot shows its details, and the
 * buy button spends scrap, or the shop's free upgrade, on the selected stock item. Button input
 * arrives through OnInteracted, OnCursorEntered and OnCursorExited, which route through Interact
 * and SetButtonHovering. Each purchase mutates the stock list passed in, adds to the save's
 * upgrades, redraws both rows and saves.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using System.Collections.Generic;
    using SaveLoad;
    using TMPro;
    using UnityEngine;

    public class ScrapShopPanel : MonoBehaviour
    {
        public static ScrapShopPanel instance;

        [SerializeField]
        private GameObject infoScreen = null;
        [SerializeField]
        private TextMeshPro nameText = null;
        [SerializeField]
        private TextMeshPro descriptionText = null;
        [SerializeField]
        private List<InteractableObject> shopInteractables = null; // should match shopUpgrades length
        [SerializeField]
        private List<InteractableObject> ownedInteractables = null; // should match survivorData upgrades length
        [SerializeField]
        private InteractableObject backButton = null;
        [SerializeField]
        private InteractableObject buyButton = null;
        [SerializeField]
        private ScrapPanel scrapPanel = null;
        [SerializeField]
        private Color emptyColor = default(Color);
        [SerializeField]
        private Color filledColor = default(Color);
        [SerializeField]
        private Sprite buttonDownSprite = null;
        [SerializeField]
        private Sprite buttonUpSprite = null;

        /// <summary>
        /// Holds filled slots only; empty slots are absent, so Interact treats them like empty
        /// space and clears the selection.
        /// </summary>
        private Dictionary<InteractableObject, UpgradeData> shopUpgradeButtons = new Dictionary<InteractableObject, UpgradeData>();
        private Dictionary<InteractableObject, UpgradeData> ownedUpgradeButtons = new Dictionary<InteractableObject, UpgradeData>();
        /// <summary>
        /// Stays raised: SetButtonHovering leaves it alone until SelectUpgradeButton picks another
        /// button.
        /// </summary>
        private InteractableObject currentSelected;

        /// <summary>
        /// The same list object the caller passed in; purchases remove items from it directly.
        /// </summary>
        private List<UpgradeData> currentShopStock;
        private MapScrapShop currentShop;
        /// <summary>
        /// True until the first click; while true, hovering alone inspects a slot, and the buy
        /// button cannot light up.
        /// </summary>
        private bool noUpgradeInspected = true;

        private bool buyButtonEnabled = false;
        private bool buyButtonColored = false;
        private float buyButtonFlashTimer = 0.0f;
        /// <summary>
        /// Half-period of the buy button flash: the colour flips after each 0.25 s, so a full
        /// on-off cycle takes 0.5 s.
        /// </summary>
        private const float BUY_BUTTON_FLASH_TIME = 0.25f;

        private void Awake()
        {
            ScrapShopPanel.instance = this;
        }

        private void Start()
        {
            this.infoScreen.SetActive(false);
            // Starts hidden; OpenWithUpgrades reactivates it.
            this.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (InGameOptions.Paused) { return; }

            if (this.buyButtonEnabled)
            {
                this.buyButtonFlashTimer += Time.deltaTime;
                if (this.buyButtonFlashTimer > BUY_BUTTON_FLASH_TIME)
                {
                    this.buyButtonColored = !this.buyButtonColored;
                    this.buyButtonFlashTimer = 0.0f;
                }
            }
            else { this.buyButtonColored = false; }
            // Reapplied every frame, so disabling buying shows the empty colour on the next
            // Update.
            this.SetBuyButtonColored(this.buyButtonColored);
        }

        public void OpenWithUpgrades(List<UpgradeData> shopUpgrades, MapScrapShop shop)
        {
            this.gameObject.SetActive(true);
            this.currentShopStock = shopUpgrades;
            this.currentShop = shop;
            this.DisplayUpgrades(this.currentShopStock, GameData.SurvivorData.Upgrades);
            this.GetComponent<Animator>().SetTrigger("open");
            AudioController.Instance.PlaySound("Shop_PanelOpen");
        }

        public void Close()
        {
            // Only triggers the close animation and sound; the object and selection state are left
            // as they are here.
            this.GetComponent<Animator>().SetTrigger("close");
            AudioController.Instance.PlaySound("Shop_PanelClose");
        }

        private void BuyUpgrade(UpgradeData upgrade)
        {
            AudioController.Instance.PlaySound("Shop_Buy");
            // A free-upgrade shop charges nothing and records the flag; otherwise the cost is a
            // negative scrap gain, e.g. cost 12 subtracts 12.
            if (this.currentShop.HasFreeUpgrade)
            {
                GameData.SurvivorData.progressFlags.Add("FreeUpgradeUsed");
            }
            else
            {
                this.scrapPanel.GainScrap(-upgrade.scrapCost);
            }

            GameData.SurvivorData.AddUpgrade(upgrade);
            this.currentShopStock.Remove(upgrade);

            // Redrawing after removal shifts later stock down a slot, e.g. buying slot 1 of three
            // moves the old slot 2 into slot 1 and blanks the last.
            this.DisplayUpgrades(this.currentShopStock, GameData.SurvivorData.Upgrades);

            // NOTE: This restarts the hover over animation for the upgrade in case there was an animation playing before

            // Gross, but mostly work. shopUpgradeButtons isn't a two-way dictionary so I have to check by value rather than key/
            foreach (KeyValuePair<InteractableObject, UpgradeData> pair in this.ownedUpgradeButtons)
            {
                // Matched by name, so every owned slot with that name is raised and clicked, which
                // selects it and shows the new purchase in the info screen.
                if (pair.Value.name == upgrade.name)
                {
                    this.SetButtonHovering(pair.Key, true);
                    this.OnInteracted(pair.Key);
                }
            }

            this.buyButtonEnabled = false;
            this.GetComponent<Animator>().SetTrigger("purchase");

            if (this.currentShop != null)
            {
                this.currentShop.OnUpgradePurchased(upgrade);
            }

            // Easter-egg achievement for purchasing a lot of things
            if (GameData.SurvivorData.Upgrades.Count >= 10) { AchievementManager.Unlock(Achievement.ACH_SURVIVOR_SKILL); }

            // Saves after scrap, the upgrade list and flags have all been updated.
            SaveManager.Save();
        }

        private void DisplayUpgrades(List<UpgradeData> shopUpgrades, List<UpgradeData> ownedUpgrades)
        {
            this.shopUpgradeButtons.Clear();
            // Slot i shows stock item i; e.g. 5 slots and 3 items fill slots 0-2 and blank 3-4,
            // and items beyond the slot count get no button and can't be bought.
            for (int i = 0; i < this.shopInteractables.Count; ++i)
            {
                if (i < shopUpgrades.Count)
                {
                    this.shopUpgradeButtons.Add(this.shopInteractables[i], shopUpgrades[i]);
                    this.ConfigureShopButton(this.shopInteractables[i], shopUpgrades[i]);
                }
                else
                {
                    this.ConfigureShopButton(this.shopInteractables[i], null);
                }
            }

            // The owned row is filled the same way, in the order of the save's upgrade list.
            this.ownedUpgradeButtons.Clear();
            for (int i = 0; i < this.ownedInteractables.Count; ++i)
            {
                if (i < ownedUpgrades.Count)
                {
                    this.ownedUpgradeButtons.Add(this.ownedInteractables[i], ownedUpgrades[i]);
                    this.ConfigureOwnedButton(this.ownedInteractables[i], ownedUpgrades[i]);
                }
                else
                {
                    this.ConfigureOwnedButton(this.ownedInteractables[i], null);
                }
            }
        }

        private void ConfigureShopButton(InteractableObject shopInteractable, UpgradeData upgrade)
        {
            // Shop slots reuse the owned-slot colour and icon handling, then toggle their price
            // elements.
            this.ConfigureOwnedButton(shopInteractable, upgrade);

            // Set element visibility based on whether there's an upgrade
            shopInteractable.transform.Find("delimiter").gameObject.SetActive(upgrade != null);
            shopInteractable.transform.Find("scrap_icon").gameObject.SetActive(upgrade != null);
            shopInteractable.transform.Find("ScrapText").gameObject.SetActive(upgrade != null);
            if (upgrade != null)
            {
                // Reads e.g. x12 for cost 12, or the localized FREE in capitals while the shop has
                // a free upgrade.
                shopInteractable.transform.Find("ScrapText").GetComponent<TextMeshPro>().text = this.currentShop.HasFreeUpgrade ? Localization.LocalizeText("FREE", false).ToUpper() : "x" + upgrade.scrapCost;
            }
            foreach (TextMeshPro text in shopInteractable.GetComponentsInChildren<TextMeshPro>()) { text.color = upgrade == null ? this.emptyColor : this.filledColor; }
        }

        private void ConfigureOwnedButton(InteractableObject ownedInteractable, UpgradeData upgrade)
        {
            // A null upgrade gives the empty colour and clears the icon.
            ownedInteractable.GetComponent<MaterialSwapper>().SwapColor(upgrade == null ? this.emptyColor : this.filledColor, null, false);
            ownedInteractable.transform.Find("icon").GetComponent<SpriteRenderer>().sprite = upgrade == null ? null : upgrade.iconSprite;
        }

        private void InspectUpgrade(UpgradeData upgrade)
        {
            // A null upgrade hides the info screen; the hover sound plays either way.
            this.infoScreen.SetActive(upgrade != null);
            if (upgrade != null)
            {
                this.nameText.text = Localization.LocalizeText(upgrade.displayedName, false);
                this.descriptionText.text = upgrade.GetDescription();
            }
            AudioController.Instance.PlaySoundAtLimitedFrequency("Shop_MouseOver", 0.1f, 1f, 1f, string.Empty);
        }

        private void SetButtonHovering(InteractableObject button, bool hovering)
        {
            if (button == this.backButton)
            {
                // no hover sorting offset logic, always on top
                button.GetComponent<RecursiveRendererSort>().SetSortingOrder(hovering ? -19 : -21);
                AudioController.Instance.PlaySoundAtLimitedFrequency("Shop_MouseOver", 0.1f, 1f, 1f, string.Empty);
            }
            else if (this.currentSelected == null || this.currentSelected != button)
            {
                // Other slots rise to 3 when hovered and drop to -3 otherwise; the selected slot
                // skips this branch, so it stays raised after the cursor leaves.
                if (hovering) { AudioController.Instance.PlaySoundAtLimitedFrequency("Shop_MouseOver", 0.1f, 1f, 1f, string.Empty); }
                RecursiveRendererSort recursiveRendererSort = button.GetComponent<RecursiveRendererSort>();
                // Buttons without a RecursiveRendererSort still play the sound but don't change
                // depth.
                if (recursiveRendererSort != null) { recursiveRendererSort.SetSortingOrder(hovering ? 3 : -3); }
            }
        }

        private void SelectUpgradeButton(InteractableObject button)
        {
            InteractableObject lastSelected = this.currentSelected;
            this.currentSelected = button;
            // The previous button is lowered only when the selection actually changes; passing
            // null lowers it and leaves nothing selected.
            if (lastSelected != button && lastSelected != null) { this.SetButtonHovering(lastSelected, false); }
        }

        private void SetBuyButtonColored(bool colored)
        {
            this.buyButton.GetComponentInChildren<TextMeshPro>().color = colored ? this.filledColor : this.emptyColor;
        }

        private void OnBuyButtonPressed()
        {
            // With nothing selected or an owned slot selected, no purchase happens, but the press
            // animation below still plays.
            if (this.currentSelected != null && this.shopUpgradeButtons.ContainsKey(this.currentSelected))
            {
                UpgradeData upgradeToBuy = this.shopUpgradeButtons[this.currentSelected];
                // Affordability is checked again at press time, not taken from the flashing state.
                if (this.CanAffordUpgrade(upgradeToBuy)) { this.BuyUpgrade(upgradeToBuy); }
                else
                {
                    this.scrapPanel.FlashRed();
                    this.currentShop.OnCantAfford(upgradeToBuy);
                    this.GetComponent<Animator>().SetTrigger("cantafford");
                    AudioController.Instance.PlaySound("Shop_NotEnoughScrap");
                }
            }
            // Restarting means the button always comes back up 0.1 s after the latest press.
            this.StopAllCoroutines();
            this.StartCoroutine(this.ButtonPressSequence());
        }

        private bool CanAffordUpgrade(UpgradeData upgrade)
        {
            // E.g. 10 scrap against cost 10 is affordable; a free-upgrade shop makes any item
            // affordable, and null never is.
            return upgrade == null ? false : (GameData.SurvivorData.scrap >= upgrade.scrapCost || this.currentShop.HasFreeUpgrade);
        }

        private IEnumerator ButtonPressSequence()
        {
            // The sprite shows pressed and the text drops by 0.1 (0.56 to 0.46) for 0.1 s.
            this.buyButton.GetComponentInChildren<SpriteRenderer>().sprite = this.buttonDownSprite;
            this.buyButton.transform.Find("text").transform.localPosition = new Vector2(-0.07f, 0.46f);
            yield return new WaitForSeconds(0.1f);
            this.buyButton.GetComponentInChildren<SpriteRenderer>().sprite = this.buttonUpSprite;
            this.buyButton.transform.Find("text").transform.localPosition = new Vector2(-0.07f, 0.56f);

        }

        private void Interact(InteractableObject button)
        {
            if (this.shopUpgradeButtons.ContainsKey(button))
            {
                this.SelectUpgradeButton(button);
                this.InspectUpgrade(this.shopUpgradeButtons[button]);
                // A hover-driven inspection before the first click never enables buying, since
                // noUpgradeInspected is still true.
                this.buyButtonEnabled = this.CanAffordUpgrade(this.shopUpgradeButtons[button]) && !this.noUpgradeInspected;
            }
            else if (this.ownedUpgradeButtons.ContainsKey(button))
            {
                this.SelectUpgradeButton(button);
                this.InspectUpgrade(this.ownedUpgradeButtons[button]);
                // Owned upgrades can be inspected but not bought.
                this.buyButtonEnabled = false;
            }
            else if (button == this.buyButton)
            {
                this.OnBuyButtonPressed();
            }
            else if (button == this.backButton)
            {
                // Leaving is handed to the shop's ForceWalkAway instead of closing the panel here.
                this.currentShop.ForceWalkAway();
            }
            else
            {
                // Any other button, including an empty stock slot, clears the selection and hides
                // the info screen.
                this.SelectUpgradeButton(null);
                this.InspectUpgrade(null);
                this.buyButtonEnabled = false;
            }
        }

        private void OnInteracted(InteractableObject button)
        {
            // Cleared before Interact so the very first click can already enable the buy button.
            this.noUpgradeInspected = false;
            this.Interact(button);
        }

        private void OnCursorEntered(InteractableObject button)
        {
            // Only slot buttons and the back button react to hover; the buy button ignores it.
            if (this.ownedInteractables.Contains(button) || this.shopInteractables.Contains(button) || button == this.backButton)
            {
                this.SetButtonHovering(button, true);
                // Auto-inspection on hover never fires for the back button, since Interact would
                // make the shop walk the player away.
                if (this.noUpgradeInspected && button != this.backButton) { this.Interact(button); }
            }
        }

        private void OnCursorExited(InteractableObject button)
        {
            if (this.ownedInteractables.Contains(button) || this.shopInteractables.Contains(button) || button == this.backButton)
            {
                this.SetButtonHovering(button, false);
            }
        }
    }
}
