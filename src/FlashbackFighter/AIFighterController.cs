/*
 * Base class for computer-controlled fighters. Start hooks a player opponent's strike and defense
 * input events to virtual handlers that subclasses override, and OnDestroy unhooks them. Helpers
 * let subclasses walk to within FightRange of the opponent, run a timed wind-up and strike, hold a
 * defense for a quarter second, and aim the head at a strike's height. They also tint the colored
 * sprites blue when ShowDefensiveColor holds and red otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter {
	public class AIFighterController : FighterController {

		[Header("Opponent References")]
		[SerializeField]
		private StopMovementVolume stopMoveVolume;
		[SerializeField]
		private SpriteRenderer shadow;
		private const float WAIT_TO_REPOSITION_TIME = 0.2f;
		private float repositionTimer;
		private bool altStrike;

		protected bool striking;
		[SerializeField]
		protected List<SpriteRenderer> coloredSprites = new List<SpriteRenderer>();


		protected virtual bool ShowDefensiveColor { get { return autoDefend; } }


		protected virtual float FightRange { get { return 2.5f; } }


		protected override void Start() {
			base.Start();

			SetInputEvents();
		}

		protected void SetInputEvents() {
			// Only a player opponent raises these events, so an AI facing another AI gets no
			// reactions.
			if (opponent != null && opponent.isPlayer) {
				opponent.GetComponent<PlayerFighterController>().StrikeInput += OnPlayerStrike;
				opponent.GetComponent<PlayerFighterController>().DefenseInput += OnPlayerDefend;
			}
		}

		void OnDestroy() {
			if (opponent != null && opponent.isPlayer) {
				opponent.GetComponent<PlayerFighterController>().StrikeInput -= OnPlayerStrike;
				opponent.GetComponent<PlayerFighterController>().DefenseInput -= OnPlayerDefend;
			}
		}

		protected virtual void OnPlayerStrike(StrikeType type) {}

		protected virtual void OnPlayerDefend(DefenseState state) {}


		/// <summary>
		/// A knocked-out fighter stops blocking movement and loses its shadow.
		/// </summary>
		protected override void OnKO() {
			if (stopMoveVolume != null) {
				stopMoveVolume.Disable();
			}
			if (shadow != null) {
				shadow.enabled = false;
			}
		}


		#region AI
		protected bool StayInStrikingRange() {
			bool left = false;
			bool right = false;

			// Out of range, walking toward the opponent starts only after 0.2 s have built up; the
			// timer resets as soon as it is back in range. If both x positions are equal, neither
			// direction is set.
			if (!InStrikingRange()) {
				repositionTimer += Time.deltaTime;
				if (repositionTimer > WAIT_TO_REPOSITION_TIME) {
					left = transform.position.x > opponent.transform.position.x;
					right = transform.position.x < opponent.transform.position.x;
				}

				Move(left, right, false);

				return false;
			}

			repositionTimer = 0f;
			Move(false, false, false);

			return true;
		}


		/// <summary>
		/// Determines if in the striking range.
		/// </summary>
		protected bool InStrikingRange() {
			// Only the horizontal gap counts. With FightRange 2.5, fighters at x 0 and x 2.4 are
			// in range however far apart they are vertically.
			return Mathf.Abs(transform.position.x - opponent.transform.position.x) < FightRange;
		}

		/// <summary>
		/// Maps each fast strike to the defense that avoids it, the same pairing
		/// AIAggressiveStriking uses when reacting; any other type gets None.
		/// </summary>
		protected DefenseState GetMatchingDefense(StrikeType strike) {
			switch(strike) {
				case StrikeType.FastHigh:
					return DefenseState.Crouching;

				case StrikeType.FastMid:
					return DefenseState.Blocking;

				case StrikeType.FastLow:
					return DefenseState.Jumping;

				default:
					return DefenseState.None;
			}
		}

		protected virtual void QuickDefend(DefenseState state) {
			if (gameObject.activeInHierarchy) {
				StartCoroutine(DoQuickDefend(state));
			}
		}
		private IEnumerator DoQuickDefend(DefenseState state) {
			if (preventAnimationInterruption) {
				// The block effect sits one unit left, at a height of -2 plus 1.2 per step of the
				// defense enum. It is drawn only while preventAnimationInterruption is set.
				HitEffect.BlockAt((Vector2)(transform.position + Vector3.up*(-2f + (int)state*1.2f) + Vector3.left*1f), !rightSide, true);
			}
			// The defense is held for 250 ms before the second call.
			SetDefenseState(state);
			yield return new WaitForSeconds(250f / 1000f);
			SetDefenseState(state, true);
		}

		/// <summary>
		/// Warns then strike.
		/// </summary>
		/// <param name="warningTime">Warning time.</param>
		protected IEnumerator WarnThenStrike(StrikeType strike, float warningTime=0.7f, bool doEffect=true) {
			// striking stays true through the wind-up, which keeps callers such as
			// AIAggressiveStriking from starting another strike. Code that stops this coroutine
			// partway must clear striking itself, as OnBecomeTired does.
			striking = true;
			altStrike = !altStrike;

			SetHeadRotation(strike);

			if (doEffect) {
				StartHitWarning();
			}
			preventAnimationInterruption = true;
			CustomAnimator.SafeSetBool(anim, "alternatestrike", altStrike);
			// The trigger name is "windup" plus the enum name, for example "windupFastHigh".
			CustomAnimator.SafeSetTrigger(anim, "windup" + strike);
			yield return new WaitForSeconds(warningTime);
			Strike(strike);
			if (!alwaysPreventAnimInterrupt) {
				preventAnimationInterruption = false;
			}
			striking = false;
		}

		protected virtual void StartHitWarning() {
			AudioController.Instance.PlaySound("rock_thump");
			// The warning drops the loop cutoff to 350; EndHitWarning lifts it back to
			// float.MaxValue.
			AudioController.Instance.SetLoopCutoff(350f);
			if (InputControlledAudio.instance != null) {
				InputControlledAudio.instance.SetCutoff(350f);
			}
		}

		protected void EndHitWarning() {
			AudioController.Instance.SetLoopCutoff(float.MaxValue);
			if (InputControlledAudio.instance != null) {
				InputControlledAudio.instance.SetCutoff(float.MaxValue);
			}
		}

		protected void SetHeadRotation(StrikeType nextStrike) {
			// Aim offsets above the opponent's position are 9 for high, 1 for mid and -15 for low;
			// other strike types aim straight at it.
			float targetHeightOffset = 0f;
			switch(nextStrike) {
				case StrikeType.FastHigh:
					targetHeightOffset = 9f;
					break;
				case StrikeType.FastMid:
					targetHeightOffset = 1f;
					break;
				case StrikeType.FastLow:
					targetHeightOffset = -15f;
					break;
				default:
					break;
			}

			HeadRotator rotator = GetComponentInChildren<HeadRotator>();
			rotator.enabled = true;
			if (opponent != null) {
				rotator.TrackPoint(opponent.transform.position + new Vector3(0f, targetHeightOffset, 0f));
			}
		}

		protected void UpdateColoredSprites() {
			UpdateColoredSpritesEnabled();
			SetColoredSpritesColor(ShowDefensiveColor ? TextColorUtil.LIGHT_BLUE_COLOR : TextColorUtil.LIGHT_RED_COLOR);
		}

		protected void UpdateColoredSpritesEnabled() {
			bool shouldEnable = true;

			MaterialSwapper swapper = GetComponentInChildren<MaterialSwapper>();
			if (swapper != null && !swapper.UsingOriginalMaterialType) {
				// If we're currently moving, turn these colored sprites off
				// Trying to use this as an indicator that the robot is sliding/walking
				shouldEnable = false;
			}

			foreach(SpriteRenderer sr in coloredSprites) {
				// This toggles whole GameObjects, not just the renderers.
				sr.gameObject.SetActive(shouldEnable);
			}
		}

		protected void SetColoredSpritesColor(Color c) {
			foreach(SpriteRenderer sr in coloredSprites) {
				sr.color = c;
			}
		}
		#endregion
	}
}
