/*
 * A sniper rifle that fires in two steps for the player. The first Shoot call enters sniper mode:
 * the camera switches to its sniper view, movement is locked and the laser is shown. Releasing
 * Confirm makes the second call, which leaves sniper mode and fires through the base Shoot, while
 * other shooters fire at once. If the player fails the frame check when the shot leaves, the
 * camera controller is frozen for 0.75 seconds before it is freed. CheckFor360 runs every frame.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SniperRifleWeapon : Weapon
    {
        private bool mouseDown;

        private Humanoid cachedShooter;

        private float lastFullRotationTime;

        private float lastHalfRotationTime;

        private bool cancelled;

        public bool Is360
        {
            get;set;
        }

        public override bool Shoot(Humanoid shooter)
        {
            if (shooter.shooterType == ShooterType.Player)
            {
                if (mouseDown)
                {
                    SetSniperModeEnabled(false);

                    mouseDown = false;
                    return base.Shoot(shooter);
                }
                SetSniperModeEnabled(true);
                mouseDown = true;
                cachedShooter = shooter;
                return false;
            }

            return base.Shoot(shooter);
        }

        private void SetSniperModeEnabled(bool enabled)
        {
            if (enabled)
            {
                SpacemarineCameraController.instance.SetSniperMode(true);
            }
            else
            {
                // A cancel frees the camera at once, even when the player is off screen.
                if (SpacemarineCameraController.instance.PointIsWithinFrame(Player.instance.transform.position, -1) || cancelled)
                {
                    FreeCameraAfterShot();
                }
                else
                {
                    SpacemarineCameraController.instance.enabled = false;
                    CustomCoroutine.WaitThenExecute(0.75f, FreeCameraAfterShot);
                }
            }
            Player.instance.Humanoid.MovementLocked = enabled;
            LaserSight laser = GetComponentInChildren<LaserSight>(true);
            laser.Renderer.enabled = enabled;
        }

        private void FreeCameraAfterShot()
        {
            SpacemarineCameraController.instance.enabled = true;
            // Still holding Confirm without AltClick keeps sniper mode and re-arms mouseDown, so
            // the next release fires again.
            if (!Input.GetButton("Confirm") || Input.GetButton("AltClick") || cancelled)
            {
                SpacemarineCameraController.instance.SetSniperMode(false);
            }
            else
            {
                mouseDown = true;
            }
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) return;

            base.Update();

            CheckFor360();

            if (mouseDown)
            {
                if (Input.GetButtonUp("Confirm"))
                {
                    Shoot(cachedShooter);
                }
                //RMB while holding LMB: Cancel zoom
                if (Input.GetButton("Confirm") && Input.GetButtonDown("AltClick") && mouseDown)
                {
                    // cancelled is raised only around this call, so both camera paths above treat
                    // the exit as a cancel.
                    cancelled = true;
                    SetSniperModeEnabled(false);
                    cancelled = false;
                    mouseDown = false;
                }
            }
        }

        private void CheckFor360()
        {
            float rotation = transform.rotation.eulerAngles.z;

            if (rotation > 160 && rotation < 200)
            {
                lastHalfRotationTime = Time.timeSinceLevelLoad;
            }

            if (rotation > 340 || rotation < 20)
            {
                lastFullRotationTime = Time.timeSinceLevelLoad;
            }

            // True when the weapon has pointed both near 180 degrees and near 0 degrees within the
            // last 0.75 seconds. Near 0 at 3.0 s and near 180 at 3.5 s gives true at 3.5 s, but
            // false by 3.8 s if neither band is reached again.
            Is360 = Time.timeSinceLevelLoad - lastFullRotationTime < 0.75f && Time.timeSinceLevelLoad - lastHalfRotationTime < 0.75f;
        }
    }
}
