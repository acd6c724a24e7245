/*
 * Sets the two leg renderers to front or back poses, each with the foot up or down, from four
 * assignable sprites. Each pose method assigns one fixed pair. Jump also fires an Animator trigger
 * chosen by index, sets the both-feet-down pose and plays a positioned footstep.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class HumanoidLegs : MonoBehaviour
    {
        [Header("References")]
        public SpriteRenderer leftLeg;
        public SpriteRenderer rightLeg;

        [Header("Sprites")]
        public Sprite frontLegFootUp;
        public Sprite frontLegFootDown;
        public Sprite backLegFootUp;
        public Sprite backLegFootDown;

        public FootstepSounds footstepSound = FootstepSounds.Grass;

        public void Jump(int jumpIndex)
        {
            // The trigger name is built from the index. For example, jumpIndex 2 fires "Jump2".
            GetComponent<Animator>().SetTrigger("Jump" + jumpIndex);

            leftLeg.sprite = backLegFootDown;
            rightLeg.sprite = frontLegFootDown;
            OnFootstepKeyframe();
        }

        void OnFootstepKeyframe()
        {
            // The group name comes from the enum, so Grass plays from "Footsteps_Grass". The local
            // variable hides the field, which is why this.footstepSound is used.
            AudioSource footstepSound = AudioController.Instance.PlayRandomSound("Footsteps_" + this.footstepSound.ToString(), true, true);
            footstepSound.transform.position = transform.position;
            // This is fully 3D with linear rolloff, so the sound is at full volume within 10 units
            // and fades to silence at 20.
            footstepSound.spatialBlend = 1f;
            footstepSound.rolloffMode = AudioRolloffMode.Linear;
            footstepSound.minDistance = 10f;
            footstepSound.maxDistance = 20f;
            footstepSound.volume = 0.5f;
        }

        void BothLegsForward()
        {
            leftLeg.sprite = frontLegFootUp;
            rightLeg.sprite = frontLegFootUp;
        }

        void LeftLegForward1()
        {
            leftLeg.sprite = frontLegFootUp;
            rightLeg.sprite = backLegFootUp;
        }

        void LeftLegForward2()
        {
            leftLeg.sprite = frontLegFootDown;
            rightLeg.sprite = backLegFootDown;
        }

        void RightLegForward1()
        {
            leftLeg.sprite = backLegFootUp;
            rightLeg.sprite = frontLegFootUp;
        }

        void RightLegForward2()
        {
            leftLeg.sprite = backLegFootDown;
            rightLeg.sprite = frontLegFootDown;
        }
    }
}
