// Stand-in for UnityEngine.Sprite: an area of a texture with a pivot and a pixels-per-unit scale;
// its bounds in local units follow from them as in Unity.
namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>A blank sprite: 100 by 100 pixels at 100 pixels a unit, pivot in the middle.</summary>
        public Sprite()
        {
            rect = new Rect(0f, 0f, 100f, 100f);
            pivot = new Vector2(50f, 50f);
            pixelsPerUnit = 100f;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>The pivot, in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>The sprite's box in local units, the pivot at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                Vector2 center = (new Vector2(rect.width, rect.height) * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        /// <summary>A sprite over part of a texture; the pivot is given as a fraction of the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = pixelsPerUnit;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }
    }
}
