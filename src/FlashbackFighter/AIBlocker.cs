/*
 * Controls a shield-blocking opponent that alternates its guard between high and low on a
 * randomized timer. It strikes at the height it is currently guarding, and only while the switch
 * timer is positive, that is, not in the wait right after a flip. Player strikes at the guarded
 * height are blocked with a metal sound and a block effect. Subclasses add charging and ultimate
 * behaviour through the two virtual hooks, because Update itself is private.
 */
using UnityEngine;

namespace FlashbackFighter
{
	public class AIBlocker : AIFighterController
	{
		protected enum State { Blocking, Ultimate, Charging, Attacking }

		[Header("Blocker")]
		[SerializeField] private Transform shieldBlockMarker;

		protected bool ultimateStrikeStarted;
		protected bool hitDuringUltimate;
		protected State state;

		protected bool blockingHigh;
		protected float strikeTimer;
		protected FighterController.StrikeType nextStrike;
		protected float switchTimer;
		[SerializeField] private float defenseSwitchTime = 0.5f;
		private const float STRIKE_TIME = 1.5f;
		private const float DEFENSE_SWITCH_TIME = 0.5f;
		private const float DEFEND_RANGE = 5f;

		protected override void OnPlayerStrike(FighterController.StrikeType type)
		{
			if (state != State.Charging)
			{
				// Can't defend against opposite strike unless in auto block mode.
				bool defendingWrongStrike = (type == FighterController.StrikeType.FastHigh && !blockingHigh)
					|| (type == FighterController.StrikeType.FastLow && blockingHigh);
				if (!defendingWrongStrike || autoDefend)
				{
					if (InRange(DEFEND_RANGE))
					{
						FighterController.DefenseState defenseState = GetMatchingDefense(type);
						QuickDefend(defenseState);
						AudioSource source = AudioController.Instance.PlayRandomSound("Wallhit_Metal");
						source.volume = 0.2f;
						source.pitch = 0.5f;
						HitEffect.BlockAt(shieldBlockMarker.position, !rightSide, true);
					}
				}
			}
			// This is set on every player strike, whatever branch ran above, including while
			// charging.
			hitDuringUltimate = true;
		}

		protected UnityEngine.Coroutine stopHitAnimRoutine;
		private void StartStrike()
		{
			nextStrike = blockingHigh ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
			// Special case for Joon
			bool firstFight = FightSequencer.instance.PlayerWins == 0;
			// In the first fight a low strike is skipped without resetting strikeTimer, so the
			// attempt repeats every frame until the guard flips to high.
			if (nextStrike == FighterController.StrikeType.FastLow && firstFight) return;
			state = State.Attacking;
			if (stopHitAnimRoutine != null)
				StopCoroutine(stopHitAnimRoutine);
			stopHitAnimRoutine = StartCoroutine(StopHitAnimation(1.75f));
			anim.SetTrigger("strike" + nextStrike.ToString());
			// The negative reset adds a random delay, so the next strike comes after 1.5 s plus up
			// to 2.5 s in the first fight, or up to 1 s later on.
			strikeTimer = -Random.value * (firstFight ? 2.5f : 1f);
			StartHitWarning();
		}

		private void OnStrikeKeyframe()
		{
			HitOpponent(nextStrike, 2.5f, HIT_DELAY);
			EndHitWarning();
			// The hit lands on the animation keyframe, and the blocker then returns to guarding.
			state = State.Blocking;
		}

		protected virtual void UpdateCharging() { }
		protected virtual void UpdateCheckForUltimate() { }

		private void Update()
		{
			if (InGameOptions.Paused) return;
			SetHeadRotation(blockingHigh ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow);
			switch (state)
			{
				case State.Charging:
					UpdateCharging();
					break;
				case State.Blocking:
					SetFacing();
					switchTimer += Time.deltaTime;
					// After a flip the timer restarts below zero. With PlayerWins 0 and a random
					// value of 0.5 it becomes -1.5, so the next flip comes about 2 s later, once
					// it passes defenseSwitchTime (0.5).
					if (switchTimer > defenseSwitchTime)
					{
						switchTimer = -DEFENSE_SWITCH_TIME - Random.value * (FightSequencer.instance.PlayerWins == 0 ? 2f : 1.25f);
						blockingHigh = !blockingHigh;
						anim.SetBool("blockinglow", !blockingHigh);
						if (stopHitAnimRoutine != null)
							StopCoroutine(stopHitAnimRoutine);
						stopHitAnimRoutine = StartCoroutine(StopHitAnimation(0.35f));
					}
					strikeTimer += Time.deltaTime;
					if (switchTimer > 0f && strikeTimer > STRIKE_TIME)
						StartStrike();
					UpdateCheckForUltimate();
					break;
			}
		}
	}
}
