/*
 * The upgrade kinds for the survivor chapter, covering damage, movement, range, shields, mines,
 * scrap, healing and tickets. They apply to the survivor and to the entries prefixed Rocky.
 */
using UnityEngine;

namespace FlashbackSurvivor {
	public enum UpgradeType {
		RockyDamage,
		SurvivorDamage,
		MineDamage,
		BonusScrap,
		TurnHeal,
		MineAbility,
		SurvivorMovement,
		Gunbot,
		SurvivorRange,
		Special,
		SurvivorShield,
		RockyMultiPunch,
		SurvivorPiercing,
		PassDamage,
		MineOnHit,
		Ticket,
		DefensiveMines,
		RockyMultiMove
	}
}
