/*
 * Turns button input into a four-way movement direction for the player's OverworldMovement and
 * keeps the saved overworld position current. Awake publishes the static instance through which
 * other scripts reach the player. Start can restore the saved position and facing, plays the
 * teleport-in arrival, and snaps the camera. Update computes moveDir from input, dialogue and
 * movementEnabled; FixedUpdate applies it and, when loadSavedPosition is set, writes the position
 * back to the save file.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SaveLoad;

namespace FlashbackSorceress
{
    [RequireComponent (typeof(OverworldMovement))]
    public class OverworldPlayerController : MonoBehaviour 
    {
        /// <summary>
        /// Assigned in Awake; an instance that awakes later replaces it.
        /// </summary>
        public static OverworldPlayerController instance;

        public bool movementEnabled;
        public bool loadSavedPosition;
        [SerializeField] Vector2 initialFacing;

        /// <summary>
        /// Written only in Update and applied in FixedUpdate; it is protected so subclasses can use
        /// it.
        /// </summary>
        protected Vector2 moveDir = new Vector2();

        OverworldMovement movement;

        protected virtual void Awake() 
        {
            instance = this;
            movement = GetComponent<OverworldMovement>();
        }

        protected virtual void Start() 
        {
            // update transform
            if (loadSavedPosition)
            {
                var saveData = SaveManager.saveFile.sorceressData.OverworldPosition;
                transform.position = saveData.position;
            }

            // teleported in from another scene
            if (OverworldTeleporter.teleportedFromLastScene)
            {
                // A tiny vector sets the facing animation while barely moving the body, and the
                // next FixedUpdate replaces the velocity.
                movement.Move(Vector2.down * 0.1f); // animate downwards when teleporting in
                GetComponentInChildren<Animator>().SetTrigger("teleport in");
                AudioController.Instance.PlaySound("Teleporter_Use");
                // Cleared so a later scene load without a teleport doesn't replay the arrival.
                OverworldTeleporter.teleportedFromLastScene = false;
            }
            else
            {
                // initial facing
                movement.Move(initialFacing * 0.1f);
            }

            // saved position on sorceress
            if (loadSavedPosition)
            {
                // Runs after the initial facing, so the saved facing wins.
                var saveData = SaveManager.saveFile.sorceressData.OverworldPosition;
                movement.Move(saveData.facing * 0.1f);
            }

            // snap camera
            if (OverworldCameraController.instance != null)
            {
                OverworldCameraController.instance.SnapToNextVolume();
            }
        }

        /// <summary>
        /// Lying down disables the eyes component and movement. Standing up leaves movementEnabled
        /// false, so it must be re-enabled separately.
        /// </summary>
        public void SetLayingDown(bool down)
        {
            var eyes = GetComponentInChildren<CharacterEyes>();
            if (down)
            {
                eyes.enabled = false;
                eyes.SetBlinking(true);
                movementEnabled = false;
                GetComponentInChildren<Animator>().Play("laying", 0);
                GetComponentInChildren<Animator>().SetBool("laying", true);
            }
            else
            {
                eyes.enabled = true;
                eyes.SetBlinking(false);
                GetComponentInChildren<Animator>().SetBool("laying", false);
            }
        }

        /// <summary>
        /// Subclasses can override this to halt the player under other conditions.
        /// </summary>
        protected virtual bool PauseForDialogue()
        {
            return DialogueHandler.instance.interactionOccurring;
        }

        /// <summary>
        /// Physics applies the direction here; the position is saved on every fixed step.
        /// </summary>
        void FixedUpdate() 
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            movement.Move(moveDir);

            // record for savedata
            if (loadSavedPosition)
            {
                var saveData = SaveManager.saveFile.sorceressData;
                saveData.OverworldPosition.position = this.transform.position;
            }
        }

        void Update() 
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            var tempMoveDir = moveDir;

            // Player movement
            if (Input.GetButtonUp("MoveLeft") || Input.GetButtonUp("MoveRight") || Input.GetButtonUp("MoveDown") || Input.GetButtonUp("EnterDoor"))
            {
                if (Input.GetButton("MoveLeft"))
                {
                    tempMoveDir = new Vector2(-1, 0);
                }
                if (Input.GetButton("MoveRight"))
                {
                    tempMoveDir = new Vector2(1, 0);
                }
                if (Input.GetButton("MoveDown"))
                {
                    tempMoveDir = new Vector2(0, -1);
                }
                if (Input.GetButton("EnterDoor"))
                {
                    tempMoveDir = new Vector2(0, 1);
                }
            }
            // A fresh press overrides the fallback, with the same last-wins order for presses in
            // one frame.
            if (Input.GetButtonDown("MoveLeft"))
            {
                tempMoveDir = new Vector2(-1, 0);
            }
            if (Input.GetButtonDown("MoveRight"))
            {
                tempMoveDir = new Vector2(1, 0);
            }
            if (Input.GetButtonDown("MoveDown"))
            {
                tempMoveDir = new Vector2(0, -1);
            }
            if (Input.GetButtonDown("EnterDoor"))
            {
                tempMoveDir = new Vector2(0, 1);
            }

            // Stops the player when no direction button is held, or while a dialogue is running.
            if ((!Input.GetButton("MoveLeft") && !Input.GetButton("MoveRight") && !Input.GetButton("MoveDown") && !Input.GetButton("EnterDoor")) || PauseForDialogue())
            {
                // stop
                tempMoveDir = Vector2.zero;
            }

            if (!movementEnabled)
            {
                tempMoveDir = Vector2.zero;
            }


            // vehicle turn sound
            if (movement.vehicle && moveDir != tempMoveDir)
            {
                movement.OnVehicleTurned();
            }

            moveDir = tempMoveDir;
        }

        /// <summary>
        /// Stops the body and disables this component, so Update and FixedUpdate no longer run and
        /// input is ignored until enabled is set again.
        /// </summary>
        public void LockMovement()
        {
            movement.Move(Vector2.zero);
            enabled = false;
        }
    }
}
