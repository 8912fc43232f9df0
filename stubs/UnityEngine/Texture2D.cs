// Stand-in for Unity's Texture2D: a CPU-side pixel grid with SetPixel(s)/GetPixel(s)/Apply and a readable flag.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color32[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Texture dimensions must be positive");
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2)) : 1;
            pixels = new Color32[width * height];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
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

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels: the array size does not match the texture");
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32: the array size does not match the texture");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            var result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
                result[i] = pixels[i];
            return result;
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            return (Color32[])pixels.Clone();
        }

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

        // Uploading is nothing here; making the texture non-readable is kept, as Unity does.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
                isReadable = false;
        }

        public bool Reinitialize(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return false;
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Reinitialize(width, height);
        }

        // Used by ImageConversion: replaces size and pixels.
        internal void Load(int width, int height, Color32[] loaded, bool markNonReadable)
        {
            this.width = width;
            this.height = height;
            pixels = loaded;
            format = TextureFormat.RGBA32;
            isReadable = !markNonReadable;
        }
    }
}
