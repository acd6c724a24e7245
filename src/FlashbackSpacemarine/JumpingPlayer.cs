/*
 * Adds chained jumps on the Confirm button to Player. Each jump plays an Animation clip picked by
 * its place in the chain, pushes the body along its current velocity, emits particles and plays a
 * sound. Up to three jumps chain while each starts inside a window that grows with the count.
 * Obstacle colliders are off while the clip plays, and starting a jump on a death collider kills
 * the player.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine {
	public class JumpingPlayer : Player {
		[SerializeField]
		private ParticleSystem jumpParticles;
		[SerializeField]
		private List<Collider2D> collision;

		private bool queueJump = false;
		private float jumpTimer = 0;
		private int consecutiveJumpCount = 0;

		private float CONSECUTIVE_JUMP_WINDOW = 0.6f;

		private bool IsJumping {
			get {
				return this.GetComponent<Animation>().isPlaying;
			}
		}

		protected override void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			base.Update();

			if (Cursor.instance.CurrentInteractable == null) {
				if (Input.GetButtonDown("Confirm") || queueJump) {
					queueJump = false;
					TryJump();
				}
			}

			if (JumpObstacleColliders.instance != null) {
				JumpObstacleColliders.instance.SetCollidersActive(!IsJumping);
			}

			jumpTimer += Time.deltaTime;

			// For example, after two jumps the count is 2, so the window is 0.6 + 0.4 = 1.0
			// seconds.
			if (jumpTimer > CONSECUTIVE_JUMP_WINDOW + consecutiveJumpCount * 0.2f) {
				consecutiveJumpCount = 0;
			}
		}

		private void TryJump() {
			Animation anim = this.GetComponent<Animation>();

			// A press after 0.35 seconds into a running jump is stored and retried each frame
			// until the clip ends.
			if (IsJumping && jumpTimer > 0.35f) {
				queueJump = true;
			}

			if (!IsJumping) {
				if (JumpObstacleColliders.instance != null && JumpObstacleColliders.instance.IsOverlappingDeathCollider(this.GetComponent<BoxCollider2D>())) {
					SceneStateManager.instance.OnPlayerDeath();
					return;
				}
				
				jumpParticles.Emit((consecutiveJumpCount+1) * 10);

				Rigidbody2D rb = this.GetComponent<Rigidbody2D>();
				Vector2 direction = rb.velocity.magnitude > 1f ? rb.velocity.normalized : Vector2.zero;

				// Force grows with the chain, for example 12, 24 and then 36 on the third jump.
				// Below 1 unit per second of speed the direction is zero.
				this.GetComponent<PhysicsActor>().AddForce(direction * (12 * (consecutiveJumpCount + 1)));
				
				Humanoid.Legs.Jump(consecutiveJumpCount + 1);
				anim.Play(CurrentAnimationName());

				string soundName = string.Empty;
				switch (consecutiveJumpCount) {
					case 0:
						soundName = "Platformer_Jump";
						break;
					case 1:
						soundName = "Platformer_DoubleJump";
						break;
					case 2:
						soundName = "Platformer_TripleJump";
						break;
				}
				AudioController.Instance.PlaySound(soundName);

				consecutiveJumpCount++;
				// After the third jump the chain starts over at the first.
				if (consecutiveJumpCount > 2) {
					consecutiveJumpCount = 0;
				}
				jumpTimer = 0f;
			}
		}

		private string CurrentAnimationName() {
			return "toplevel_jump" + (consecutiveJumpCount + 1);
		}
	}
}
