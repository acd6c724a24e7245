// Stand-in for UnityEngine.AnimatorControllerParameter and its type enum: a parameter's name, hash and kind.
namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public AnimatorControllerParameter()
        {
        }

        internal AnimatorControllerParameter(string name, int nameHash, AnimatorControllerParameterType type)
        {
            this.name = name;
            this.nameHash = nameHash;
            this.type = type;
        }

        public string name { get; set; }
        /// <summary>
        /// Stored, not derived: Unity hashes the current name, so renaming updates it.
        /// </summary>
        public int nameHash { get; private set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
}
