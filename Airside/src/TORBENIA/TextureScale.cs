using UnityEngine;

namespace TORBENIA
{
    /// <summary>
    /// Resizes a readable Texture2D in place.
    /// </summary>
    public static class TextureScale
    {
        /// <summary>
        /// Resamples the texture to newWidth x newHeight with bilinear filtering: each new pixel
        /// blends the four source pixels around the point it maps to.
        /// </summary>
        public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
        {
            Color[] source = texture.GetPixels();
            int width = texture.width;
            int height = texture.height;
            var result = new Color[newWidth * newHeight];

            // Maps the corners of the new texture onto the corners of the old one.
            float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
            float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;

            for (int y = 0; y < newHeight; y++)
            {
                float sourceY = y * ratioY;
                int y0 = (int)sourceY;
                int y1 = Mathf.Min(y0 + 1, height - 1);
                float fractionY = sourceY - y0;

                for (int x = 0; x < newWidth; x++)
                {
                    float sourceX = x * ratioX;
                    int x0 = (int)sourceX;
                    int x1 = Mathf.Min(x0 + 1, width - 1);
                    float fractionX = sourceX - x0;

                    Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fractionX);
                    Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fractionX);
                    result[y * newWidth + x] = Color.Lerp(bottom, top, fractionY);
                }
            }

            texture.Resize(newWidth, newHeight);
            texture.SetPixels(result);
            texture.Apply();
        }
    }
}
