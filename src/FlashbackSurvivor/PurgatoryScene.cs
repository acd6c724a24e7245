/*
 * Runs a sequence between scenes: a mod log scrolls, Rust speaks, and the player picks one of two
 * upgrades before the next scene is shown. Start launches DoScene, which begins the async load of
 * the next scene at once so it can load during the sequence. Start also hides the upgrade buttons.
 * The two interactables report hover and click through OnCursorEntered, OnCursorExited and
 * OnInteracted, which recolour the buttons and record the chosen upgrade. waitingForUpgradeChoice
 * is the shared flag: DoScene sets it when the buttons appear, then waits until OnInteracted
 * clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class PurgatoryScene : MonoBehaviour
    {
        [SerializeField]
        private ScreenEffects effects;
        [SerializeField]
        private SendMessageUpInteractable upgradeInteractable1;
        [SerializeField]
        private SendMessageUpInteractable upgradeInteractable2;
        [SerializeField]
        private UpgradeData upgrade1;
        [SerializeField]
        private UpgradeData upgrade2;
        [SerializeField]
        private DialogueSpeaker rust;
        [SerializeField]
        private Animation transitionAnim;
        [SerializeField]
        private AutoScrollText modWindow;
        [SerializeField]
        private Color defaultColor;
        [SerializeField]
        private Color highlightedColor;
        
        /// <summary>
        /// True only from the moment the buttons appear until an upgrade is chosen.
        /// </summary>
        private bool waitingForUpgradeChoice;

        private void Start()
        {
            // DoScene runs up to its first yield before the next line. So the log is already
            // scrolling and the load has started when the buttons are hidden, still before the
            // first frame renders.
            StartCoroutine(DoScene());
            SetUpgradesActive(false);
        }

        /// <summary>
        /// Showing or hiding the buttons also clears both highlights, so a button shown again does
        /// not keep its earlier hover colour.
        /// </summary>
        private void SetUpgradesActive(bool active)
        {
            upgradeInteractable1.gameObject.SetActive(active);
            upgradeInteractable2.gameObject.SetActive(active);
            SetButtonHighlighted(upgradeInteractable1, highlighted: false);
            SetButtonHighlighted(upgradeInteractable2, highlighted: false);
        }

        /// <summary>
        /// Relies on child objects named upgrade, border, name and description. The first three are
        /// tinted, and the description text is shown only while the button is highlighted.
        /// </summary>
        private void SetButtonHighlighted(SendMessageUpInteractable button, bool highlighted)
        {
            button.transform.Find("upgrade").GetComponent<SpriteRenderer>().color = highlighted ? highlightedColor : defaultColor;
            button.transform.Find("border").GetComponent<SpriteRenderer>().color = highlighted ? highlightedColor : defaultColor;
            button.transform.Find("name").GetComponent<TMPro.TextMeshPro>().color = highlighted ? highlightedColor : defaultColor;
            button.transform.Find("description").GetComponent<TMPro.TextMeshPro>().enabled = highlighted;
        }

        private void OnCursorEntered(SendMessageUpInteractable interactable)
        {
            AudioController.Instance.PlaySound("Shop_MouseOver");
            SetButtonHighlighted(interactable, highlighted: true);
        }

        private void OnCursorExited(SendMessageUpInteractable interactable)
        {
            SetButtonHighlighted(interactable, highlighted: false);
        }

        /// <summary>
        /// Any interactable other than upgradeInteractable1 grants upgrade2. Both buttons are
        /// hidden straight after the choice, and clearing the flag releases the wait in DoScene.
        /// </summary>
        private void OnInteracted(SendMessageUpInteractable interactable)
        {
            if (interactable == upgradeInteractable1)
            {
                GameData.SurvivorData.AddUpgrade(upgrade1);
            }
            else
            {
                GameData.SurvivorData.AddUpgrade(upgrade2);
            }
            SetUpgradesActive(false);
            AudioController.Instance.PlaySound("glitch");
            effects.GlitchScreen(0.3f);
            waitingForUpgradeChoice = false;
        }

        private IEnumerator DoScene()
        {
            string localizedUnpackingAssets = Localization.LocalizeText("Unpacking assets", false);
            string localizedUnloading = Localization.LocalizeText("UNLOADING", false);
            modWindow.StartScroll(new List<string>()
            {
                Localization.LocalizeText("unloading mode: 'the_crypton_invasion.mod'", false),
                localizedUnloading + " 0%",
                localizedUnloading + " 10%",
                localizedUnloading + " 30%",
                localizedUnloading + " 77%",
                localizedUnloading + " 80%",
                localizedUnloading + " 90%",
                localizedUnloading + " 100%",
                Localization.LocalizeText("Loading mod assets for 'BOSS_RUSH.mod'", false),
                localizedUnpackingAssets + " 0%",
                localizedUnpackingAssets + " 2%",
                localizedUnpackingAssets + " 5%",
                Localization.LocalizeText("dialog_dustbowldanny.txt", false),
                localizedUnpackingAssets + " 6%",
                Localization.LocalizeText("gunbot.model", false),
                Localization.LocalizeText("gunbot_moustache.model", false),
                localizedUnpackingAssets + " 12%",
                localizedUnpackingAssets + " 28%",
                localizedUnpackingAssets + " 29%",
                Localization.LocalizeText("gunbot.stats", false),
                Localization.LocalizeText("?? unexpected file: steambotwilly.head", false),
                localizedUnpackingAssets + " 31%",
                localizedUnpackingAssets + " 56%",
                localizedUnpackingAssets + " 61%",
                Localization.LocalizeText("dustbowl.scene", false),
                localizedUnpackingAssets + " 65%",
                localizedUnpackingAssets + " 66.6%",
                Localization.LocalizeText("dustbowl_danny.npc", false),
                localizedUnpackingAssets + " 85%",
                Localization.LocalizeText("danny.stats", false),
                localizedUnpackingAssets + " 88%",
                Localization.LocalizeText("new_map_nodes.patch", false),
                localizedUnpackingAssets + " 90%",
                localizedUnpackingAssets + " 100%"
            });
            // The next scene starts loading while the log scrolls and Rust speaks. The load is
            // completed only after the upgrade choice and the distortion animation.
            SceneLoader.StartAsyncLoad("flashback_survivor_5");
            yield return new WaitForSeconds(3.5f);
            rust.SpeakMessage("R-[w:0.4] Rocky?[w:1]");
            yield return new WaitUntil(() => !rust.isSpeaking);
            yield return new WaitForSeconds(1f);
            SetUpgradesActive(true);
            AudioController.Instance.PlaySound("glitch");
            effects.GlitchScreen(0.3f);
            waitingForUpgradeChoice = true;
            // Blocks until OnInteracted clears the flag. There is no timeout, so the scene waits
            // for a click.
            yield return new WaitWhile(() => waitingForUpgradeChoice);
            yield return new WaitForSeconds(1.5f);
            transitionAnim.Play("distortiontransition_1");
            // The 0.25 seconds let the outgoing distortion animation play before the loaded scene
            // takes over.
            yield return new WaitForSeconds(0.25f);
            SceneLoader.CompleteAsyncLoad();
        }
    }
}
