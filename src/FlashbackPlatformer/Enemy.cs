/*
 * Patrolling hazard that walks between two bound transforms once the platformer camera has seen
 * it, and reacts to hits routed in by EnemyCollider. A head hit reports HandleEnemyCollision(true)
 * and kills it with its colliders left on, while a body hit reports false. Die disables the
 * component, so later head, body and death calls do nothing. It also fires the death animation and
 * may ask a parent RespawnableGoombas to respawn, and the animation's completion handler destroys
 * the object.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class Enemy : MonoBehaviour
	{
		[SerializeField] private float moveSpeed;
		[SerializeField] private bool movingLeft;

		[SerializeField] private Collider2D headCollider;
		[SerializeField] protected Collider2D bodyCollider;

		[SerializeField] protected Animator anim;

		[SerializeField] private bool instantRespawn;
		
		[SerializeField] private bool collideWithSpikes;

		public Transform leftPatrolBound;
		public Transform rightPatrolBound;

		//if activated is true, proceed to patrol
		private bool activated = false;

		[SerializeField] private bool collisionEnabled = true;

		public virtual void OnHeadCollision()
		{
			if (enabled && collisionEnabled)
			{
				PlatformerController.instance.HandleEnemyCollision(true);
				this.Die(false);
			}
		}

		public virtual void OnBodyCollision()
		{
			if (enabled && collisionEnabled)
			{
				PlatformerController.instance.HandleEnemyCollision(false);
			}
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (collideWithSpikes)
			{
				if ((bool) (other.GetComponent<GroundSpikesPart2>()))
				{
					AudioController.Instance.PlaySound("Goomba_Die");
					this.Die();
				}
			}
		}
		
		public void ForceDie()
		{
			Die();
		}
		
		protected void Die(bool disableColliders = true)
		{
			if (enabled)
			{
				enabled = false;

				anim.SetTrigger("die");

				if (disableColliders)
				{
					headCollider.enabled = false;
					bodyCollider.enabled = false;
				}

				if (instantRespawn)
				{
					RespawnableGoombas rGoombas = GetComponentInParent<RespawnableGoombas>();

					if (rGoombas != null)
					{
						rGoombas.Respawn();
					}
				}
			}
		}

		protected virtual void Update()
		{
			if (InGameOptions.Paused)
				return;
			
			if (PlatformingCameraController.instance != null && PlatformingCameraController.instance.PointIsWithinFrame(transform.position))
			{
				// Stays true once set, so the enemy keeps patrolling after it leaves the frame.
				activated = true;
			}

			//had to add flag here, since goomba spawning is off screen
			if (activated && leftPatrolBound != null && rightPatrolBound != null)
			{
				// Direction flips only after passing a bound, so the enemy overshoots each bound
				// by up to one frame's step.
				if (movingLeft)
				{
					if (transform.position.x < leftPatrolBound.position.x)
					{
						movingLeft = false;
					}
				}
				else
				{
					if (transform.position.x > rightPatrolBound.position.x)
					{
						movingLeft = true;
					}
				}

				transform.position += new Vector3((movingLeft ? -1f : 1f) * this.moveSpeed * Time.deltaTime, 0f, 0f);	
			}
		}

		//called with  DeathAnimationComplete
		private void OnDeathAnimationComplete()
		{
			Destroy(this.gameObject);
		}
	}
}
