// Stand-in for UnityEngine.Texture2D: a pixel buffer kept in memory; pixels are set, read, copied
// from the active render target (ReadPixels) and resized. Apply has nothing to upload.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        /// <summary>
        /// Every format keeps all four 8-bit channels here, so a colour reads back as it was set,
        /// while Unity stores only the channels of the texture's format.
        /// </summary>
        private Color32[] pixels;
        private int texWidth;
        private int texHeight;

        /// <summary>A blank placeholder texture: 1 by 1, white.</summary>
        public Texture2D() : this(1, 1)
        {
            pixels[0] = new Color32(255, 255, 255, 255);
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored: no mip levels are made, only the one pixel buffer.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        public override int width
        {
            get { return texWidth; }
            set { throw new NotSupportedException("Texture2D width is set through Resize or Reinitialize."); }
        }

        public override int height
        {
            get { return texHeight; }
            set { throw new NotSupportedException("Texture2D height is set through Resize or Reinitialize."); }
        }

        private void Allocate(int w, int h)
        {
            texWidth = Math.Max(0, w);
            texHeight = Math.Max(0, h);
            pixels = new Color32[texWidth * texHeight];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels32 needs width * height colours.");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                result[i] = pixels[i];
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels needs width * height colours.");
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = colors[i];
            }
        }

        /// <summary>The pixel at (x, y), clamped to the edges as a clamped texture reads.</summary>
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0)
            {
                return Color.clear;
            }
            x = Mathf.Clamp(x, 0, texWidth - 1);
            y = Mathf.Clamp(y, 0, texHeight - 1);
            return pixels[y * texWidth + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < texWidth && y < texHeight)
            {
                pixels[y * texWidth + x] = color;
            }
        }

        /// <summary>Copies a rectangle of the active render target (or the screen) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            int sx = (int)source.x;
            int sy = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x;
                    int ty = destY + y;
                    if (tx < 0 || ty < 0 || tx >= texWidth || ty >= texHeight)
                    {
                        continue;
                    }
                    // With no active render texture each copied pixel is opaque black here, where
                    // Unity reads from the screen.
                    pixels[ty * texWidth + tx] = target != null ? target.ReadPixel(sx + x, sy + y) : new Color32(0, 0, 0, 255);
                }
            }
        }

        public void Apply()
        {
        }

        /// <summary>Gives the texture a new size; its pixels become undefined (cleared here).</summary>
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool Reinitialize(int width, int height)
        {
            return Resize(width, height);
        }
    }
}
