/*
 * Keeps a spell caster at range. It walks right until x reaches 5.75 and then stands still,
 * winding up a cast every 2 seconds while the opponent is not within 3 units. Each wind-up
 * alternates high and low, and the projectile is spawned 1 second later at the matching height.
 * Projectiles are tracked so the ones still alive can be destroyed when the caster is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackFighter
{
	public class AICaster : AIFighterController
	{
		[SerializeField] private GameObject projectilePrefab;

		/// <summary>
		/// Starting at 1.5 makes the first cast come 0.5 s after the caster reaches its position.
		/// </summary>
		private float castTimer = 1.5f;
		private float castCooldown = 2f;
		private const float CASTING_POSITION_X = 5.75f;
		private bool castHighNext = false;
		private List<GameObject> projectiles = new List<GameObject>();

		private void Update()
		{
			if (InGameOptions.Paused) return;
			if (transform.position.x < CASTING_POSITION_X)
			{
				Move(false, true, false);
			}
			else
			{
				Move(false, false, false);
				if (!InRange(3f))
				{
					castTimer += Time.deltaTime;
					if (castTimer > castCooldown)
					{
						castTimer = 0f;
						WindUp();
					}
				}
			}
		}

		private void OnDisable()
		{
			foreach (GameObject projectile in projectiles)
			{
				if (projectile != null && projectile.activeInHierarchy)
					Destroy(projectile);
			}
		}

		private void WindUp()
		{
			// Alternates every wind-up between high and low casts.
			castHighNext = !castHighNext;
			anim.SetTrigger(castHighNext ? "windUpHigh" : "windUpLow");
			CustomCoroutine.WaitThenExecute(1f, new System.Action(CastSpell));
		}

		private void CastSpell()
		{
			if (anim != null && !ReferenceEquals(anim, null))
			{
				anim.SetTrigger(castHighNext ? "strikeFastHigh" : "strikeFastLow");
				GameObject projectileObject = Instantiate<GameObject>(projectilePrefab);
				// High casts spawn 2 units above the caster's origin, and low casts spawn 1.5
				// units below it.
				projectileObject.transform.position = (Vector2)transform.position + (castHighNext ? Vector2.up * 2f : Vector2.down * 1.5f);
				projectileObject.GetComponent<FighterProjectile>().strikeType = castHighNext ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
				projectiles.Add(projectileObject);
			}
		}
	}
}
