/*
 * Converts the hero between full-size and pixel form at a gate. A collision from the full-size
 * hero, or a call to OnPixelCollision from the pixel side, starts GateSequence. The sequence
 * places both bodies at the gate, hides the form that is leaving, switches the manager's pixel
 * mode and shows a localized status, then after two seconds activates the other form. Converting
 * exposes the running sequence, so a sliding gate can freeze itself mid-conversion. SetPixelMode
 * and SetCollisionEnabled only drive the gate's animation, sound, text and colliders.
 */
using FlashbackSorceress;
using System.Collections;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class PixelGateVolume : SpacemarineCollisionVolume
    {
        [SerializeField] private bool pixelEnterLeft;
        [SerializeField] private Collider2D pixelCollider;
        [SerializeField] private Animator gateAnim;
        [SerializeField] private TMPro.TextMeshPro text;

        private bool converting;

        public bool Converting => converting;
        public Collider2D PixelCollider => pixelCollider;

        protected override void OnCollision(Humanoid other)
        {
            // Only the player's own humanoid starts a conversion; other humanoids touching the
            // volume are ignored.
            if (other == Player.instance.Humanoid)
            {
                StartCoroutine(GateSequence(false));
            }
        }

        public void OnPixelCollision()
        {
            StartCoroutine(GateSequence(true));
        }

        public void SetPixelMode(bool pixelMode)
        {
            //awake gate doesn't play audio
            var gateAnimMethods = gateAnim.GetComponent<AnimMethods>();
            // Audio stays muted for any call in the first second after level load, so the initial
            // state setup is silent.
            gateAnimMethods.AudioMuted = Time.timeSinceLevelLoad < 1f;

            if (pixelMode)
            {
                // The triggers are mirrored: with pixelEnterLeft true, pixel mode plays "enter
                // right" and full-size mode plays "enter left".
                gateAnim.SetTrigger(pixelEnterLeft ? "enter right" : "enter left");

                if (Time.timeSinceLevelLoad > 0.5f) //don't play if load scene audio triggers gate making sound
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("compressor_compress", 0.25f);
                }
            }
            else
            {
                gateAnim.SetTrigger(pixelEnterLeft ? "enter left" : "enter right");

                if (Time.timeSinceLevelLoad > 0.5f) //don't play if load scene audio triggers gate making sound
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("compressor_decompress", 0.25f);
                }
            }

            text.text = string.Empty;
        }

        public void SetCollisionEnabled(bool collisionEnabled)
        {
            // Acts only on a real change, so the sliding gate's calls every frame don't retrigger
            // the animator or clear the text.
            if (pixelCollider.enabled != collisionEnabled)
            {
                gateAnim.SetBool("disabled", !collisionEnabled);
                // The pixel-side collider and this object's BoxCollider2D are always switched
                // together.
                pixelCollider.enabled = GetComponent<BoxCollider2D>().enabled = collisionEnabled;
                text.text = string.Empty;
            }
        }

        private IEnumerator GateSequence(bool fromPixel)
        {
            converting = true;

            var regularSpacemarine = Player.instance;
            var pixelSpacemarine = OverworldPlayerController.instance as SpacemarineOverworldController;

            // Both forms are moved before either is hidden or shown: full-size to the pixel
            // collider, pixel form one unit below the gate.
            regularSpacemarine.transform.position = pixelCollider.transform.position;
            pixelSpacemarine.transform.position = transform.position + Vector3.down * 1;

            if (fromPixel)
            {
                SetPixelSpacemarineActive(false);
                SpacemarineRPGManager.instance.SetPixelMode(false);
                text.text = Localization.LocalizeText("Decompressing", false);
            }
            else
            {
                SetRegularSpacemarineActive(false);
                SpacemarineRPGManager.instance.SetPixelMode(true);
                text.text = Localization.LocalizeText("Compressing", false);
            }

            var livingPlayer = Player.instance;

            yield return new WaitForSeconds(2f);

            // If the player died or was destroyed during the two-second wait, pixel mode is
            // switched off and neither form is reactivated, but converting is still cleared.
            if (livingPlayer == null || livingPlayer.Hittable.IsDead)
            {
                SpacemarineRPGManager.instance.SetPixelMode(false);
                converting = false;
                yield break;
            }

            if (fromPixel)
            {
                SetRegularSpacemarineActive(true);
                // Runs only on the pixel-to-full path, after the full-size player is active again.
                SpacemarineRPGManager.instance.MatchStatsToRPGAndReset();
            }
            else
            {
                SetPixelSpacemarineActive(true);
            }

            converting = false;
        }

        private void SetRegularSpacemarineActive(bool active)
        {
            var regularSpacemarine = Player.instance;
            regularSpacemarine.gameObject.SetActive(active);
        }

        private void SetPixelSpacemarineActive(bool active)
        {
            var pixelSpacemarine = OverworldPlayerController.instance as SpacemarineOverworldController;
            pixelSpacemarine.gameObject.SetActive(active);
            if (active)
            {
                // The newly shown pixel form takes its move direction from whichever buttons are
                // already held.
                pixelSpacemarine.ContinueInInputDirection();
            }
        }

        private bool MovingThroughGate(bool isPixel)
        {
            var regularSpacemarine = Player.instance;
            var pixelSpacemarine = OverworldPlayerController.instance as SpacemarineOverworldController;

            if (isPixel)
            {
                return pixelSpacemarine.GetComponent<Rigidbody2D>().velocity.x < 0;
            }
            else
            {
                return regularSpacemarine.GetComponent<Rigidbody2D>().velocity.x > 0;
            }
        }
    }
}
