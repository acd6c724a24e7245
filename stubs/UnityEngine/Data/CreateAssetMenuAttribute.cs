// Stand-in for UnityEngine.CreateAssetMenuAttribute: the editor menu entry of a ScriptableObject
// type; kept as data only.
using System;

namespace UnityEngine
{
    /// <summary>Marks a ScriptableObject type as creatable from the editor's Assets menu.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }

        public string menuName { get; set; }

        public int order { get; set; }
    }
}
