/// <summary>
/// Animation controller of the barkeep. Callers find it by this type; it animates as any character.
/// </summary>
public class BarkeepAnimationController : CharacterAnimationController
{
}
