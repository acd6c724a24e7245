/*
 * An AI fighter that enters the crouching defense once, right after the base setup.
 */
using UnityEngine;

namespace FlashbackFighter {
	public class AIFighterPermaDuck : AIFighterController {

		protected override void Start() {
			base.Start();
			SetDefenseState(DefenseState.Crouching, false);
		}
	}
}
