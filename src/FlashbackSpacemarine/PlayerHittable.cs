/*
 * Player health that works as a regenerating shield. Each hit, and each call to UpdateLastHitTime,
 * restarts the regen delay. Once RegenTime has passed, Update adds RegenSpeed health per second up
 * to maxHealth, sets the regen animator flag and plays recharge audio. Hits also flash the screen
 * red and play the damaged clip. Death is passed to the scene state manager instead of the base
 * corpse handling. Clip switching, fading and stopping share fadingAudio and this component's
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class PlayerHittable : Hittable
    {
        [Header("Player")]
        [SerializeField] Animator regenAnim;
        [SerializeField] AudioSource shieldAudio;

        const float REGEN_TIME = 4;
        const float REGEN_SPEED = 6;

        float lastHitTime;

        AudioClip rechargeSound;
        AudioClip damagedSound;
        bool fadingAudio = false;

        /// <summary>
        /// The first spacemarine scene regenerates sooner and faster: a 2 s delay and 12 per
        /// second, instead of 4 s and 6.
        /// </summary>
        float RegenTime { get { return SceneLoader.CurrentScene == "flashback_spacemarine_1" ? 2 : REGEN_TIME; } }
        float RegenSpeed { get { return SceneLoader.CurrentScene == "flashback_spacemarine_1" ? 12 : REGEN_SPEED; } }

        protected override void Awake()
        {
            base.Awake();

            rechargeSound = AudioController.Instance.GetSFX("EnergyShield_Recharge");
            damagedSound = AudioController.Instance.GetSFX("EnergyShield_Damaged");
        }

        private void OnDisable()
        {
            StopAudio();
        }

        public override void OnHit(float damage, Vector2 velocity, ShooterType shooter)
        {
            // Stamped before base.OnHit, so the regen delay resets even for lethal or refused
            // hits.
            lastHitTime = Time.timeSinceLevelLoad;
            base.OnHit(damage, velocity, shooter);

            Color colorToUse = TextColorUtil.RED_COLOR;

            SpacemarineCameraController.instance.Effects.SetFadeScreenAlpha(0.25f);
            SpacemarineCameraController.instance.Effects.FadeIn(colorToUse, 1, false);

            PlayShieldAudio(damagedSound);
        }

        public void UpdateLastHitTime()
        {
            lastHitTime = Time.timeSinceLevelLoad;
        }

        protected override void OnDeath()
        {
            // Replaces the base death entirely, so no weapon drop, collider change, death sound or
            // corpse happens for the player.
            SceneStateManager.instance.OnPlayerDeath();
        }

		private void Update()
		{
            if (InGameOptions.Paused)
            {
                return;
            }

            bool regen = false;
            if (Time.timeSinceLevelLoad - lastHitTime > RegenTime)
            {
                // Example: with maxHealth 3 and RegenSpeed 6, an empty shield refills in 0.5 s
                // once the delay has passed.
                health += Time.deltaTime * RegenSpeed;
                if (health >= maxHealth)
                {
                    health = maxHealth;

                    // Player has finished regenerating.
                    if (shieldAudio != null && shieldAudio.isPlaying && !fadingAudio)
                    {
                        // The fadingAudio check keeps each full-health frame from starting another
                        // fade.
                        StartCoroutine(FadeOffAudio());
                    }
                }
                else
                {
                    regen = true;
                    // Called every regenerating frame; the clip is only restarted when it changes,
                    // but any running fade is cancelled and volume reset to 1.
                    PlayShieldAudio(rechargeSound);
                }
            }

            regenAnim.SetBool("regenerating", regen);
        }

        void PlayShieldAudio(AudioClip clip)
        {
            if (shieldAudio != null)
            {
                // Stop coroutines.
                StopAllCoroutines();
                shieldAudio.volume = 1;
                fadingAudio = false;

                // Set clip.
                if (shieldAudio.clip != clip || clip == damagedSound)
                {
                    shieldAudio.clip = clip;
                    shieldAudio.Play();
                }
            }
        }

        void StopAudio()
        {
			if (shieldAudio != null)
			{
                shieldAudio.Stop();
                shieldAudio.clip = null;
            }
            fadingAudio = false;
        }

        IEnumerator FadeOffAudio()
        {
            fadingAudio = true;
			// Volume falls by 2 per second, so a full-volume fade takes about half a second; the
			// clip is then cleared, so the next recharge counts as a change.
			while (shieldAudio.volume > 0)
			{
				shieldAudio.volume -= Time.deltaTime * 2;
				yield return new WaitForEndOfFrame();
			}
			StopAudio();
        }
	}
}
