/// <summary>
/// The cursor kinds the game can select, including interaction, fight-height, pixel-style and
/// pencil cursors.
/// </summary>
public enum CursorType {
	Default,
	Pickup,
	Putdown,
	Dialogue,
	Action,
	FightHigh,
	FightMid,
	FightLow,
	Pin,
	Cover,
	Buy,
	PixelMouse,
	PixelHand,
	PixelCancel,
	None,
	Pencil,
	OrbLight
}
