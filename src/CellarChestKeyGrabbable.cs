/// <summary>
/// A grabbable object whose interaction priority is always zero.
/// </summary>
public class CellarChestKeyGrabbable : GrabbableObject {

    public override int GetPriority() {
        return 0;
    }
}
