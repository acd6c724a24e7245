// Stand-in for UnityEngine.RenderTexture: a render target with a size. Nothing is drawn here, so
// its pixels read clear; `active` is the target that Texture2D.ReadPixels reads.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        static RenderTexture()
        {
            Player.Resetting += () => active = null;
        }

        /// <summary>A blank placeholder target, 256 by 256.</summary>
        public RenderTexture() : this(256, 256, 24)
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        /// <summary>The pixel at (x, y): clear, since nothing is rendered into the target.</summary>
        internal Color32 ReadPixel(int x, int y)
        {
            return new Color32(0, 0, 0, 0);
        }
    }
}
