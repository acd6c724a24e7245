/*
 * Shows the scrap count in a panel that slides out on hover or when scrap is gained. GainScrap
 * stores the new total at once and animates the displayed number from old to new, while FlashIcon
 * blinks the sorting order for as long as the shared showingGain flag is set; that flag also keeps
 * a cursor exit from hiding the panel mid-count. FlashRed blinks the panel red as a short alert.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace FlashbackSurvivor
{
    public class ScrapPanel : InteractableObject
    {
        public static ScrapPanel instance;

        [SerializeField] private SpriteRenderer icon;
        [SerializeField] private TextMeshPro text;
        [SerializeField] private SecondaryPosition panel;

        /// <summary>
        /// True while a gain is counting; keeps the panel open and keeps FlashIcon running.
        /// </summary>
        private bool showingGain;
        private bool hovering;
        private const float SCROLL_TIME = 1.5f;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            originalColor = icon.color;
            DisplayAmount(GameData.SurvivorData.scrap);
            // Starts hidden, snapping straight there when a UnitManager exists and animating
            // otherwise.
            Hide(UnitManager.instance != null);
        }

        public override void OnCursorEnter()
        {
            hovering = true;
            Show();
        }
        
        public override void OnCursorExit(bool wasDragOff)
        {
            hovering = false;
            if (!showingGain)
                Hide();
        }

        private void Show()
        {
            panel.GoToOriginalPosition();
        }

        private void Hide(bool immediate = false)
        {
            panel.GoToSecondaryPosition(immediate);
        }

        public void GainScrap(int amount)
        {
            // Cancels any count or flash in progress so the new count starts from the saved total.
            StopAllCoroutines();
            SetColor(originalColor);
            var startAmount = GameData.SurvivorData.scrap;
            StartCoroutine(ShowScrapSequence(startAmount, startAmount + amount));
            StartCoroutine(FlashIcon());
            // The saved total updates immediately; only the display lags behind.
            GameData.SurvivorData.scrap += amount; 
        }

        private Coroutine flashRedRoutine;

        public void FlashRed()
        {
            if (flashRedRoutine != null)
                StopCoroutine(flashRedRoutine);
            flashRedRoutine = StartCoroutine(DoFlashRed());
        }

        private void DisplayAmount(int amount)
        {
            text.text = "x" + amount;
        }

        private IEnumerator ShowScrapSequence(int startAmount, int endAmount)
        {
            showingGain = true;
            DisplayAmount(startAmount);
            Show();
            yield return new WaitForSeconds(1);

            // Spreads the count over SCROLL_TIME: a gain of 50 waits 0.03 seconds per step.
            var waitTime = SCROLL_TIME/Mathf.Max(1, Mathf.Abs(startAmount - endAmount));
            if (endAmount > startAmount)
            {
                // Both ends are shown: counting from 100 to 150 displays 51 values.
                for (var i = startAmount; i < endAmount + 1; i++)
                {
                    DisplayAmount(i);
                    // The counting sound plays at most once per 0.1 seconds, however short each
                    // step is.
                    AudioController.Instance.PlaySoundAtLimitedFrequency("Money_Counting", .1f);
                    yield return new WaitForSeconds(waitTime);
                }
            }
            else
            {
                for (var i = startAmount; i > endAmount - 1; i--)
                {
                    DisplayAmount(i);
                    AudioController.Instance.PlaySoundAtLimitedFrequency("Money_Counting", .1f);
                    yield return new WaitForSeconds(waitTime);
                }
            }

            yield return new WaitForSeconds(2);
            if (!hovering)
                Hide();

            // Cleared last, which ends FlashIcon's loop.
            showingGain = false;
        }

        private Color originalColor;

        private void SetColor(Color c)
        {
            text.color = c;
            icon.color = c;
        }

        private System.Collections.IEnumerator DoFlashRed()
        {
            bool showBright = true;
            // Six steps of 0.15 seconds, red and bright three times, about 0.9 seconds in all,
            // before the original color returns.
            for (int i = 0; i < 6; i++)
            {
                SetColor(showBright ? Color.red : originalColor);
                Flash(showBright);
                showBright = !showBright;
                yield return new WaitForSeconds(.15f);
            }
            SetColor(originalColor);
            Flash(false);
        }

        private void Flash(bool showBright)
        {
            // Blinking works through sorting order: order 12 when bright, 3 otherwise.
            text.sortingOrder = showBright ? 12 : 3;
            icon.sortingOrder = showBright ? 12 : 3;
        }

        private System.Collections.IEnumerator FlashIcon()
        {
            bool showBright = true;
            while (showingGain)
            {
                Flash(showBright);
                showBright = !showBright;
                yield return new WaitForSeconds(.30f);
            }

            Flash(false);
        }
    }
}
