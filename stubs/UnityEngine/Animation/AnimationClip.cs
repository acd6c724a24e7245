// Stand-in for UnityEngine.AnimationClip and UnityEngine.WrapMode: a named clip with a length
// (a blank placeholder clip lasts 1 s) and the way it ends.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; } = 1f;
        public WrapMode wrapMode { get; set; } = WrapMode.Default;
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
}
