// Stand-in for UnityEngine.SpriteMask: a renderer that keeps the sprite used as its mask shape.
namespace UnityEngine
{
    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }

        internal override Bounds LocalBounds
        {
            get { return sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero); }
        }
    }
}
