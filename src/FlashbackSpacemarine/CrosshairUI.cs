/*
 * Drives a hit-marker crosshair that follows the visible cursor. Each OnHit raises an intensity
 * value by one. Update lowers it at four units per second, and SetIntensity clamps it to 0–1 and
 * maps it to a target alpha and scale. OnHit also unlocks an achievement when the player's
 * equipped sniper rifle reports a 360 shot.
 */
using FlashbackUtils;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class CrosshairUI : MonoBehaviour
    {
        public static CrosshairUI instance;

        /// <summary>
        /// Stored already clamped to 0–1 by SetIntensity, so hits never stack above 1 and the decay
        /// never goes below 0.
        /// </summary>
        float intensity;
        const float DECREASE_SPEED = 4f; // Hits per second

        const float SCALE_MIN = 0.8f;
        const float SCALE_MAX = 1.2f;

        const float ALPHA_MIN = 0f;
        const float ALPHA_MAX = 1.5f;

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // Starts as fully transparent white, so the crosshair is invisible until the first
            // hit.
            GetComponent<LerpAlpha>().SetColor(new Color(1, 1, 1, 0));
            GetComponent<LerpAlpha>().intendedAlpha = ALPHA_MIN;
        }

        /// <summary>
        /// Example: intensity 0.5 gives a target alpha of 0.75 and a scale of 0.8 + 0.4 × 0.5 =
        /// 1.0.
        /// </summary>
        public void SetIntensity(float newIntensity)
        {
            intensity = Mathf.Clamp(newIntensity, 0, 1);
            GetComponent<LerpAlpha>().intendedAlpha = ALPHA_MAX * intensity;
            GetComponent<LerpScale>().Scale = Vector2.one * (SCALE_MIN + ((SCALE_MAX - SCALE_MIN) * intensity));
            
        }
        /// <summary>
        /// Call this whenever a shot is fired.
        /// </summary>
        public void OnHit()
        {
            // Adding a whole unit always saturates the value at 1. After the last hit, the decay
            // takes it back to 0 in 0.25 s.
            intensity ++;
            SetIntensity(intensity);

            Check360NoScope();
        }
        /// <summary>
        /// Every link in the chain is null-checked, so the check does nothing when there is no
        /// player or no weapon.
        /// </summary>
        void Check360NoScope()
        {
            if (Player.instance != null)
            {
                if (Player.instance.Humanoid.EquippedWeapon != null)
                {
                    if (Player.instance.Humanoid.EquippedWeapon is SniperRifleWeapon)
                    {
                        bool got360 = (Player.instance.Humanoid.EquippedWeapon as SniperRifleWeapon).Is360;
                        if (got360)
                        {
                            AchievementManager.Unlock(Achievement.ACH_SPACEMARINE_SKILL);
                        }
                    }
                }
            }
        }
        void Update()
        {
            if (InGameOptions.Paused)
                return;

            // The crosshair tracks the visible cursor's world position every unpaused frame.
            transform.position = Cursor.instance.visibleCursor.transform.position;

            intensity -= Time.deltaTime * DECREASE_SPEED;
            SetIntensity(intensity);
        }
    }
}
