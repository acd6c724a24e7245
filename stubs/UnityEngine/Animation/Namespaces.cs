// Stand-ins for the namespaces UnityEngine.Animations and UnityEngine.Playables, which the game's
// files import without using a type from them; each holds one small Unity enum so that it exists.
namespace UnityEngine.Animations
{
    /// <summary>Stand-in for UnityEngine.Animations.Axis: axes a constraint acts on.</summary>
    [System.Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}

namespace UnityEngine.Playables
{
    /// <summary>Stand-in for UnityEngine.Playables.PlayState: whether a playable runs.</summary>
    public enum PlayState { Paused = 0, Playing = 1 }
}
