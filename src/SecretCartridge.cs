/*
 * Each frame, drives an old-TV distortion on the distortion camera's screen as the cursor nears
 * this object; noise, saturation and static all get the same ratio.
 */
using UnityEngine;

public class SecretCartridge : MonoBehaviour
{
    private const float MIN_EFFECT_DISTANCE = 15;

    private void Update()
    {
        if (InGameOptions.Paused)
            return;
        if (Cursor.instance != null)
        {
            float distanceToCursor = Vector2.Distance(transform.position, Cursor.instance.transform.position);
            float distortionRatio = 0;
            // The ratio is 1 at distance 0 and falls linearly, for example to 0.5 at 7.5 units;
            // from 15 units outward it stays 0.
            if(distanceToCursor < MIN_EFFECT_DISTANCE)
                distortionRatio = 1- (distanceToCursor / MIN_EFFECT_DISTANCE);

            if (DistortionCamera.instance != null)
            {
                var bgScreen = DistortionCamera.instance.GetComponentInChildren<OLDTVScreen>();
                if (bgScreen != null)
                {
                    bgScreen.noiseMagnetude = distortionRatio;
                    bgScreen.screenSaturation = distortionRatio;
                    bgScreen.staticMagnetude = distortionRatio;
                }
            }
        }
    }
}
