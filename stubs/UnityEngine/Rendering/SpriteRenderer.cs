// Stand-in for UnityEngine.SpriteRenderer: keeps its sprite, tint colour and flips; its bounds are
// the sprite's. Like Unity's, a new one draws with the default sprite material.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer()
        {
            Material standard = new Material(Shader.Find("Sprites/Default"));
            standard.name = "Sprites-Default";
            sharedMaterial = standard;
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        internal override Bounds LocalBounds
        {
            get { return sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero); }
        }
    }
}
