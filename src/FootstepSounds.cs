/// <summary>
/// The surface kinds that select a footstep sound: wood, grass, concrete, metal and planks.
/// </summary>
public enum FootstepSounds {
	Wood,
	Grass,
	Concrete,
	Metal,
	Planks
}
