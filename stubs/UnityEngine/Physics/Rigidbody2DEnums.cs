// Stand-in for UnityEngine.RigidbodyConstraints2D, RigidbodyInterpolation2D and ForceMode2D.
namespace UnityEngine
{
    /// <summary>Axes a Rigidbody2D may not move or turn along.</summary>
    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = 3,
        FreezeAll = 7
    }

    /// <summary>How a Rigidbody2D is drawn between steps (kept only).</summary>
    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    /// <summary>Whether AddForce is a force over the step or an instant impulse.</summary>
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }
}
