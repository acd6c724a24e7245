/*
 * A two-stage sword. The first Shoot call starts charging: it locks the player's movement, zooms
 * the camera in by 0.25 and raises the PrepareStrike animation flag. The second call releases the
 * hold and triggers the player's sword dash. While charging, Update times how long Confirm is
 * held; letting go after more than 0.15 seconds strikes, and letting go sooner only cancels the
 * hold.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class PowerSwordWeapon : Weapon
    {
        [Header("PowerSword")]
        [SerializeField]
        private GameObject swordSliceEffect;

        private bool mouseDown;

        private float holdTimer;

        private const float HOLD_TIME = 0.15f;

        public float ChargeProgress
        {
            // Capped at 1, so 0.075 seconds of holding reads as 0.5 and anything past 0.15 seconds
            // reads as 1.
            get { return Mathf.Min(1, holdTimer / HOLD_TIME); }
        }

        public override bool Shoot(Humanoid shooter)
        {
            if (mouseDown)
            {
                mouseDown = false;
                Strike();
                return true;
            }
            else
            {
                mouseDown = true;
                SetHoldingSword(true);
            }
            return false;
        }

        public void SpawnSwordEffect(Vector2 position)
        {
            GameObject obj = Instantiate(swordSliceEffect);
            obj.transform.position = position;
            obj.transform.localRotation = Quaternion.Euler(0, 0, CustomRandom.RandomBetween(0, 360));
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) return;

            base.Update();

            if (mouseDown)
            {
                holdTimer += Time.deltaTime;

                if (Input.GetButtonUp("Confirm"))
                {
                    if (holdTimer > HOLD_TIME)
                    {
                        // mouseDown is still true here, so this call takes the strike branch; that
                        // branch does not use the shooter argument.
                        Shoot(null);
                    }
                    else
                    {
                        SetHoldingSword(false);
                    }
                    mouseDown = false;
                    holdTimer = 0;
                }
            }
        }

        private void Strike()
        {
            SetHoldingSword(false);
            Player.instance.DoSwordDash();
        }

        private void SetHoldingSword(bool holding)
        {
            Player.instance.Humanoid.MovementLocked = holding;
            SpacemarineCameraController.instance.SetAdditiveZoom(holding ? 0.25f : 0);

            GetComponent<Animator>().SetBool("PrepareStrike", holding);
        }
    }
}
