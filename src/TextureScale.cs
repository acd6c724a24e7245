using UnityEngine;

/// <summary>
/// Resizes a texture in place.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Resizes the texture to newWidth by newHeight, each new pixel taking the colour of the
    /// nearest old one.
    /// </summary>
    public static void Point(Texture2D texture, int newWidth, int newHeight)
    {
        int oldWidth = texture.width;
        int oldHeight = texture.height;
        Color[] oldPixels = texture.GetPixels();
        Color[] newPixels = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            int oldY = y * oldHeight / newHeight;
            for (int x = 0; x < newWidth; x++)
            {
                int oldX = x * oldWidth / newWidth;
                newPixels[y * newWidth + x] = oldPixels[oldY * oldWidth + oldX];
            }
        }
        texture.Resize(newWidth, newHeight);
        texture.SetPixels(newPixels);
        texture.Apply();
    }
}
