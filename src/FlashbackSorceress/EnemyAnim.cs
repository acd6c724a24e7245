/*
 * At start, shows each listed optional sprite with a two-in-three chance, since only a roll of 0
 * out of 0 to 2 hides it. The required AnimatedHit replays whenever a particle collides with this
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSorceress {
	[RequireComponent(typeof(AnimatedHit))]
	public class EnemyAnim : MonoBehaviour {
		[SerializeField] List<SpriteRenderer> randomEnabledSprites = new List<SpriteRenderer>();

		void Start() {
			foreach(SpriteRenderer renderer in randomEnabledSprites) {
				renderer.enabled = Random.Range(0, 3) != 0;
			}
		}

		void OnParticleCollision(GameObject other) {
			GetComponent<AnimatedHit>().Play();
		}
	}
}
