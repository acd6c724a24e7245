/*
 * The sides a sorceress-chapter move may target: friendly, enemy or all.
 */
namespace FlashbackSorceress {
	public enum MoveTargets {
		Friendly,
		Enemy,
		All
	}
}
