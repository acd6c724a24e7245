// Stand-in for UnityEngine.AnimatorStateInfo: the state an Animator layer is in, by name hash, and
// how far through it is.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int shortHash;
        private readonly int fullHash;
        private readonly float normalized;
        private readonly float stateLength;
        private readonly float stateSpeed;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length, float speed)
        {
            shortHash = shortNameHash;
            fullHash = fullPathHash;
            normalized = normalizedTime;
            stateLength = length;
            stateSpeed = speed;
        }

        public int shortNameHash { get { return shortHash; } }
        public int fullPathHash { get { return fullHash; } }
        public float normalizedTime { get { return normalized; } }
        public float length { get { return stateLength; } }
        public float speed { get { return stateSpeed; } }

        /// <summary>True for the state's own name or its "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash != 0 && (hash == shortHash || hash == fullHash);
        }
    }
}
