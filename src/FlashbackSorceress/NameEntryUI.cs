/*
 * Drives a name-entry screen whose typed text lives in a KeyboardInputHandler on the same object.
 * Each Update copies that text into the letter slots in uppercase, then checks the slot text for a
 * secret word. It also records the first key press and forwards a physical Enter upward as
 * "OnEnterPressed". On-screen letter buttons append to the same input string, up to
 * maxInputLength. The on-screen enter button only submits after an earlier press. SetShown toggles
 * both UI halves and, when showing, clears the input, the slots and the button colours.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace FlashbackSorceress
{
    public class NameEntryUI : MonoBehaviour
    {
        // used to start the screen shake on the first button press
        [HideInInspector] public bool firstButtonPressed;

        [SerializeField] private List<TextMeshPro> letterSlots;

        [SerializeField] private InteractableObject enterButton;

        /// <summary>
        /// Both halves are hidden in Start and are only shown or hidden together, through SetShown.
        /// </summary>
        [SerializeField] private GameObject uiTop;
        [SerializeField] private GameObject uiBottom;
        
        [Header("Sseecreettss")]
        [SerializeField] private GameObject forest;
        [SerializeField] private GameObject endervale;
        [SerializeField] private GameObject volumes;

        /// <summary>
        /// Cached from this GameObject in Start; every other method reads and writes input through
        /// it.
        /// </summary>
        private KeyboardInputHandler inputHandler;

        private void Start()
        {
            this.uiTop.SetActive(false);
            this.uiBottom.SetActive(false);

            this.inputHandler = this.GetComponent<KeyboardInputHandler>();
        }

        private void Update()
        {
            // Slots are refreshed before the secret check because the check reads the slot text,
            // not the input string.
            this.ShowMessage();

            CheckForSecretMessage();

            // we check the first button press so a screen shake can be triggered only the first time a key is pressed
            if (this.uiBottom.activeInHierarchy && this.inputHandler.KeyboardInput.Length > 0)
            {
                this.firstButtonPressed = true;
            }
            // A physical Enter submits immediately, without the firstButtonPressed gate that
            // OnInteracted applies to the on-screen enter button.
            if (this.inputHandler.EnteredInput)
            {
                this.SendMessageUpwards("OnEnterPressed");
            }
        }

        /// <summary>
        /// Shows the typed message.
        /// </summary>
        private void ShowMessage()
        {
            // Slot i shows input character i in uppercase, and slots beyond the input are cleared.
            // For example, input "ab" with three slots gives "A", "B" and "".
            int index = 0;
            foreach (TextMeshPro slot in this.letterSlots)
            {
                if (this.inputHandler.KeyboardInput.Length > index)
                {
                    slot.text = this.inputHandler.KeyboardInput[index].ToString().ToUpper();
                }
                else
                {
                    slot.text = string.Empty;
                }
                index++;
            }
        }

        private void CheckForSecretMessage()
        {
            string name = string.Empty;
            foreach (TextMeshPro slot in this.letterSlots)
            {
                name += slot.text;
            }

            // The slots hold uppercase text, so the joined name is lowercased before it is
            // compared.
            if (name.ToLower() == "entervale")
            {
                AudioController.Instance.PlaySound("GrabItem_Telephone");
                AudioLowPassFilter audioFilter = AudioController.Instance.GetComponent<AudioLowPassFilter>();
                if (audioFilter != null)
                {
                    // Sets the low-pass filter's cutoff to 75 Hz, but only if the audio controller
                    // has such a filter.
                    audioFilter.cutoffFrequency = 75;
                }
                forest.SetActive(false);
                endervale.SetActive(true);
                volumes.SetActive(false);

                // Submits as if enter were pressed, after swapping which scenery objects are
                // active.
                this.SendMessageUpwards("OnEnterPressed");
            }
        }

        public void SetShown(bool shown)
        {
            this.uiTop.SetActive(shown);
            this.uiBottom.SetActive(shown);

            if (shown)
            {
                AudioController.Instance.PlaySound("select");

                // Clears the typed text so that each showing starts with empty slots.
                this.inputHandler.Reset();

                foreach (TextMeshPro slot in this.letterSlots)
                {
                    slot.text = string.Empty;
                }

                // Returns every child LerpColor to its default colour, including any button left
                // highlighted by a hover.
                foreach (LerpColor letter in this.GetComponentsInChildren<LerpColor>())
                {
                    letter.LerpToDefaultColor();
                }
            }
            else
            {
                AudioController.Instance.PlaySound("negate");
            }
        }

        /// <summary>
        /// Writes the character contained on a button to the firs free slot.
        /// </summary>
        /// <param name="button">Button.</param>
        private void FillSlotWithButtonChar(Transform button)
        {
            // The character is the text of the first TextMeshPro found under the button.
            string charToWrite = button.GetComponentInChildren<TextMeshPro>().text;
            // Appends only while under the limit. For example, with maxInputLength 8 and 8
            // characters already typed, the press is ignored.
            if (this.inputHandler.KeyboardInput.Length < this.inputHandler.maxInputLength)
            {
                this.inputHandler.KeyboardInput += charToWrite;
            }
        }

        // events

        private void OnInteracted(InteractableObject letterButton)
        {
            if (letterButton == this.enterButton)
            {
                if (this.firstButtonPressed)
                {
                    this.SendMessageUpwards("OnEnterPressed");
                }
            }
            else
            {
                this.FillSlotWithButtonChar(letterButton.transform);
            }
            // The flag is set after the branch, so a first click on enter only arms it, and a
            // later click submits.
            this.firstButtonPressed = true;
            AudioController.Instance.PlaySound("negate");
        }

        /// <summary>
        /// Hover highlighting needs a LerpColor on each button; OnCursorExited reverses it.
        /// </summary>
        private void OnCursorEntered(InteractableObject letterButton)
        {
            letterButton.GetComponent<LerpColor>().LerpToAltColor();
        }

        private void OnCursorExited(InteractableObject letterButton)
        {
            letterButton.GetComponent<LerpColor>().LerpToDefaultColor();
        }
    }
}
