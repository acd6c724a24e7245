/*
 * Enemy variant that starts a button-mashing fight on body contact and ignores stomps. A fight
 * starts only while the static fighting flag is clear, so one runs at a time. Update pulls the
 * enemy beside the player and counts Confirm presses through TakePunch. The fight ends in the
 * enemy's death once hitCount exceeds hitsToKill, or in knockback and a lost life once
 * fightMaxTime passes. StartFight and EndFight set and undo the player's face, stance, movement
 * lock and combat button, and keep the static and per-instance flags in step.
 */
using UnityEngine;
using FlashbackFighter;

namespace FlashbackPlatformer
{
	public class FightableEnemy : Enemy
	{
		public bool Fighting => thisEnemyFighting;

		[Header("Fightable")]
		[SerializeField] private Vector2 unboundedMoveVector;
		[SerializeField] private bool turnOffColliderAfterFight;
		[SerializeField] private bool resetPositionAfterFight;
		[SerializeField] private bool externallyControlled;

		[SerializeField] private int hitsToKill = 4;
		[SerializeField] private float fightMaxTime = 2f;

		private Vector2 startFightPosition;
		private const float MIN_TIME_BETWEEN_FIGHTS = 0.5f;

		/// <summary>
		/// Shared by every instance; OnBodyCollision checks it so a second enemy cannot open a
		/// fight while one is running.
		/// </summary>
		public static bool fighting = false;
		bool thisEnemyFighting = false;

		float fightTimer = 0f;
		int hitCount = 0;
		bool hasFought = false;
		float lastHitTime = 0f;

		public override void OnBodyCollision()
		{
			if (fighting == false)
			{
				StartFight();
			}
		}

		public override void OnHeadCollision() { }

		public void TakePunch()
		{
			hitCount++;
			lastHitTime = Time.unscaledTime;

			// Integer Random.Range excludes its upper bound, so the trigger is takehit1 or
			// takehit2.
			anim.SetTrigger("takehit" + UnityEngine.Random.Range(1, 3));

			HitEffect.HitAt(this.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle, false, true);

			if (!externallyControlled)
			{
				AudioController.Instance.PlaySoundWithPitch("swish", 0.9f + UnityEngine.Random.value * 0.2f);

				PlatformerController.instance.anim.SetTrigger("hit" + UnityEngine.Random.Range(1, 3));
			}
		}

		protected override void Update()
		{
			if (InGameOptions.Paused)
				return;

			if (thisEnemyFighting)
			{
				CombatUIButton.instance.transform.position = PlatformerController.instance.transform.position + Vector3.up * 4f;

				Vector2 goalPosition = new Vector2(PlatformerController.instance.transform.position.x + 1.5f, transform.position.y);
				transform.position = Vector2.Lerp(transform.position, goalPosition, Time.deltaTime * 8f);

				if (!externallyControlled)
				{
					// A fresh press always punches; holding the button punches again whenever more
					// than 0.25 unscaled seconds have passed since the last hit.
					if (Input.GetButtonDown("Confirm") || (Input.GetButton("Confirm") && Time.unscaledTime - lastHitTime > 0.25f))
					{
						TakePunch();
					}
				}

				// Strictly greater: with the default hitsToKill of 4 the fifth punch kills.
				if (hitCount > hitsToKill)
				{
					AudioController.Instance.PlaySound("Groonda_Die_Rock");
					EndFight();
					Die();
				}

				// The timer keeps running even on the frame the enemy dies. EndFight clears
				// thisEnemyFighting, so the time limit is not checked for a fight just won.
				fightTimer += Time.deltaTime;

				if (thisEnemyFighting && fightTimer > fightMaxTime)
				{
					PlatformerController.instance.Knockback(true);
					LivesManager.instance.LoseLife();
					anim.SetTrigger("resumewalking");
					EndFight();
				}
			}
			else if (resetPositionAfterFight && hasFought)
			{
				Vector2 goalPosition = startFightPosition;
				transform.position = Vector2.Lerp(transform.position, goalPosition, Time.deltaTime * 8f);
			}
			else
			{
				// Free drift by unboundedMoveVector is added on top of the base patrol.
				this.transform.position += (Vector3)unboundedMoveVector * Time.deltaTime;
				base.Update();
			}
		}

		private void StartFight()
		{
			if (UIAlert.instance != null)
			{
				UIAlert.instance.HideAlert();
			}

			startFightPosition = transform.position;

			hasFought = true;

			CombatUIButton.instance.Show();
			hitCount = 0;
			fightTimer = 0f;

			PlatformerController.instance.SetFacing(Facing.Right);

			//add angry face to groonda
			if (PlatformerController.instance.GetComponentInChildren<CharacterFace>())
			{
				PlatformerController.instance.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Angry);
			}

			//do starting animation
			PlatformerController.instance.anim.SetBool("fightstance", true);

			//trigger raise fist of groonda
			PlatformerController.instance.anim.SendMessage("SetLeftHandSprite", CharacterHand.State.Fist);

			PlatformerController.instance.movementLocked = true;

			thisEnemyFighting = true;
			fighting = true;
		}

		private void EndFight()
		{
			CombatUIButton.instance.Hide();

			//remove angry face to groonda
			if (PlatformerController.instance.GetComponentInChildren<CharacterFace>())
			{
				PlatformerController.instance.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Calm);
			}

			PlatformerController.instance.anim.SetBool("fightstance", false);

			PlatformerController.instance.movementLocked = false;

			PlatformerController.instance.disableJumpTimer = 0.4f;

			thisEnemyFighting = false;
			fighting = false;

			if (turnOffColliderAfterFight)
			{
				bodyCollider.enabled = false;
			}
		}
	}
}
