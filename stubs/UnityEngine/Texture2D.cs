// Stand-in for Unity's Texture2D: a CPU-side pixel grid with SetPixels32/Apply and a readable flag.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color32[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// textureFormat, mipChain and linear are ignored: every texture holds one Color32 per
        /// pixel and no mip levels, where Unity keeps the asked format and mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Texture dimensions must be positive");
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public bool isReadable { get; private set; } = true;

        // Unity's built-in 4x4 white texture.
        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite", hideFlags = HideFlags.HideAndDontSave };
                    white.Fill(new Color32(255, 255, 255, 255));
                    white.Apply(false, true);
                }
                return white;
            }
        }

        private void Fill(Color32 c)
        {
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = c;
        }

        private void CheckReadable()
        {
            if (!isReadable)
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32: the array size does not match the texture");
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Uploading is nothing here; making the texture non-readable is kept, as Unity does.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
                isReadable = false;
        }

        // Used by ImageConversion: replaces size and pixels.
        internal void Load(int width, int height, Color32[] loaded, bool markNonReadable)
        {
            this.width = width;
            this.height = height;
            pixels = loaded;
            isReadable = !markNonReadable;
        }
    }
}
