// Stand-in for Unity's textures (UnityEngine): Texture2D decoded and encoded with StbImageSharp and StbImageWriteSharp, and RenderTexture.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        // Rows from the bottom up, as Unity keeps them.
        internal Color[] pixels;

        public int width { get; protected set; }
        public int height { get; protected set; }

        protected void Allocate(int w, int h, Color fill)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = fill;
            }
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The format and mipChain are ignored: pixels stay full float colours with no mip
            // levels, unlike Unity, which stores them in the given format.
            Allocate(width, height, new Color(1, 1, 1, 1));
        }

        public bool LoadImage(byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Allocate(image.Width, image.Height, default(Color));
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            // Always true once decoding returns, whereas Unity's LoadImage returns false for data
            // it cannot decode.
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, from.GetPixel((int)source.x + x, (int)source.y + y));
                }
            }
        }

        /// <summary>
        /// Empty here, unlike Unity, which uploads the pixels to the GPU; this stub reads and
        /// encodes straight from the pixel array.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            var data = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 3;
                    data[i] = (byte)Mathf.Round(Mathf.Clamp01(c.r) * 255);
                    data[i + 1] = (byte)Mathf.Round(Mathf.Clamp01(c.g) * 255);
                    data[i + 2] = (byte)Mathf.Round(Mathf.Clamp01(c.b) * 255);
                }
            }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>Nothing is drawn here: the pixels stay the clear colour unless the host writes them.</summary>
        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height, new Color(49 / 255f, 77 / 255f, 121 / 255f));
        }
    }
}
