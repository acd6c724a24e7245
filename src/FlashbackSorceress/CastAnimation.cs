/*
 * The cast animation kinds for the sorceress chapter, including None, item and two specials.
 */
using UnityEngine;

namespace FlashbackSorceress {

	public enum CastAnimation {
		Cast,
		Channel,
		Melee,
		FastCast,
		None,
		Item,
		Special1,
		Special2
	}
}
