/*
 * Seals a door the first time an enemy humanoid enters. The door closes, and if a death volume is
 * assigned, poison gas fades in after the door has had time to shut, followed by the death volume
 * being enabled. Only the sealed flag is saved through scene state. Restoring it sets the door and
 * gas visibility directly and stops any fade in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class DoorSealVolume : SpacemarineCollisionVolume
    {
        #region Serialized Fields
        [SerializeField] private List<Renderer> poisonGas;
        [SerializeField] private UnityEngine.GameObject deathVolume;
        [SerializeField] private SlidingClosingDoor door;
        [SerializeField] private float closeDoorSpeed;
        #endregion

        /// <summary>
        /// reached marks that the seal was triggered, and closed marks that it is sealed and is the
        /// flag that gets saved. Between the trigger and the gas starting, reached is true but
        /// closed is false, so a save taken then stores the door as open.
        /// </summary>
        private bool reached, closed;

        public override void ApplyStateData(SceneState.SceneObjectState state)
        {
            // Both flags come from the saved bool, so a restored sealed door cannot be triggered
            // again.
            closed = reached = state.boolVal;
            door.SetOpen(!closed);
            StopAllCoroutines();

            if (deathVolume != null)
            {
                foreach (var r in poisonGas)
                {
                    r.gameObject.SetActive(closed);
                }
                // After a restore, the death volume stays off even when the gas is shown.
                deathVolume.SetActive(false);
            }
        }

        protected override void SetStateData(SceneState.SceneObjectState state)
        {
            state.boolVal = closed;
        }

        protected override void OnCollision(Humanoid other)
        {
            // Only humanoids with ShooterType.Enemy trigger the seal.
            if (!reached && other.shooterType == ShooterType.Enemy)
            {
                reached = true;
                door.Close(closeDoorSpeed);
                
                if (deathVolume != null)
                {
                    StartCoroutine(FadeGasIn());
                }
                else
                    reached = closed = true;
            }
        }

        IEnumerator FadeGasIn()
        {
            // The wait shrinks as the door speeds up. For example, closeDoorSpeed 2 gives a wait
            // of 0.55 s.
            yield return new WaitForSeconds(1.1f / closeDoorSpeed);

            closed = true;
            AudioController.Instance.PlaySound("Vurm_ToxicGas");

            var alpha = 0f;
            // Alpha rises by deltaTime, so the gas reaches full strength in about one second. Its
            // tint alpha tops out at 0.06.
            var maxAlpha = 0.06f;
            foreach (var r in poisonGas)
            {
                r.gameObject.SetActive(true);
            }
            
            while (alpha < 1)
            {
                alpha += Time.deltaTime;
                foreach (var r in poisonGas)
                {
                    // Renderer.material gives each renderer its own material copy, so the tint
                    // change affects only these renderers.
                    var col = r.material.GetColor("_TintColor");
                    col = new Color(col.r, col.g, col.b, alpha * maxAlpha);
                    r.material.SetColor("_TintColor", col);
                }

                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(0.5f);
            // The gas only becomes deadly half a second after it is fully visible.
            deathVolume.SetActive(true);
        }
    }
}
