/*
 * Each unpaused frame, shows the reticle and locks jumping only while the cursor is over an
 * interactable that has a SWKModShootable component; a Confirm press then fires at it. Firing
 * calls the target's OnShoot. Only when that returns true does the player turn toward the target,
 * recoil and play the arm's shot effect.
 */
using FlashbackPlatformer;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SWKModReticle : MonoBehaviour
    {
        void Update()
        {
            // Do not update when the game is paused
            if (InGameOptions.Paused) return;

            bool showInteractable = false;
            SWKModShootable shootable = null;
            if (Cursor.instance.CurrentInteractable != null)
            {
                shootable = Cursor.instance.CurrentInteractable.GetComponent<SWKModShootable>();
                if (shootable != null)
                {
                    showInteractable = true;
                }
            }
            GetComponent<LerpAlpha>().intendedAlpha = showInteractable ? 1 : 0;
            GetComponent<LerpScale>().Scale = showInteractable ? Vector2.one : Vector2.zero;
            // Jumping stays locked as long as a target is under the cursor and is released on the
            // first frame with none.
            PlatformerController.instance.jumpLocked = showInteractable;
            if (showInteractable && Input.GetButtonDown("Confirm"))
            {
                FireWeaponAt(shootable);
            }
        }

        private void FireWeaponAt(SWKModShootable shootable)
        {
            if (shootable.OnShoot())
            {
                PlatformerController player = PlatformerController.instance;
                // A positive x scale is treated as facing right, so the player flips only when the
                // target is behind them. Recoil then reads the scale after any flip.
                if (player.transform.localScale.x > 0 && shootable.transform.position.x < player.transform.position.x)
                    player.SetFacing(Facing.Left);
                else if (player.transform.localScale.x < 0 && shootable.transform.position.x > player.transform.position.x)
                    player.SetFacing(Facing.Right);
                player.Recoil(player.transform.localScale.x > 0);
                // Sound and muzzle flares come from SurvivorArmRotationSolver.FireWeapon on the
                // player's child arm.
                player.GetComponentInChildren<SurvivorArmRotationSolver>().FireWeapon();
            }
        }
    }
}
