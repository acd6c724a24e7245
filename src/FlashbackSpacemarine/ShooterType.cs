/*
 * Who fired a shot in the space marine chapter: the player, an ally, an enemy or a sentry.
 */
namespace FlashbackSpacemarine {
	public enum ShooterType {
		Player,
		Ally,
		Enemy,
		Sentry
	}

}
