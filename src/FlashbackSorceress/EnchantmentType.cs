/*
 * The enchantment kinds for the sorceress chapter, covering on-hit damage, critical hits and
 * healing.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public enum EnchantmentType {
		DamageOnHit,
		SuperCrit,
		HealingDamages,
		ExtraHealing
	}
}
