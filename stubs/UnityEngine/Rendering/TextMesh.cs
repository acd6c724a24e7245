// Stand-in for UnityEngine.TextMesh (legacy 3D text): keeps its text, character size and colour.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }
}
