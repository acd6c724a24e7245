/// <summary>
/// The four directions something can face: left, right, up and down.
/// </summary>
public enum Facing {
	Left,
	Right,
	Up,
	Down
}
