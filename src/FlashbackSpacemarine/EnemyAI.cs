/*
 * Runs an enemy's detection and idle behaviour. It patrols at half speed, sleeps when far from the
 * player, and becomes alerted by a squad member's proximity, by sight through a vision cone, by a
 * nearby alerted enemy, or by the player's gunfire within range. Each enemy registers with
 * EnemyManager on Awake and listens to the player's WeaponFired event until destroyed.
 * UpdateIdleState is the per-frame idle hook for subclasses; Alert and UnAlert switch speed and
 * target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class EnemyAI : HumanoidAI
	{
		protected Humanoid humanoidTarget;
		public int targetPriority;

		[Header("Detection")]
		[SerializeField]
		protected bool alerted;
		[SerializeField]
		protected bool canAlertOffscreen;
		[ConditionalHide("canAlertOffscreen")]
		[SerializeField]
		float visionSwayMin;
		[ConditionalHide("canAlertOffscreen")]
		[SerializeField]
		float visionSwayMax;
		[ConditionalHide("canAlertOffscreen")]
		[SerializeField]
		float visionSwaySpeed;
		[SerializeField]
		float movementDetectRange;
		[SerializeField]
		float gunshotDetectRange;
		[SerializeField]
		bool sleepWhenDistant;
		[ConditionalHide("sleepWhenDistant")]
		[SerializeField]
		float sleepDistance;
		float fullMoveSpeed;
		[Header("Idle")]
		[SerializeField]
		protected List<Transform> patrolPattern = new List<Transform>();
		/// <summary>
		/// -1 means the patrol has not started, which forces the first point to be chosen
		/// immediately.
		/// </summary>
		int patrolIndex = -1;

		[SerializeField]
		string alertSound = "guard_voice";
		[SerializeField]
		bool alertByLOS = true;
		[SerializeField]
		float visionConeDegrees = 120;
		[SerializeField]
		float alertByOtherEnemyRange = 5;
		[SerializeField]
		protected float weaponRange = 15;

		public bool IsDead => GetComponent<Hittable>().IsDead;
		public Humanoid Target { get => humanoidTarget; set => humanoidTarget = value; }
		public bool Alerted => alerted;

		protected override void Awake()
		{
			base.Awake();
			EnemyManager.instance.RegisterEnemy(this);
		}

		protected virtual void Start()
		{
			fullMoveSpeed = humanoid.MoveSpeed;

			Player.instance.Humanoid.WeaponFired += OnWeaponFired;
			if(humanoidTarget == null)
			{
				// With no preset target, the enemy looks 100 units along its rotation angle plus
				// 90 degrees and holds its position.
				lookTarget = CustomMath.PolarOffset(transform.position, 100, CustomMath.WrapAngle(transform.eulerAngles.z + 90));
				humanoid.UpdateLookPosition(lookTarget);
				moveTarget = transform.position;
			}

			foreach(var patrolPoint in patrolPattern)
			{
				// Unparenting keeps the patrol points fixed in the world while the enemy moves.
				patrolPoint.parent = null;
			}
		}

		void OnDestroy()
		{
			if(Player.instance != null && !object.ReferenceEquals(Player.instance, null))
			{
				Player.instance.Humanoid.WeaponFired -= OnWeaponFired;
			}
		}

		public override void HoldFire(bool hold)
		{
			base.HoldFire(hold);
			// Holding fire also drops the alert state and the target.
			UnAlert();
		}

		public void Alert(Humanoid target)
		{
			// Only the first alert takes effect; later calls keep the original target and do not
			// replay the sound.
			if(!alerted)
			{
				alerted = true;

				//Sometimes we want this deactivated on start (e.g. RPG guys don't move at all)
				if(navAgent != null)
				{
					navAgent.enabled = true;
				}
				if(humanoid != null)
				{
					humanoid.enabled = true;
					humanoid.MoveSpeed = fullMoveSpeed;
				}

				Target = target;

				AudioController.Instance.PlaySoundAtLimitedFrequency(alertSound, 0.1f, 1f, 1f, string.Empty);
			}
		}

		protected void UnAlert()
		{
			if(alerted)
			{
				// Unalerted enemies move at half speed, the same as when patrolling.
				humanoid.MoveSpeed = fullMoveSpeed * 0.5f;
				alerted = false;
				Target = null;
			}
		}

		protected void UpdateIdleState()
		{
			if(sleepWhenDistant && !alerted)
			{
				// Beyond sleepDistance, the agent and humanoid are switched off and the rest of
				// the update is skipped until the player comes back.
				if(Vector2.Distance(Player.instance.transform.position, transform.position) > sleepDistance)
				{
					navAgent.enabled = false;
					humanoid.enabled = false;
					return;
				}
				else
				{
					navAgent.enabled = true;
					humanoid.enabled = true;
				}
			}
			
			if(S6Debug.AltSkipKeyHeld())
			{
				GetComponent<Hittable>().ForceDeath();
			}

			if(patrolPattern.Count > 0)
			{
				humanoid.MoveSpeed = fullMoveSpeed * 0.5f;
				// Advances to the next point on arrival, wrapping to 0 after the last.
				if(DestinationReached || patrolIndex == -1)
				{
					patrolIndex++;
					if(patrolIndex >= patrolPattern.Count)
					{
						patrolIndex = 0;
					}
					MoveToPoint(patrolPattern[patrolIndex].position);
					lookTarget = patrolPattern[patrolIndex].position;
				}
			}

			if(!holdingFire)
			{
                if (canAlertOffscreen)
                {
					//Randomly 'sweep' view left and right to catch people
					float normalized = (Mathf.Sin(Time.timeSinceLevelLoad * visionSwaySpeed) + 1) * 0.5f;
					var angle = visionSwayMin + normalized * (visionSwayMax - visionSwayMin);

					lookTarget = CustomMath.PolarOffset(transform.position, 10, CustomMath.WrapAngle(360 - angle));
				}

				foreach(var member in SquadManager.instance.Squad)
                {
                    if(member != null)
                    {
						bool los = true;
						if(alertByLOS)
						{
							los = HasLineOfSightTo(member.transform.position, movementDetectRange);
						}

						if(los)
						{
							TargetIfWithinRange(member, movementDetectRange);
						}
                    }
                }

				//Should I alert if the player is near an enemy that is *alerted*?
				foreach(var enemy in EnemyManager.instance.Enemies)
				{
					// Alerts spread from any alerted enemy within alertByOtherEnemyRange, which
					// passes on its target.
					if(enemy.alerted && Vector2.Distance(enemy.transform.position, transform.position) < alertByOtherEnemyRange)
					{
						Alert(enemy.Target);
					}
				}

				if(alertByLOS)
				{
					var visibleEnemy = GetVisibleTarget();
					if(visibleEnemy != null)
					{
						TargetIfWithinRange(visibleEnemy, weaponRange);
					}
				}
			}
		}

		protected Humanoid GetVisibleTarget()
		{
			//If off screen, we'll assume we 'see' the player regardless of LOS, or alternatively, we can alert when the player is off the screen entirely
			if(canAlertOffscreen || SpacemarineCameraController.instance.PointIsWithinFrame(transform.position, 1f))
			{
				return CheckForVisibleTargets();
			}

			return null;
		}

		Humanoid CheckForVisibleTargets()
		{
			var extremes = visionConeDegrees;
			float gap = visionConeDegrees * 0.05f;
			// For a 120-degree cone, the gap is 6, so 7 rays are cast about 17.1 degrees apart,
			// from about -51.4 to 51.4 around the torso angle.
			int iterationCount = Mathf.RoundToInt(gap) + 1;

			for(int i = 0; i < iterationCount; i++)
			{
				float candidateAngle = (extremes * -0.5f) + (((i + 0.5f) * (visionConeDegrees / iterationCount)));
				float baseAngle = Humanoid.Torso.eulerAngles.z;
				candidateAngle += baseAngle;

				Vector2 lookPosition = CustomMath.PolarOffset(transform.position, 100, CustomMath.WrapAngle(candidateAngle + 90));
				var direction = lookPosition - (Vector2)transform.position;
				// The first hit among allies, the player and barriers is the one that counts, so a
				// barrier in front hides what is behind it; a hit without a Humanoid yields
				// nothing for that ray.
				var hit = Physics2D.Raycast(transform.position, direction, weaponRange, LayerMask.GetMask("Ally", "Player", "Barrier"));
				if(hit.transform != null)
				{
					var humanoid = hit.transform.GetComponent<Humanoid>();
					if(humanoid != null)
					{
						return humanoid;
					}
				}
			}

			return null;
		}

		void OnWeaponFired(Weapon weapon)
		{
			if(!alerted)
			{
				// Player gunfire alerts only unalerted enemies within gunshotDetectRange.
				TargetIfWithinRange(Player.instance.Humanoid, gunshotDetectRange);
			}
		}

        void TargetIfWithinRange(Humanoid target, float range)
        {
            if(target != null && target.isActiveAndEnabled)
            {
				// The range is exclusive: a target exactly at range does not trigger an alert.
				if(Vector2.Distance(target.transform.position, transform.position) < range)
				{
					Alert(target);
				}
			}
        }
    }
}
