/*
 * Mirrors a humanoid's running state onto the portrait's animator, and briefly shows the gunflare
 * sprite, tinted with the weapon's flare colour, whenever that humanoid fires. Subscribing to
 * WeaponFired waits until Start. SetHumanoidTarget swaps the subscription from the old target to
 * the new one, and ClearTarget removes it.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Just handles flash of gunflare when target fires a shot
    /// </summary>
    public class TransmissionPortrait : MonoBehaviour
    {
        [SerializeField] SpriteRenderer gunflare;

        Humanoid humanoid;
        /// <summary>
        /// A target set before Start is only stored. Start subscribes to it later, so the handler
        /// is never added twice.
        /// </summary>
        bool started;

        void Start()
        {
            started = true;
            if (humanoid != null)
            {
                humanoid.WeaponFired += OnShotFired;
            }
        }
        void Update()
        {
            if (InGameOptions.Paused)
                return;
            if (humanoid != null)
            {
                GetComponent<Animator>().SetBool("running", humanoid.Running);
            }
        }

        public void SetHumanoidTarget(Humanoid target)
        {
            if (started && humanoid != null)
            {
                humanoid.WeaponFired -= OnShotFired;
            }
            humanoid = target;
            if (started && humanoid != null)
            {
                humanoid.WeaponFired += OnShotFired;
            }
        }

        //Ensure we unsubscribe from events when deactivating
        public void ClearTarget()
        {
            if (humanoid != null)
            {
                humanoid.WeaponFired -= OnShotFired;
                humanoid = null;
            }
        }

        /// <summary>
        /// Shots are ignored while the portrait is inactive, because coroutines cannot start then.
        /// Restarting the flash means rapid shots keep it lit. Only the RGB channels take the
        /// weapon's colour, and the sprite keeps its current alpha.
        /// </summary>
        void OnShotFired(Weapon weapon)
        {
            if (gameObject.activeInHierarchy)
            {
                StopAllCoroutines();

                StartCoroutine(FlashGunflare());

                gunflare.color = new Color(weapon.flareColor.r, weapon.flareColor.g, weapon.flareColor.b, gunflare.color.a);
            }
        }

        IEnumerator FlashGunflare()
        {
            gunflare.enabled = true;
            yield return new WaitForSeconds(0.1f);
            gunflare.enabled = false;
        }
    }
}
