/*
 * Extends MultiDirectionalAnim to handle riding a vehicle, fishing and footstep sounds. Awake
 * captures the parent BoxCollider2D's size and offset. Whenever the vehicle state or the active
 * direction animator changes, animator layer 1's weight is set from the vehicle state, and the
 * collider is resized for side or other facing on a vehicle, or restored when off it. Fishing
 * switches to the side animator and shows the rod. Footstep keyframes play a random surface sound
 * unless footsteps are silenced, the character is on a vehicle or it is outside the camera frame.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldCharacterAnim : MultiDirectionalAnim
    {
        private bool onVehicle = false;

        /// <summary>
        /// Captured once in Awake and restored whenever the character is not on a vehicle; with no
        /// collider found, these are never used.
        /// </summary>
        private Vector2 originalColliderSize;
        private Vector2 originalColliderOffset;

        [Header("Fishing")]
        [SerializeField] private Animator fishingRod = null;


        [Header("Footsteps Audio")]
        [SerializeField] private bool silenceFootsteps = false;
        /// <summary>
        /// When true, footsteps play only while the character's position is inside the camera
        /// frame.
        /// </summary>
        [SerializeField] private bool footstepsInFrame = true;
        [SerializeField] private FootstepSounds footstepSound = FootstepSounds.Grass;

        /// <summary>
        /// Write-only; it has no effect until there is an active animator.
        /// </summary>
        public float Speed
        {
            set
            {
                if (this.activeAnim != null)
                {
                    this.activeAnim.speed = value;
                }
            }
        }

        private void Awake()
        {
            var collider = this.GetComponentInParent<BoxCollider2D>();
            if (collider != null)
            {
                this.originalColliderSize = collider.size;
                this.originalColliderOffset = collider.offset;
            }
        }

        public void SetOnVehicle(bool onVehicle)
        {
            this.onVehicle = onVehicle;
            // Refreshes the layer and collider for the current animator right away, rather than
            // waiting for the next direction change.
            SetAnimLayer(this.activeAnim);
            SetVehicleCollision(this.activeAnim == this.sideAnim);
        }

        public void SetFishing(bool fishing)
        {
            // Without a fishing rod assigned, both fishing methods do nothing.
            if (this.fishingRod != null)
            {
                if (fishing)
                {
                    // Starting to fish switches to the side animator; stopping leaves whichever
                    // animator is active.
                    SetAnimActive(this.sideAnim);
                }

                this.sideAnim.SetBool("fishing", fishing);
                this.fishingRod.gameObject.SetActive(fishing);
            }
        }

        public void SetHookBitten(bool bitten)
        {
            if (this.fishingRod != null)
            {
                this.fishingRod.SetBool("bitten", bitten);
            }
        }

        public void SetFootstepSound(FootstepSounds newSound)
        {
            this.footstepSound = newSound;
        }

        protected override void OnAnimSetActive(Animator anim)
        {
            base.OnAnimSetActive(anim);
            SetAnimLayer(anim);
            SetVehicleCollision(this.activeAnim == this.sideAnim);
        }

        private void SetAnimLayer(Animator anim)
        {
            // Layer 1 is weighted fully on a vehicle and zero otherwise; animators with a single
            // layer are skipped.
            if (anim.layerCount > 1)
            {
                anim.SetLayerWeight(1, this.onVehicle ? 1.0f : 0.0f);
            }
        }

        private void SetVehicleCollision(bool side)
        {
			var collider = this.GetComponentInParent<BoxCollider2D>();
            if (collider != null)
            {
                if (this.onVehicle)
                {
                    // On a vehicle, side facing uses a wide 0.85 by 0.35 box with the original
                    // offset, and other facings use 0.35 by 0.55 raised 0.25.
                    collider.size = side ? new Vector2(0.85f, 0.35f) : new Vector2(0.35f, 0.55f);
                    collider.offset = side ? this.originalColliderOffset : new Vector2(0, 0.25f);
                }
                else
                {
                    collider.size = this.originalColliderSize;
                    collider.offset = this.originalColliderOffset;
                }
            }
        }

        private void OnFootstepKeyframe()
        {
            if (!silenceFootsteps &&
                !onVehicle &&
                (!footstepsInFrame || (OverworldCameraController.instance && OverworldCameraController.instance.PointIsWithinFrame(this.transform.position))))
            {
                // The sound group name comes from the enum member, for example "Footsteps_Grass"
                // for Grass.
                var player = AudioController.Instance.PlayRandomSound("Footsteps_" + footstepSound.ToString(), true);
                player.volume = 0.25f;
            }
        }
    }
}
