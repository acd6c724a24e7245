/*
 * A turret seat that captures the first humanoid to touch it. The occupant's weapon is holstered,
 * the turret weapon equipped and movement frozen. Its position is pinned to the turret every
 * unpaused frame, while a dial follows how far its torso has turned since entry. A player leaves
 * by holding one movement direction for over 0.75 s, and PlayerExitProgress reports that hold as a
 * fraction. Other occupants leave only when ExitTurret is called.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class TurretVolume : SpacemarineCollisionVolume
    {
        public float PlayerExitProgress
        {
            get
            {
                // Example: 0.3 s of steady holding gives 0.4; the value drops to 0 whenever the
                // hold breaks.
                return exitTurretTimer / EXIT_TURRET_TIME;
            }
        }

        [HideInInspector]
        public Humanoid occupyingHumanoid;

        [SerializeField]
        private TurretWeapon weapon;

        [SerializeField]
        private List<SpriteRenderer> arrowSprites;

        [SerializeField]
        private Transform rotatingDial;

        private bool canExit = true;
        /// <summary>
        /// Write-only. While false, HandlePlayerExitControls returns at once, so the exit timer
        /// neither grows nor resets.
        /// </summary>
        public bool CanExit
        {
            set
            {
                canExit = value;
            }
        }

        private float originalTorsoRotation;

        private const float EXIT_TURRET_TIME = 0.75f;

        private float exitTurretTimer;
        private Facing heldDirection;

        private bool waitForButtonUp = false;

        protected override void OnCollision(Humanoid other)
        {
            EnterTurret(other);
        }

        private void EnterTurret(Humanoid other)
        {
            // A second humanoid entering while the seat is occupied is ignored. The occupant is
            // tracked here, not through the base occupants list.
            if (occupyingHumanoid == null)
            {
                occupyingHumanoid = other;

                // When the weapon in hand is also the holstered one, the holstered slot is cleared
                // before holstering.
                if (other.EquippedWeapon != null && other.EquippedWeapon == other.HolsteredWeapon)
                {
                    other.HolsteredWeapon = null;
                }

                other.HolsterWeapon();
                other.EquippedWeapon = weapon;
                weapon.Equip();
                other.FreezeMovement();
                other.transform.position = transform.position;
                // Stored so the dial reads zero at entry and then shows the turn relative to it.
                originalTorsoRotation = other.TorsoRotation.eulerAngles.z;
                SetArrowsActive(true);

                waitForButtonUp = false;

                // A player who walks in holding a movement button must release one first, so that
                // press can't count toward leaving.
                if (other.shooterType == ShooterType.Player && AnyMoveButtonHeld())
                {
                    waitForButtonUp = true;
                }
            }
        }

        public void ExitTurret()
        {
            if (occupyingHumanoid != null)
            {
                occupyingHumanoid.UnFreezeMovement();
                occupyingHumanoid.EquippedWeapon = null;
                occupyingHumanoid.UnHolsterWeapon();
                occupyingHumanoid = null;
                SetArrowsActive(false);
            }
        }

        private void SetArrowsActive(bool active)
        {
            foreach (var arrow in arrowSprites)
            {
                arrow.enabled = active;
            }
        }

        private bool AnyMoveButtonHeld()
        {
            if (Input.GetButton("EnterDoor"))
            {
                return true;
            }

            if (Input.GetButton("MoveDown"))
            {
                return true;
            }

            if (Input.GetButton("MoveLeft"))
            {
                return true;
            }

            if (Input.GetButton("MoveRight"))
            {
                return true;
            }

            return false;
        }

        private bool AnyMoveButtonUp()
        {
            if (Input.GetButtonUp("EnterDoor"))
            {
                return true;
            }

            if (Input.GetButtonUp("MoveDown"))
            {
                return true;
            }

            if (Input.GetButtonUp("MoveLeft"))
            {
                return true;
            }

            if (Input.GetButtonUp("MoveRight"))
            {
                return true;
            }

            return false;
        }

        private void HandlePlayerExitControls()
        {
            if (!canExit)
            {
                return;
            }

            if (waitForButtonUp)
            {
                if (AnyMoveButtonUp())
                {
                    waitForButtonUp = false;
                }
                else
                {
                    return;
                }
            }

            bool buttonHeld = false;
            Facing buttonFacing = Facing.Down;
            // Later checks overwrite earlier ones. With several buttons held, the priority is
            // right, then left, then down, then EnterDoor as up.
            if (Input.GetButton("EnterDoor"))
            {
                buttonHeld = true;
                buttonFacing = Facing.Up;
            }

            if (Input.GetButton("MoveDown"))
            {
                buttonHeld = true;
                buttonFacing = Facing.Down;
            }

            if (Input.GetButton("MoveLeft"))
            {
                buttonHeld = true;
                buttonFacing = Facing.Left;
            }

            if (Input.GetButton("MoveRight"))
            {
                buttonHeld = true;
                buttonFacing = Facing.Right;
            }

            if (buttonHeld)
            {
                // Time accumulates only while the same direction is held on consecutive frames. At
                // 60 fps, about 46 frames of holding exceed 0.75 s.
                if (buttonFacing == heldDirection)
                {
                    exitTurretTimer += Time.deltaTime;

                    if (exitTurretTimer > EXIT_TURRET_TIME)
                    {
                        exitTurretTimer = 0.0f;
                        ExitTurret();
                    }
                }
                else
                {
                    // Switching direction restarts the count; heldDirection is updated below so
                    // the next frame can continue it.
                    exitTurretTimer = 0.0f;
                }

                heldDirection = buttonFacing;
            }
            else
            {
                exitTurretTimer = 0.0f;
            }
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            if (occupyingHumanoid != null)
            {
                // Repinning every frame holds the occupant in place even if something else moves
                // it.
                occupyingHumanoid.transform.position = transform.position;
                // Example: entered at 90° and now aimed at 135°, the dial rotates to 45°.
                rotatingDial.rotation = Quaternion.Euler(0.0f, 0.0f, occupyingHumanoid.TorsoRotation.eulerAngles.z - originalTorsoRotation);

                if (occupyingHumanoid.shooterType == ShooterType.Player)
                {
                    HandlePlayerExitControls();
                }
            }
        }
    }
}
