// Stand-in for the Unity engine's textures and image conversion (UnityEngine.CoreModule,
// ImageConversionModule): Texture2D keeps real pixels; PNG encoding and decoding are handed to the
// BigGustave package. RenderTextures are blank (nothing is drawn).
using System;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32) { this.width = width; this.height = height; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, which stores plain Color
        /// pixels, unlike Unity, which keeps the texture in the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Resize(width, height);
        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        // Row 0 is the bottom row, as in Unity.
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Apply does nothing in this stub, unlike Unity, which uploads the changed pixels to the
        /// GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies from the active RenderTexture, which nothing draws into: the area is
        /// filled with transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
        }

        public byte[] EncodeToPNG()
        {
            var builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = GetPixel(x, height - 1 - y);
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, y);
                }
            return builder.Save();
        }

        internal bool Load(byte[] data)
        {
            Png png;
            try { png = Png.Open(new MemoryStream(data)); }
            catch (Exception) { return false; }
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Pixel p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// This stub reads only PNG data, unlike Unity, which also loads JPG.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.Load(data);
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();
    }
}
