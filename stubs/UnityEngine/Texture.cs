// Stand-in for Unity's textures: a Texture2D holds its pixels in memory and encodes them as PNG.
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;

        /// <summary>
        /// Red, green, blue and alpha bytes, row by row from the top row down, in the order that
        /// BigGustave 1.0.6's FromBgra32Pixels reads them.
        /// </summary>
        private readonly byte[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>
        /// Row 0 is the bottom row. Coordinates outside the texture repeat it, as Unity's default
        /// wrap mode does.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            int index = ((height - 1 - y) * width + x) * 4;
            pixels[index] = ToByte(color.r);
            pixels[index + 1] = ToByte(color.g);
            pixels[index + 2] = ToByte(color.b);
            pixels[index + 3] = ToByte(color.a);
        }

        /// <summary>
        /// Unity uploads the pixels to the graphics card here; nothing draws them in this stand-in.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            return PngBuilder.FromBgra32Pixels(pixels, width, height, true).Save();
        }

        private static byte ToByte(float value)
        {
            return (byte)(System.Math.Clamp(value, 0f, 1f) * 255f + 0.5f);
        }
    }
}
