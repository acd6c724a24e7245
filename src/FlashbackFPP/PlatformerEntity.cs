/*
 * Turns code instructions into actions of a platformer character. Jumps and punches act at once.
 * Horizontal moves are latched into flags that Update applies for one frame. Hits go to a
 * FightableEnemy component if there is one; otherwise they show a hit effect and damage the
 * controller. Instructions are ignored when there is no controller or it lies outside the camera
 * frame.
 */
using UnityEngine;
using System;

namespace FlashbackFPP {
	public class PlatformerEntity : GameEntity {

		[Header("Platformer")]
		[SerializeField]
		private bool isMainCharacter;
		[SerializeField]
		private FlashbackPlatformer.PlatformerController controller;
		private bool movingLeft;
		private bool movingRight;
		private bool leftPunch;

		public override bool Inactive {
			get {
				return controller == null;
			}
		}


		private void Awake() {
			if (isMainCharacter) {
				FlashbackPlatformer.PlatformerController.instance = controller;
			}
		}

		private void Start() {
			if (controller != null) {
				controller.Controller2D.onPlatformLand += LandedOnPlatform;
			}
		}

		public override void ProcessInstruction(CodeInstruction instruction) {
			if (controller == null ||
				!FPPGameCameraController.instance.PointIsWithinFrame(controller.transform.position, 0f)) {
				return;
			}

			switch(instruction.verb) {

				// Jump
				case Verb.Jump:
					if (controller != null && controller.Grounded) {
						controller.Jump();
						controller.ApplyMovementToController();
					}
					break;

				// Horizontally move in intPrimative
				case Verb.MoveHorizontal:
					// Zero and negative values both count as moving left.
					if (instruction.intPrimative > 0) {
						movingRight = true;
					} else {
						movingLeft = true;
					}
					break;

				// Punch
				case Verb.Punch:
					// Flipping the flag each punch makes the triggers alternate between "hit1" and
					// "hit2".
					leftPunch = !leftPunch;
					CustomAnimator.SafeSetTrigger(controller.anim, "hit" + (leftPunch ? 1 : 2));
					break;

				// Take Hit
				case Verb.TakeHit:
					FlashbackPlatformer.FightableEnemy enemy = controller.GetComponent<FlashbackPlatformer.FightableEnemy>();
					if (enemy != null) {
						enemy.TakePunch();
					} else {
						FlashbackFighter.HitEffect.HitAt((Vector2)controller.transform.position + Vector2.down*0.4f +
																	   (UnityEngine.Random.insideUnitCircle*0.75f),
														  true,
														  true);
						controller.TakeDamage();
					}
					break;

				default:
					break;
			}
		}

		private void LandedOnPlatform() {
			Transform camTopBoundsObj = FPPGameCameraController.instance.TopBoundsMarker;
			if (camTopBoundsObj != null) {
				// The marker never goes below local y 5. For example, landing at y 4 puts it at
				// 6.4, while landing at y 1 gives max(5, 3.4) = 5.
				camTopBoundsObj.transform.localPosition = new Vector2(camTopBoundsObj.transform.localPosition.x, 
																	  Mathf.Max(5f,
																	  			controller.transform.localPosition.y + 2.4f));
			}
		}

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			if (controller != null) {
				// If both flags are set in one frame, right is applied first and the left flag
				// stays set until the next frame. With neither flag set, the character is told to
				// stop moving sideways.
				if (movingRight) {
					controller.HandleLateralMovement(false, true);
					movingRight = false;
				} else if (movingLeft) {
					controller.HandleLateralMovement(true, false);
					movingLeft = false;
				} else {
					controller.HandleLateralMovement(false, false);
				}
			}
		}
	}
}
