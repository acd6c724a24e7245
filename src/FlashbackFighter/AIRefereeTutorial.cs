/*
 * A tutorial referee driven by AdvanceTutorial: at progress 1 it strikes at random every 3
 * seconds, at 2 it only reacts to the player, and at 3 it strikes every 0.05 seconds. It walks
 * toward lower x until it reaches intendedX, which MoveForward lowers.
 */
using UnityEngine;

namespace FlashbackFighter
{
	public class AIRefereeTutorial : AIFighterController
	{
		private float intendedX;
		private int tutorialProgress = 0;
		private float strikeTimer;

		private const float PHASE_1_TIMER = 3f;
		private const float PHASE_2_TIMER = 0.05f;

		[HideInInspector] public bool hitByPlayer = false;

		protected override void Start()
		{
			base.Start();

			intendedX = transform.position.x;
		}

		protected override void OnPlayerStrike(FighterController.StrikeType type)
		{
			// Dodge downtime attacks
			if (tutorialProgress == 1 && !hitByPlayer)
			{
				// Records, once only, that the player struck while within the player's own attack
				// range during stage 1.
				if (InRange(opponent.attackRange))
				{
					hitByPlayer = true;
				}
			}
			else if(tutorialProgress > 1)
			{
				// From progress 2 on, each player strike type gets a matching quick defense; a mid
				// strike also turns on autoDefend, which nothing here turns back off.
				switch (type)
				{
					case FighterController.StrikeType.FastHigh:
						QuickDefend(DefenseState.Crouching);
						break;
					case FighterController.StrikeType.FastMid:
						autoDefend = true;
						QuickDefend(DefenseState.Blocking);
						break;
					case FighterController.StrikeType.FastLow:
						QuickDefend(DefenseState.Jumping);
						break;
				}
			}
		}

		public void AdvanceTutorial()
		{
			tutorialProgress++;
			strikeTimer = 0f;
		}

		public void MoveForward(float amount)
		{
			intendedX -= amount;
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;

			if (transform.position.x > intendedX)
			{
				Move(true, false, false);
			}
			else
			{
				Move(false, false, false);
			}

			strikeTimer += Time.deltaTime;
			switch (tutorialProgress)
			{
				case 1:
					if (strikeTimer > PHASE_1_TIMER)
					{
						Strike((FighterController.StrikeType)Random.Range(0, 3));
						strikeTimer = 0f;
					}
					break;
				case 2:
					break;
				case 3:
					if (strikeTimer > PHASE_2_TIMER)
					{
						Strike((FighterController.StrikeType)UnityEngine.Random.Range(0, 3));
						strikeTimer = 0f;
					}
					break;
			}
		}
	}
}
