/*
 * The screen placements for space marine chapter transmissions: top, bottom, four corners, or a
 * single corner.
 */
namespace FlashbackSpacemarine {
	public enum TransmissionPositions {
		Top,
		Bottom,
		FourCorners,
		SingleTopLeft,
		SingleTopRight,
		SingleBottomLeft,
		SingleBottomRight
	}

}
