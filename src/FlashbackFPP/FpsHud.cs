/*
 * Each unpaused frame while a player exists, Update reads the FpsController singleton's state and
 * redraws every gauge from it. The On* methods are called by gameplay code and only set a starting
 * state: a flash alpha or a marker timer. Update then fades or counts that state down, so the
 * events and the per-frame redraw work together. Fields left unassigned in the inspector are
 * skipped, except the shells list and its entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// The shooter HUD: health and reload bars, one shell per round, a crosshair that turns red on
    /// an enemy and grey while the gun can't fire, a red flash when hit, a hit marker and the
    /// death text.
    /// </summary>
    public class FpsHud : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last HUD to wake is the one events reach.
        /// </summary>
        public static FpsHud instance;

        /// <summary>
        /// Alpha lost per second; the 0.5 flash from OnPlayerHit is gone after about 0.17 s.
        /// </summary>
        private const float FLASH_FADE_SPEED = 3f;
        private const float HIT_MARKER_TIME = 0.15f;

        [SerializeField]
        private Transform healthBar;
        [SerializeField]
        private Transform reloadBar;
        [SerializeField]
        private List<SpriteRenderer> shells = new List<SpriteRenderer>();
        [SerializeField]
        private SpriteRenderer crosshair;
        [SerializeField]
        private SpriteRenderer damageFlash;
        [SerializeField]
        private GameObject hitMarker;
        [SerializeField]
        private GameObject dieText;

        /// <summary>
        /// Counts down only while positive; at zero Update stops touching the marker.
        /// </summary>
        private float hitMarkerTimer;

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            // A pause also freezes the flash fade and the hit marker countdown.
            if (InGameOptions.Paused || FpsController.instance == null)
            {
                return;
            }

            FpsController player = FpsController.instance;
            SetBar(healthBar, player.Health);
            SetBar(reloadBar, player.ReloadProgress);
            for (int i = 0; i < shells.Count; i++)
            {
                // Shell i shows while i is below Ammo; with Ammo 2 of four shells, shells 0 and 1
                // show.
                shells[i].enabled = i < player.Ammo;
            }
            if (crosshair != null)
            {
                // Grey wins over red, so an enemy in sights stays grey while the gun can't fire.
                crosshair.color = !player.CanShoot ? Color.gray : (player.EnemyInSights ? TextColorUtil.RED_COLOR : Color.white);
            }

            if (damageFlash != null)
            {
                Color c = damageFlash.color;
                c.a = Mathf.MoveTowards(c.a, 0f, FLASH_FADE_SPEED * Time.deltaTime);
                damageFlash.color = c;
            }

            if (hitMarker != null && hitMarkerTimer > 0f)
            {
                hitMarkerTimer -= Time.deltaTime;
                // Hides the marker on the frame the timer crosses zero.
                hitMarker.SetActive(hitMarkerTimer > 0f);
            }
        }

        private void SetBar(Transform bar, float fill)
        {
            if (bar != null)
            {
                // Only the x scale follows the fill, clamped so 1.3 shows full and -0.2 empty.
                bar.localScale = new Vector3(Mathf.Clamp01(fill), bar.localScale.y, bar.localScale.z);
            }
        }

        public void OnPlayerHit()
        {
            if (damageFlash != null)
            {
                Color c = TextColorUtil.RED_COLOR;
                c.a = 0.5f;
                damageFlash.color = c;
            }
        }

        public void OnEnemyHit()
        {
            // Each hit re-arms the full time, so rapid hits keep the marker lit.
            hitMarkerTimer = HIT_MARKER_TIME;
            if (hitMarker != null)
            {
                hitMarker.SetActive(true);
            }
        }

        /// <summary>
        /// A shot that hit nothing: the hit marker goes off at once.
        /// </summary>
        public void OnPlayerShoot()
        {
            hitMarkerTimer = 0f;
            if (hitMarker != null)
            {
                hitMarker.SetActive(false);
            }
        }

        public void OnPlayerDie()
        {
            if (dieText != null)
            {
                dieText.SetActive(true);
            }
        }
    }
}
