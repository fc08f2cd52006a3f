// Stand-in for the Unity engine: a 2D texture holding its pixels in memory (set, resize).
namespace UnityEngine
{
    /// <summary>
    /// Holds the pixels in memory as a Color array of width times height, reallocated cleared by
    /// Reinitialize and written by SetPixel and SetPixels.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color[] pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored here and no mip levels are kept, unlike Unity, which makes a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Reinitialize(width, height);
        }

        /// <summary>A 4x4 white texture, shared.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    white.name = "UnityWhite";
                    for (int i = 0; i < white.pixels.Length; i++)
                    {
                        white.pixels[i] = Color.white;
                    }
                }
                return white;
            }
        }

        public override int width
        {
            get { return textureWidth; }
            set { throw new System.NotSupportedException("Texture2D width can't be set; use Reinitialize."); }
        }

        public override int height
        {
            get { return textureHeight; }
            set { throw new System.NotSupportedException("Texture2D height can't be set; use Reinitialize."); }
        }

        /// <summary>New size; the pixels are cleared.</summary>
        public bool Reinitialize(int width, int height)
        {
            textureWidth = Mathf.Max(0, width);
            textureHeight = Mathf.Max(0, height);
            pixels = new Color[textureWidth * textureHeight];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < textureWidth && y < textureHeight)
            {
                pixels[y * textureWidth + x] = color;
            }
        }

        /// <summary>All pixels, row by row from the bottom.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new System.ArgumentException("Texture2D.SetPixels: array size does not match the texture size.");
            }
            System.Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Uploads to the GPU in the engine: nothing to do here, the pixels are already held.</summary>
        public void Apply()
        {
        }
    }
}
