/*
 * A volume that lets the player leave through the final door once. Entering and leaving the volume
 * toggles the enter hint and the inDoorFrame flag. While inside and unpaused, pressing EnterDoor
 * plays the open animation, schedules the close one second later, hides the hint, disables this
 * component, and tells the scene controller.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineFinalDoor : CharacterCollisionVolume
    {
        [SerializeField] SpacemarineFinalScene sceneController;
        
        protected override void OnCharacterCollision(Character character)
        {
            ControlsHintManager.instance.ShowEnterDoor(true);
            // Set by the volume callbacks and read each frame by Update.
            inDoorFrame = true; 
        }
        
        protected override void OnCharacterExit(Character character)
        {
            ControlsHintManager.instance.ShowEnterDoor(false);
            inDoorFrame = false; 
        }

        bool inDoorFrame;

        void Update()
        {
            if(InGameOptions.Paused)
            {
                return;
            }
            if(inDoorFrame)
            {
                ControlsHintManager.instance.ShowEnterDoorEnabled(true);
                if (Input.GetButtonDown("EnterDoor"))
                {
                    // Dont close door instantly so it doesnt hit Irving
                    CustomCoroutine.WaitThenExecute(1f, CloseDoor, false);

                    AudioController.Instance.PlaySound("MetalDoor_Open");
                    GetComponentInChildren<Animation>().Play("door_open");
                    ControlsHintManager.instance.ShowEnterDoor(false);
                    // Disabling the component stops Update, so the door can be used only once.
                    enabled = false;

                    // Hands control to the final scene, which hides the marine and ends the
                    // flashback.
                    sceneController.OnDoorEntered();
                }
            }
        }

        private void CloseDoor()
        {
            AudioController.Instance.PlaySound("MetalDoor_Close");
            GetComponentInChildren<Animation>().Play("door_close");
        }
    }
}
