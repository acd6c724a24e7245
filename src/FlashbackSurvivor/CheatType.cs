/*
 * The cheat kinds for the survivor chapter. NONE sits mid-list, so later entries have higher
 * values.
 */
using UnityEngine;

namespace FlashbackSurvivor {
	public enum CheatType {
		ExcessiveGore,
		InfiniteSpeed,
		InfiniteDamage,
		InfiniteRange,
		DuplicateScrap,
		MineFoot,
		NONE,
        ChainShot,
        Magnetism
	}
}
