/*
 * Steers a squad ally each frame. It keeps firing at a tracked enemy while that enemy stays
 * visible; otherwise it searches for the nearest enemy in range, and when idle it reloads and
 * scans open directions. It can also be pinned to a forced look point. Movement is locked while it
 * is stopped to shoot, near the player, or leading the player while off screen. Staying near the
 * player also triggers squad-member dialogue at growing intervals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class AllyAI : HumanoidAI
	{
		[Header("Ally")]
		[SerializeField]
		float maximumRange = 5;

		[SerializeField]
		bool moveWhileShooting;
		[SerializeField]
		bool moveWhileTouchingPlayer;

		bool stoppedToShoot;
		EnemyAI targetEnemy;
		/// <summary>
		/// A zero vector means no forced look target, as with leadPlayerTarget below, so the world
		/// origin itself cannot be used as either point.
		/// </summary>
		Vector2 forceLookTarget;

		float idleTimer = TIME_UNTIL_IDLE;
		const float TIME_UNTIL_IDLE = 1;
		float idleScanTimer = IDLE_SCAN_TIME;
		const float IDLE_SCAN_TIME = 1.5f;
		const int POSSIBLE_LOOK_DIRECTIONS = 8;

		const float MIN_DISTANCE_TO_LOOK = 8;

		float closeToPlayerTimer;
		float timeUntilCloseDialogue = CLOSE_DIALOGUE_TIME;
		const float PLAYER_PROXIMITY_TO_STOP = 1.5f;
		const float CLOSE_DIALOGUE_TIME = 3.5f;

		Vector2 leadPlayerTarget;

		public EnemyAI TargetEnemy => targetEnemy;
		public bool MoveWhileTouchingPlayer { set => moveWhileTouchingPlayer = value; }
		bool LeadingPlayer => leadPlayerTarget.magnitude > 0;

		public void ForceLookTarget(Vector2 target)
		{
			forceLookTarget = target;
		}

		public void ClearLookTarget()
		{
			forceLookTarget = Vector2.zero;
		}

		public void SetLeadingPlayerTo(Vector2 leadTo)
		{
			leadPlayerTarget = leadTo;
		}

		public override void HoldFire(bool hold)
		{
			base.HoldFire(hold);
			
			//Forget about if we were just shooting at something
			targetEnemy = null;
		}

		void Update()
		{
			if(InGameOptions.Paused)
			{
				return;
			}

			if(targetEnemy != null && targetEnemy.isActiveAndEnabled)
			{
				UpdateFiringAtEnemy();
			}
			else
			{
				UpdateNoEnemy();
			}

			// A distance under 1.5 units counts as touching unless moveWhileTouchingPlayer is set.
			bool closeToPlayer = !moveWhileTouchingPlayer && Vector2.Distance(transform.position, Player.instance.transform.position) < PLAYER_PROXIMITY_TO_STOP;
			CheckForCloseToPlayerDialogue(closeToPlayer);

			if(forceLookTarget.magnitude > 0)
			{//Overwrite what we were going to look at
				lookTarget = forceLookTarget;
			}

			bool stopForLead = false;
			if(LeadingPlayer)
			{
				// Being outside the camera frame is combined with a CustomMath.PassedTargetPoint
				// check along whichever axis dominates the lead direction; both must hold for the
				// ally to stop.
				bool offscreen = !SpacemarineCameraController.instance.PointIsWithinFrame(transform.position, 0f);
				Vector2 direction = (leadPlayerTarget - (Vector2)transform.position).normalized;
				bool posX = Mathf.Abs(direction.x) > Mathf.Abs(direction.y);
				bool pastLead = !CustomMath.PassedTargetPoint(Player.instance.transform.position, direction, transform.position, !posX, posX);
				stopForLead = offscreen && pastLead;
			}

			humanoid.MovementLocked = stoppedToShoot || closeToPlayer || stopForLead;

			UpdateMoveAndLook();
		}

		void CheckForCloseToPlayerDialogue(bool isClose)
		{
			if(isClose)
			{
				closeToPlayerTimer += Time.deltaTime;
				// Trace: the first line plays after 3.5 s close to the player, then the wait grows
				// to 7 s, then 10.5 s; moving away resets both values. For an object named
				// Squad_X, the event id is FlashbackXCloseToPlayer.
				if(closeToPlayerTimer > timeUntilCloseDialogue && !SpacemarineDialogueHandler.Instance.interactionOccurring)
				{
					string squadMemberName = gameObject.name.Replace("Squad_", string.Empty);
					SpacemarineDialogueHandler.Instance.RunEventById("Flashback" + squadMemberName + "CloseToPlayer", TransmissionPositions.Top);
					closeToPlayerTimer = 0;
					timeUntilCloseDialogue += CLOSE_DIALOGUE_TIME;
				}
			}
			else
			{
				closeToPlayerTimer = 0;
				timeUntilCloseDialogue = CLOSE_DIALOGUE_TIME;
			}
		}

		void UpdateFiringAtEnemy()
		{
			// Losing sight drops the target, so the next frame goes through the search path.
			if(!HasLineOfSightTo(targetEnemy.transform.position))
			{
				targetEnemy = null;
				return;
			}

			AssessEnemyPriority(GetEnemiesInRangeAndLOS());
			ClearLookTarget();

			idleTimer = TIME_UNTIL_IDLE;
			// Aims half a unit ahead along the enemy's direction of travel.
			lookTarget = (Vector2)targetEnemy.transform.position + targetEnemy.GetComponent<Rigidbody2D>().velocity.normalized * 0.5f;
			// Shots wait for the inherited response delay, which UpdateNoEnemy resets whenever no
			// enemy is tracked.
			if(WaitedResponseTime())
			{
				humanoid.ShootWeapon();
				stoppedToShoot = !moveWhileShooting;
			}
		}

		void UpdateNoEnemy()
		{
			ResetResponseTime();
			if(!holdingFire)
			{
				TryFindEnemyInRange();
			}

			idleTimer -= Time.deltaTime;
			if(idleTimer < 0)
			{
				Idle();
			}
			stoppedToShoot = false;
		}

		List<EnemyAI> GetEnemiesInRangeAndLOS()
		{
			List<EnemyAI> inRange = new List<EnemyAI>();
			foreach(var enemy in EnemyManager.instance.Enemies)
			{
				if(enemy.isActiveAndEnabled && Vector2.Distance(transform.position, enemy.transform.position) < maximumRange && HasLineOfSightTo(enemy.transform.position, maximumRange, "Player"))
				{
					inRange.Add(enemy);
				}
			}

			return inRange;
		}

		void AssessEnemyPriority(List<EnemyAI> inRange)
		{
			// If any two candidates differ in targetPriority, the highest priority becomes the
			// target; if all match, the existing target is kept.
			if(inRange.Count > 0)
			{
				bool prioritySame = false;
				foreach(var candidate in inRange)
				{
					foreach(var candidate2 in inRange)
					{
						if(candidate.targetPriority != candidate2.targetPriority)
						{
							prioritySame = true;
							break;
						}
					}

					if(prioritySame)
					{
						break;
					}
				}

				if(prioritySame)
				{
					inRange.Sort((a, b) =>
						{
							return b.targetPriority.CompareTo(a.targetPriority);
						});
					targetEnemy = inRange[0];
				}
			}
		}

		void TryFindEnemyInRange()
		{
			var inRange = GetEnemiesInRangeAndLOS();
			// The nearest visible enemy in range is chosen first, then overridden by priority when
			// priorities differ.
			targetEnemy = EnemyManager.instance.ClosestEnemyToPoint(transform.position, inRange);

			//Do the priority thing... this calc applies when there is a target and there is a distractionby definition
			AssessEnemyPriority(inRange);
		}

		void Idle()
		{
			if(humanoid.EquippedWeapon != null && !humanoid.EquippedWeapon.FullClip)
			{
				humanoid.ReloadWeapon();
			}
			idleScanTimer -= Time.deltaTime;
			if(idleScanTimer < 0)
			{
				lookTarget = ChooseIdleLookPosition();
				// The next scan comes 1.5 to 2.5 seconds later.
				idleScanTimer = IDLE_SCAN_TIME + UnityEngine.Random.value;
			}
		}

		Vector2 ChooseIdleLookPosition()
		{
			List<Vector2> scoredLookPositions = new List<Vector2>();
			for(int i = 0; i < POSSIBLE_LOOK_DIRECTIONS; i++)
			{
				// Integer division gives 45-degree steps (0, 45, and so on up to 315), each nudged
				// 5 degrees one way or the other.
				float angle = i * (360 / POSSIBLE_LOOK_DIRECTIONS);
				angle += CustomRandom.Bool() ? -5 : 5;
				Vector2 candidateLookPosition = CustomMath.PolarOffset(transform.position, MIN_DISTANCE_TO_LOOK, angle);
				Vector2 lookDirection = (candidateLookPosition - (Vector2)transform.position).normalized;
				// Only directions with no barrier within 8 units are kept.
				var hit = Physics2D.Raycast(transform.position, lookDirection, MIN_DISTANCE_TO_LOOK, LayerMask.GetMask("Barrier"));
				if(hit.transform == null)
				{
					scoredLookPositions.Add(candidateLookPosition);
				}
			}

			if(scoredLookPositions.Count > 0)
			{
				return scoredLookPositions[UnityEngine.Random.Range(0, scoredLookPositions.Count)];
			}
			Debug.Log("All look positions blocked!");
			return Vector2.up;
		}
	}
}
