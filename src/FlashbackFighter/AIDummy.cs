/*
 * A tutorial training dummy whose strikes depend on the stage set by AdvanceTutorial: stages 1, 2
 * and 4 each repeat one fixed strike every 3.5 seconds, stages 3 and 5 never strike, stage 6 picks
 * a random type, and stage 0 does nothing.
 */
using UnityEngine;

namespace FlashbackFighter
{
	public class AIDummy : AIFighterController
	{
		private int tutorialStage;
		private float strikeTimer;
		private const float STRIKE_TIME = 3.5f;
		private FighterController.StrikeType queuedStrike;

		#region strike animation keyframes

		private void OnStrikeKeyframe()
		{
			HitOpponent(queuedStrike, 0f, HIT_DELAY);
		}

		public void AdvanceTutorial()
		{
			// Starting at 2.5 means the new stage's first strike comes about one second later
			// instead of 3.5.
			strikeTimer = 2.5f;
			tutorialStage++;
		}

		#endregion strike animation keyframes

		protected override void OnHit(FighterController.StrikeType type, float knockBack = 0f)
		{
			base.OnHit(type, knockBack);
			AudioController.Instance.PlayRandomSound("Fighter_Dummy_Hit", true, false);
		}

		private void BeginStrike(FighterController.StrikeType type)
		{
			StartCoroutine(StopHitAnimation(1.25f));
			// Stored so the OnStrikeKeyframe animation event lands the same strike type that was
			// triggered.
			queuedStrike = type;
			anim.SetTrigger("strike" + type.ToString());
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;

			strikeTimer += Time.deltaTime;
			if (strikeTimer > STRIKE_TIME)
			{
				strikeTimer = 0f;

				switch(tutorialStage)
				{
					case 1:
						// Mid Strike
						BeginStrike(FighterController.StrikeType.FastMid);
						break;
					case 2:
						// Fast High Strike
						BeginStrike(FighterController.StrikeType.FastHigh);
						break;
					case 3:
						// Wait for Strike / Fast strike
						break;
					case 4:
						// Fast Low Strike
						BeginStrike(FighterController.StrikeType.FastLow);
						break;
					case 5:
						// Wait for Strike / Fast strike
						break;
					case 6:
						BeginStrike((FighterController.StrikeType)Random.Range(0,3));
						break;
				}
			}
		}
	}
}
