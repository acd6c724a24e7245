/*
 * A breakable target that turns -90 degrees each time a projectile hits it, with a 0.2 s cooldown.
 * It cycles Down, Left, Up and Right and jumps over any facing in skipFacings. The facing is saved
 * as an int, and on restore the rotator snaps to it. Update shows the laser sight only while the
 * rotator sits on a right angle and the generator is powered, and clears the sight's reflection
 * whenever it is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpinningGunbotTarget : ProjectileBreakable
    {
        [Header("Gunbot")]
        [SerializeField] Animator anim;
        [SerializeField] LerpRotation rotator;
		[SerializeField] GameObject laserSight;
		[SerializeField] Facing currentFacing;
		[SerializeField] List<Facing> skipFacings = new List<Facing>();

		float lastHitTime = 0f;
		const float HIT_COOLDOWN = 0.2f;

		public override void ApplyStateData(SceneState.SceneObjectState state)
        {
            currentFacing = (Facing)state.intVal;
            SnapToFacing(currentFacing);
        }

        protected override void SetStateData(SceneState.SceneObjectState state)
        {
            state.intVal = (int)currentFacing;
        }

        public override void OnProjectileHit(RayProjectile projectile)
        {
            if (Time.timeSinceLevelLoad - lastHitTime > HIT_COOLDOWN)
            {
                lastHitTime = Time.timeSinceLevelLoad;
                anim.SetTrigger("onhit");
                // Snapping first sets both the transform and the rotator's value to the current
                // facing, so each step is added to an exact angle even after rapid hits.
                SnapToFacing(currentFacing);
                // GetNextRotation also advances currentFacing as a side effect.
                rotator.LocalRotation += GetNextRotation();
            }
        }

		private void Update()
		{
            if (InGameOptions.Paused)
            {
                return;
            }

            // Round rotation to nearest 90.
            int currentRoundedRot = Mathf.RoundToInt(rotator.transform.localRotation.eulerAngles.z);
            
			// Get normalized rot.
			int normalizedRotation = CustomMath.modulo(currentRoundedRot, 90);

			// Set laser sight active/inactive.
			bool active = Mathf.Abs(normalizedRotation) < 1;
			// The rounded angle is an int, so this is true only when it is an exact multiple of
			// 90. Example: z 359.6 rounds to 360, which gives 0 and turns the sight on, while
			// 268.6 rounds to 269, which gives 89 and turns it off.
			laserSight.SetActive(active);

			// Cant use point if power is out.
			if (!DannyGenerator.instance.PoweredOn)
			{
				// Power overrides the angle check for the frame.
				laserSight.SetActive(false);
			}

            // Cleanup laser sight reflection.
			if (!laserSight.activeInHierarchy)
			{
                laserSight.GetComponent<ReflectableLaserSight>().CleanupReflection();
            }
		}

        void SnapToFacing(Facing facing)
        {
			// Down, and any facing not listed below, maps to 0 degrees.
			float targetRotation = 0;
            switch (facing)
            {
				case Facing.Up:
					targetRotation = 180;
					break;
				case Facing.Left:
					targetRotation = -90;
					break;
				case Facing.Right:
					targetRotation = 90;
					break;
			}

            rotator.transform.localRotation = Quaternion.Euler(0, 0, targetRotation);
			// Both the transform and the rotator's value are set, so the two agree on the snapped
			// angle.
			rotator.LocalRotation = targetRotation;
		}

        float GetNextRotation()
        {
            // Example: from Down with Left skipped, the loop moves on to Up and returns -180.
            float rotation = 90;

            var nextFacing = NextFacing(currentFacing);

            while (skipFacings.Contains(nextFacing))
            {
                nextFacing = NextFacing(nextFacing);
                rotation += 90;
            }
            currentFacing = nextFacing;

            return -rotation;
        }

        Facing NextFacing(Facing current)
        {
            switch (current)
            {
                case Facing.Down:
                    return Facing.Left;
                case Facing.Left:
                    return Facing.Up;
                case Facing.Up:
                    return Facing.Right;
                case Facing.Right:
                    return Facing.Down;
            }

            // Fallback for facings outside the four-step cycle.
            return Facing.Down;
        }
	}
}
