/*
 * A two-handed boss that keeps itself 2.5 units to the right of its opponent and strikes on a
 * timer. Each frame Update maps remaining health to a strike interval and to the aberration and
 * spiral intensity. When the timer runs out it points the inherited anim field at one of the two
 * hand animators and fires a random high or low strike trigger on it. Animation events on that
 * hand then call the keyframe methods, which land the hit from a hitMarkers entry, play a sound
 * and end the warning. Any hit taken flashes both hands red for 0.1 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFighter
{
	public class AIChampionHands : AIFighterController
	{
		[Header("Hands")]
		[SerializeField] private Animator leftHandAnim;
		[SerializeField] private Animator rightHandAnim;

		[SerializeField] private List<Transform> hitMarkers;

		[SerializeField] private LerpChromaticAbberation aberration;
		[SerializeField] private AutoRotate spiralEffect;

		private float strikeTimer = 0f;
		/// <summary>
		/// Update overwrites this every frame from the health band, so this starting value only
		/// holds until the first frame.
		/// </summary>
		private float strikeTime = 4f;
		/// <summary>
		/// Below 25% health this is flipped before each use, so starting from false the first
		/// alternating strike uses the left hand.
		/// </summary>
		private bool lastStrikeWasLeft = false;

		public void Reset()
		{
			currentHealth = maxHealth;
			strikeTimer = 0f;
		}

		private void StartStrike()
		{
			FighterController.StrikeType strikeType = CustomRandom.Bool() ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
			anim.SetTrigger("strike" + strikeType.ToString());
		}

		private void ChooseHand()
		{
			// If health in Phase 3, alternate hands
			if (NormalizedHealth < 0.25f)
			{
				lastStrikeWasLeft = !lastStrikeWasLeft;
				ActivateHand(lastStrikeWasLeft ? leftHandAnim : rightHandAnim);
			}
			else
			{
				ActivateHand(UnityEngine.Random.value > 0.5f ? leftHandAnim : rightHandAnim);
			}
		}

		/// <summary>
		/// Strikes go through the inherited anim field, so swapping it here decides which hand
		/// StartStrike triggers.
		/// </summary>
		private void ActivateHand(Animator newAnim)
		{
			anim = newAnim;
		}

		protected override void OnHit(FighterController.StrikeType type, float knockBack = 0f)
		{
			base.OnHit(type, knockBack);
			StartCoroutine(DoHitEffects());
		}

		protected override void OnKO()
		{
			base.OnKO();
			leftHandAnim.SetTrigger("KO");
			rightHandAnim.SetTrigger("KO");

			AudioController.Instance.PlaySound("Sado_Fighter_Death");
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;

			// Track opponent
			if (opponent != null)
			{
				GetComponent<LerpPosition>().Position = new Vector2(opponent.transform.position.x + 2.5f, transform.position.y);
			}

			// Choose strike time and damage based on health
			if (NormalizedHealth < 0.25f)
			{
				// Example: at 60% normalized health the 0.25 and 0.5 checks fail and the 0.75
				// check passes, so a strike fires about every 3.25 seconds.
				strikeTime = 1.5f;
				aberration.baseAberration = 8f;
				spiralEffect.rotateSpeed = 300f;
			}
			else if (NormalizedHealth < 0.5f)
			{
				strikeTime = 2.5f;
				aberration.baseAberration = 4.5f;
				spiralEffect.rotateSpeed = 160f;
			}
			else if (NormalizedHealth < 0.75f)
			{
				strikeTime = 3.25f;
				aberration.baseAberration = 3f;
				spiralEffect.rotateSpeed = 125f;
			}
			else
			{
				strikeTime = 4f;
				aberration.baseAberration = 1.5f;
				spiralEffect.rotateSpeed = 100f;
			}

			// Count up to the next strike
			strikeTimer += Time.deltaTime;
			// The timer resets to zero rather than subtracting strikeTime, so any overshoot past
			// the interval is dropped.
			if (strikeTimer > strikeTime)
			{
				strikeTimer = 0f;
				ChooseHand();
				StartStrike();
			}
		}

		private IEnumerator DoHitEffects()
		{
			var leftBody = leftHandAnim.GetComponent<HittableCharacterAnimationController>();
			var rightBody = rightHandAnim.GetComponent<HittableCharacterAnimationController>();

			leftBody.SetColorRed();
			rightBody.SetColorRed();

			yield return new WaitForSeconds(0.1f);

			leftBody.SetColorDefault();
			rightBody.SetColorDefault();
		}

		#region strike keyframes

		private void OnWarnKeyframe()
		{
			StartHitWarning();
		}

		private void OnStrikeHighKeyframe()
		{
			// hitMarkers needs at least three entries: index 0 for high, 1 for mid and 2 for low
			// strikes.
			handHitMarker = hitMarkers[0];
			HitOpponent(FighterController.StrikeType.FastHigh, 0f, HIT_DELAY);

			AudioController.Instance.PlayRandomSound("Sado_Hands", false, false);

			EndHitWarning();
		}

		private void OnStrikeMidKeyframe()
		{
			handHitMarker = hitMarkers[1];
			HitOpponent(FighterController.StrikeType.FastMid, 0f, HIT_DELAY);

			AudioController.Instance.PlayRandomSound("Sado_Hands", false, false);

			EndHitWarning();
		}

		private void OnStrikeLowKeyframe()
		{
			// Unlike the other two keyframes, the low strike sets footHitMarker instead of
			// handHitMarker.
			footHitMarker = hitMarkers[2];
			HitOpponent(FighterController.StrikeType.FastLow, 0f, HIT_DELAY);

			AudioController.Instance.PlayRandomSound("Sado_Hands", false, false);

			EndHitWarning();
		}

		#endregion strike keyframes
	}
}
