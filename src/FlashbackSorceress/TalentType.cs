/*
 * The stats that a sorceress-chapter talent works on, from damage to healing received.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public enum TalentType {
		Damage,
		Health,
		Mana,
		ManaCost,
		CritAmount,
		CritChance,
		StunChance,
		HealingReceived
	}
}
