/*
 * The targeting shape of a sorceress-chapter move: a single target, an area, or the user.
 */
namespace FlashbackSorceress {
	public enum MoveType {
		SingleTarget,
		AOE,
		User
	}
}
