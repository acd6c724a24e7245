/*
 * Plays gunfire when the final flashback map opens. After 25 seconds it fades out an obscuring box
 * and large debris, and starts building up rain, wind and a low-pass-filtered track. Until then,
 * each Confirm press spawns a ring effect and pushes debris away from the cursor. When the player
 * enters this object's trigger, every coroutine here is stopped. A timed transition then disables
 * node selection and map effects, fades to white, drains the weather and loads scene1.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using System.Collections.Generic;
    using DigitalRuby.RainMaker;
    using UnityEngine;

    public class FinalMapScene : MonoBehaviour
    {
        [SerializeField]
        private List<RainScript2D> weatherObjects = default;

        [SerializeField]
        private LerpVolume trippyAudio = default;

        [SerializeField]
        private LerpAlpha backBox = default;

        [SerializeField]
        private List<LerpAlpha> largeDebris = default;

        [SerializeField]
        private List<Rigidbody2D> debrisRigidbodies = default;

        [SerializeField]
        private FinalMapEffects mapEffects = default;

        private const string PREFAB_NAME = "Prefabs/UI/CursorRingAnim";

        /// <summary>
        /// This becomes true only when the intro reveal finishes, and from then on Confirm presses
        /// no longer spawn the ring or push debris.
        /// </summary>
        private bool fadedToMap;

        private void Start()
        {
            StartCoroutine(SceneStart());
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            if (Input.GetButtonDown("Confirm") && !fadedToMap)
            {
                var cursorClickEffect = Instantiate(Resources.Load<GameObject>(PREFAB_NAME));
                cursorClickEffect.transform.position = global::Cursor.instance.visibleCursor.transform.position;
                Destroy(cursorClickEffect, 5f);
                AudioController.Instance.PlaySoundAtLimitedFrequency("Hex_Pulse", 0.1f, .5f + (Random.value * 1f), .5f);

                foreach (var rigidbody in debrisRigidbodies)
                {
                    // Each body is pushed away from the click point with a fixed force of 20,
                    // because the direction is normalized, so distance does not change the
                    // strength.
                    Vector2 direction = rigidbody.transform.position - cursorClickEffect.transform.position;

                    rigidbody.AddForce(direction.normalized * 20f);
                }
            }
        }

        private IEnumerator SceneStart()
        {
            AudioController.Instance.PlaySound("gunfire");

            // If the trigger fires before this wait ends, StopAllCoroutines cancels it and the
            // reveal below never runs.
            yield return new WaitForSeconds(25f);

            StartCoroutine(FadeInAudio());

            foreach (var debris in largeDebris)
            {
                debris.intendedAlpha = 0f;
            }

            backBox.intendedAlpha = 0f;
            // The collider is switched off along with the fade, so the box stops taking part in 2D
            // physics and trigger events.
            backBox.GetComponent<BoxCollider2D>().enabled = false;

            fadedToMap = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.GetComponent<PlayerMapMovement>())
            {
                // This stops SceneStart and FadeInAudio, so the weather build-up cannot work
                // against the fade-out that the transition starts.
                StopAllCoroutines();
                StartCoroutine(DoTransition());
            }
        }

        private IEnumerator DoTransition()
        {
            // Node selection stays off for the rest of the scene, because nothing here turns it
            // back on.
            MapController.instance.nodeSelectionEnabled = false;

            yield return new WaitForSeconds(2f);

            // Disabling FinalMapEffects stops its per-frame SetZoom calls, which would otherwise
            // override this zoom.
            mapEffects.enabled = false;
            MapCameraController.instance.SetZoom(4f, 0.1f);

            yield return new WaitForSeconds(2f);
            MapCameraController.instance.Effects.FadeOut(Color.white, 0.01f);

            // This loop has no exit and runs until the scene changes, and the 8-second wait below
            // gives it time to lower rain and wind.
            StartCoroutine(FadeOutWeather());
            trippyAudio.Volume = 0f;

            yield return new WaitForSeconds(8f);

            // The flag is set through the type rather than this object, so its value survives this
            // scene being replaced.
            FlashbackManager.returningFromFlashback = true;
            SceneLoader.StartAsyncLoad("scene1");
            SceneLoader.CompleteAsyncLoad();
        }

        private IEnumerator FadeInAudio()
        {
            while (true)
            {
                // This expects at least two weather objects. The first one's rain rises at 0.3 per
                // second until it reaches 0.7, which takes about 2.3 seconds from zero, and the
                // second one's wind rises at 1.5 per second to 0.5.
                if (weatherObjects[0].RainIntensity < 0.7f)
                {
                    weatherObjects[0].RainIntensity += Time.deltaTime * 0.3f;
                }

                if (weatherObjects[1].WindSoundVolumeModifier < 0.5f)
                {
                    weatherObjects[1].WindSoundVolumeModifier += Time.deltaTime * 1.5f;
                }

                // The cutoff rises by 12 per second with no cap, letting more high frequencies
                // through for as long as this coroutine runs.
                trippyAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency += Time.deltaTime * 12f;

                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator FadeOutWeather()
        {
            // Rain drops by 1 and wind by 2 per second on every weather object, with no floor.
            while (true)
            {
                foreach (var weatherObject in weatherObjects)
                {
                    weatherObject.RainIntensity -= Time.deltaTime;
                    weatherObject.WindSoundVolumeModifier -= Time.deltaTime * 2f;
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
