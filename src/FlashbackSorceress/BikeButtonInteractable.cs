/*
 * Shows a button, once the bike is unlocked, that switches the player between riding and walking
 * in the overworld. Every frame while not paused, Update re-reads the unlock flag and the mount
 * state to set the collider, the renderer and the icon. Clicking calls Dismount or MountVehicle on
 * the player's movement component. While enabled, the button also plays its animation once
 * whenever a dialogue ends in one particular scene.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class BikeButtonInteractable : InteractableObject
    {
        // Fields
        [SerializeField]
        private Sprite wheelIcon;
        [SerializeField]
        private Sprite bootIcon;
        bool buttonEnabled;
        bool dialogueEventWasOccurring;

        // Methods
        void Update()
        {
            if (InGameOptions.Paused) { return; }

            SetEnabled(GameData.SorceressData.HasFlag("BikeUnlocked"));
            if (buttonEnabled)
            {
                CheckForEndDialogueReminder();
            }
        }
        private void CheckForEndDialogueReminder()
        {
            // Compares this frame's dialogue state with the one saved last frame, so the animation
            // plays only on the frame a dialogue interaction ends while in scene
            // flashback_sorceress_3.
            bool isDone = !DialogueHandler.instance.interactionOccurring;
            bool wasOccurring = dialogueEventWasOccurring;
            bool isVillageUnlocked = SceneLoader.CurrentScene == "flashback_sorceress_3";

            if (isDone && wasOccurring && isVillageUnlocked)
            {
                Animation anim = GetComponent<Animation>();
                if (anim != null)
                {
                    anim.Play();
                }
            }
            // Updated only while the button is enabled, so the saved state can date from before
            // the bike was unlocked.
            dialogueEventWasOccurring = DialogueHandler.instance.interactionOccurring;
        }
        private void SetEnabled(bool buttonEnabled) {
            this.buttonEnabled = buttonEnabled;
            GetComponent<BoxCollider2D>().enabled = buttonEnabled;
            GetComponent<SpriteRenderer>().enabled = buttonEnabled;
            SetMounted(OverworldPlayerController.instance.GetComponent<OverworldMovement>().vehicle);
        }
        private void SetMounted(bool mounted)
        {
            // Shows the wheel sprite while the player is not on the vehicle and the boot sprite
            // while the player is on it.
            if (!mounted)
            {
                GetComponent<SpriteRenderer>().sprite = wheelIcon;
            }
            else
            {
                GetComponent<SpriteRenderer>().sprite = bootIcon;
            }
        }
        public override void OnCursorEnter()
        {
            GetComponent<SpriteRenderer>().color = Color.gray;
        }
        public override void OnCursorExit(bool wasDragOff)
        {
            GetComponent<SpriteRenderer>().color = Color.white;
        }
        public override void OnCursorSelectEnd()
        {
            OverworldMovement movement = OverworldPlayerController.instance.GetComponent<OverworldMovement>();
            if (movement.vehicle)
            {
                movement.Dismount();
            }
            else
            {
                movement.MountVehicle();
            }
        }
    }
}
