/*
 * The patch kinds for the fighter chapter, ranging from damage boosts to a health nerf.
 */
namespace FlashbackFighter {
	public enum PatchType {
		HandDamage,
		FootDamage,
		ForwardDash,
		ComboMaster,
		AllDamage,
		SpecialBoots,
		JumpReverse,
		HealthNerf
	}

}
