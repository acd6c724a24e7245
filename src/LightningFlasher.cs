/*
 * Flashes lightning at random intervals. Each flash shows a random lightning sprite and tints up
 * to two 2D lights to flashColor for a short time. It then restores the first light's starting
 * color, with a chance of chained repeat strikes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class LightningFlasher : MonoBehaviour
{
    [SerializeField]
    private Light2D light;
    [SerializeField]
    private Light2D light2;
    [SerializeField]
    private Color flashColor;
    [SerializeField]
    private SpriteRenderer lightning;
    [SerializeField]
    private List<Sprite> lightningSprites;
    [SerializeField]
    private float startDelay;

    private Color initialLightColor;

    private const float FLASH_LENGTH = 0.25f;
    private const float FLASH_FREQUENCY = 3;
    private const float FLASH_FREQUENCY_RANGE = 2;
    private const int DOUBLESTRIKE_CHANCE = 3;
    private float flashTimer;

    public bool Paused { get; set; }

    private void Start()
    {
        if (light != null)
            initialLightColor = light.LightColor;

        // The timer starts negative, so the first flash comes after startDelay seconds.
        flashTimer -= startDelay;
    }

    private void OnDisable()
    {
        // Resets anything a cut-off flash may have left on; light2 also takes light's starting
        // color.
        lightning.gameObject.SetActive(false);
        if (light) light.LightColor = initialLightColor;
        if (light2) light2.LightColor = initialLightColor;
    }

    private void Update()
    {
        if (InGameOptions.Paused)
            return;

        // Paused only stops new flashes; a flash already running still finishes.
        if (!Paused)
        {
            flashTimer += Time.deltaTime;
            if (flashTimer > 0)
            {
                Flash();
                // The next flash comes 1 to 5 seconds later (3 plus or minus 2); subtracting
                // rather than resetting keeps any overshoot.
                flashTimer -= FLASH_FREQUENCY + Random.Range(-FLASH_FREQUENCY_RANGE, FLASH_FREQUENCY_RANGE);
            }
        }
    }

    public void Flash()
    {
        // Stopping first cancels a running flash and any pending double strike.
        StopAllCoroutines();
        StartCoroutine(LightningFlash());
    }

    private IEnumerator LightningFlash()
    {
        lightning.sprite = lightningSprites[Random.Range(0, lightningSprites.Count)];
        lightning.gameObject.SetActive(true);

        if (light) light.LightColor = flashColor;
        if (light2) light2.LightColor = flashColor;
        yield return new WaitForSeconds(FLASH_LENGTH);

        lightning.gameObject.SetActive(false);

        if (light) light.LightColor = initialLightColor;
        if (light2) light2.LightColor = initialLightColor;

        //Double strike
        if (Random.Range(0, DOUBLESTRIKE_CHANCE) == 0)
        {
            // Random.Range(0, 3) on ints yields 0, 1 or 2, so a repeat strike follows a third of
            // the time, and each repeat can chain again.
            yield return new WaitForSeconds(FLASH_LENGTH);
            StartCoroutine(LightningFlash());
        }
    }
}
