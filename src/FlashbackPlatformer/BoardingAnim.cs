/*
 * Plays the dust and main spark particles while a Prime31 CharacterController2D is grounded and
 * stops them when it leaves the ground. FrontSparkBurst plays the front sparks only when grounded.
 */
using UnityEngine;
using Prime31;

namespace FlashbackPlatformer {
	public class BoardingAnim : MonoBehaviour {
		[SerializeField] private CharacterController2D controller2D;
		[SerializeField] private ParticleSystem frontSparks;
		[SerializeField] private ParticleSystem mainSparks;
		[SerializeField] private ParticleSystem dust;

		/// <summary>
		/// Starts true so that a character which begins airborne stops its particles on the first
		/// unpaused frame.
		/// </summary>
		private bool wasGrounded = true;

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			// Acts only when the grounded state changes, so Play and Stop are not called again
			// every frame.
			if (controller2D.isGrounded && !wasGrounded) {
				SetParticlesEnabled(true);
			} else if (!controller2D.isGrounded && wasGrounded) {
				SetParticlesEnabled(false);
			}
			wasGrounded = controller2D.isGrounded;
		}

		private void SetParticlesEnabled(bool enabled) {
			if (enabled) {
				dust.Play();
				mainSparks.Play();
			} else {
				dust.Stop();
				mainSparks.Stop();
			}
		}

		private void FrontSparkBurst() {
			if (controller2D.isGrounded) {
				frontSparks.Play();
			}
		}
	}
}
