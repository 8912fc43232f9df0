// Stand-in for Unity's ImageConversion: LoadImage reads a PNG (8-bit or smaller greyscale, RGB, palette,
// greyscale+alpha or RGBA, not interlaced; 16-bit channels keep their high byte) into a Texture2D.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null)
                return false;
            try
            {
                // Only PNG data decodes here, and anything else returns false, whereas Unity's
                // LoadImage also reads JPG data.
                if (!TryDecodePng(data, out int width, out int height, out Color32[] pixels))
                    return false;
                tex.Load(width, height, pixels, markNonReadable);
                return true;
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Debug.LogError("LoadImage: unreadable PNG data (" + e.Message + ")");
                return false;
            }
        }

        private static int ReadInt(byte[] d, int at) => (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];

        private static bool TryDecodePng(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data.Length < 8)
                return false;
            for (int i = 0; i < 8; i++)
                if (data[i] != Signature[i])
                    return false;

            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null;
            byte[] transparency = null;
            var idat = new MemoryStream();
            int pos = 8;
            bool sawHeader = false;
            while (pos + 8 <= data.Length)
            {
                int length = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (length < 0 || body + length > data.Length)
                    return false;
                switch (type)
                {
                    case "IHDR":
                        width = ReadInt(data, body);
                        height = ReadInt(data, body + 4);
                        bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        interlace = data[body + 12];
                        sawHeader = true;
                        break;
                    case "PLTE":
                        palette = new byte[length];
                        Array.Copy(data, body, palette, 0, length);
                        break;
                    case "tRNS":
                        transparency = new byte[length];
                        Array.Copy(data, body, transparency, 0, length);
                        break;
                    case "IDAT":
                        idat.Write(data, body, length);
                        break;
                }
                pos = body + length + 4;
                if (type == "IEND")
                    break;
            }
            if (!sawHeader || width <= 0 || height <= 0 || interlace != 0)
                return false;

            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null))
                return false;
            int bitsPerPixel = channels * bitDepth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);

            // zlib: a two-byte header, then deflate data.
            byte[] compressed = idat.ToArray();
            if (compressed.Length < 2)
                return false;
            var raw = new MemoryStream();
            using (var inflate = new DeflateStream(new MemoryStream(compressed, 2, compressed.Length - 2), CompressionMode.Decompress))
                inflate.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            if (bytes.Length < height * (stride + 1))
                return false;

            var previous = new byte[stride];
            var line = new byte[stride];
            pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int start = row * (stride + 1);
                byte filter = bytes[start];
                Array.Copy(bytes, start + 1, line, 0, stride);
                Unfilter(filter, line, previous, bpp);
                // PNG rows run top-down, Unity textures bottom-up.
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = Pixel(line, x, colorType, bitDepth, channels, palette, transparency);
                var swap = previous;
                previous = line;
                line = swap;
            }
            return true;
        }

        private static void Unfilter(byte filter, byte[] line, byte[] prev, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int left = i >= bpp ? line[i - bpp] : 0;
                int up = prev[i];
                int upLeft = i >= bpp ? prev[i - bpp] : 0;
                int add = filter switch
                {
                    0 => 0,
                    1 => left,
                    2 => up,
                    3 => (left + up) / 2,
                    4 => Paeth(left, up, upLeft),
                    _ => throw new InvalidDataException("unknown PNG filter " + filter)
                };
                line[i] = (byte)(line[i] + add);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // Sample number n (0-based) of the line, scaled to a byte.
        private static int Sample(byte[] line, int n, int bitDepth)
        {
            switch (bitDepth)
            {
                case 8:
                    return line[n];
                case 16:
                    return line[n * 2];
                default:
                    int bit = n * bitDepth;
                    int value = (line[bit / 8] >> (8 - bitDepth - bit % 8)) & ((1 << bitDepth) - 1);
                    return value;
            }
        }

        private static byte Scale(int value, int bitDepth) =>
            bitDepth >= 8 ? (byte)value : (byte)(value * 255 / ((1 << bitDepth) - 1));

        private static Color32 Pixel(byte[] line, int x, int colorType, int bitDepth, int channels, byte[] palette, byte[] trns)
        {
            int n = x * channels;
            switch (colorType)
            {
                case 0:
                {
                    int raw = Sample(line, n, bitDepth);
                    byte v = Scale(raw, bitDepth);
                    byte alpha = trns != null && trns.Length >= 2 && ((trns[0] << 8) | trns[1]) == raw ? (byte)0 : (byte)255;
                    return new Color32(v, v, v, alpha);
                }
                case 2:
                    return new Color32((byte)Sample(line, n, bitDepth), (byte)Sample(line, n + 1, bitDepth), (byte)Sample(line, n + 2, bitDepth), 255);
                case 3:
                {
                    int index = Sample(line, n, bitDepth);
                    if (index * 3 + 2 >= palette.Length)
                        return new Color32(0, 0, 0, 255);
                    byte alpha = trns != null && index < trns.Length ? trns[index] : (byte)255;
                    return new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2], alpha);
                }
                case 4:
                {
                    byte v = (byte)Sample(line, n, bitDepth);
                    return new Color32(v, v, v, (byte)Sample(line, n + 1, bitDepth));
                }
                default:
                    return new Color32((byte)Sample(line, n, bitDepth), (byte)Sample(line, n + 1, bitDepth),
                        (byte)Sample(line, n + 2, bitDepth), (byte)Sample(line, n + 3, bitDepth));
            }
        }
    }
}
