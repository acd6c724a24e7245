/*
 * Adds hit reactions for NPCs on top of Hittable damage. A hit that leaves health above zero
 * triggers the "Hit" animation. At most once per 0.1 s it also pauses AI movement and pushes the
 * physics body along the hit velocity, both scaled by pushbackForce. A hit that leaves health at
 * or below zero records the shooter as the last enemy killer.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class NPCHittable : Hittable
	{
        [SerializeField, Range(0, 2)] float pushbackForce = 1;

		float lastPushbackTime;
        const float PUSHBACK_COOLDOWN = 0.1f;

		public override void OnHit(float damage, Vector2 velocity, ShooterType shooter)
		{
			base.OnHit(damage, velocity, shooter);

			// Read after base.OnHit, so this is post-damage health; a lethal hit refused by
			// canOnlyDieFromPlayer leaves health positive and still gets the reaction.
			if (health > 0)
			{
				Animator anim = transform.Find("Body/torso/unarmed_positions").GetComponent<Animator>();
				if (anim != null)
				{
                    CustomAnimator.SafeSetTrigger(anim, "Hit");
                }

				// Push the enemy back a little.
                if (Time.timeSinceLevelLoad - lastPushbackTime > PUSHBACK_COOLDOWN)
                {
                    lastPushbackTime = Time.timeSinceLevelLoad;

                    // Pause movement for a small amount of time
                    if (GetComponent<HumanoidAI>())
                    {
                        // With pushbackForce 1 the pause lasts 0.2 s; at the range limit of 2 it
                        // lasts 0.4 s.
                        GetComponent<HumanoidAI>().PauseMovement(0.2f * pushbackForce);
                    }

                    // Apply physics force
                    if (GetComponent<PhysicsActor>())
                    {
                        // With pushbackForce 1 the force has magnitude 10; melee hits pass a zero
                        // velocity, which normalizes to zero, so they push nothing.
                        GetComponent<PhysicsActor>().AddForce((velocity.normalized * 10 * pushbackForce));
                    }
                }
			}
			else
			{
				if (EnemyManager.instance != null)
				{
					EnemyManager.instance.LastEnemyKiller = shooter;
				}
			}
		}
	}
}
