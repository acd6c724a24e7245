/*
 * The actions in the FlashbackFPP namespace, spanning movement, fighting, spells, healing and
 * opening.
 */
using UnityEngine;

namespace FlashbackFPP {
	public enum Verb {
		Jump,
		MoveHorizontal,
		Punch,
		TakeHit,
		Strike,
		Block,
		Taunt,
		Ultimate,
		Open,
		Fireball,
		Firestorm,
		Managain,
		Heal,
		CritBoost
	}
}
