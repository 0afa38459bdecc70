// Part of the stand-in for the Unity engine, written for this project: the image encoding behind
// Texture2D.EncodeToPNG and LoadImage. It writes 8-bit RGBA PNG files and reads non-interlaced
// 8-bit PNG files of every color type; of other PNG and of JPEG files it reads only the size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_CrcTable;

        internal sealed class Image
        {
            public int width;
            public int height;
            /// <summary>Bottom row first, as textures keep them; null when only the size could be read.</summary>
            public Color[] pixels;
            public bool hasAlpha;
        }

        // ---- PNG writing ----

        /// <summary>pixels are bottom row first; the file has the top row first.</summary>
        internal static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            using (MemoryStream file = new MemoryStream())
            {
                file.Write(PngSignature, 0, PngSignature.Length);
                byte[] header = new byte[13];
                WriteUInt(header, 0, (uint)width);
                WriteUInt(header, 4, (uint)height);
                header[8] = 8;   // bit depth
                // The file always has an alpha channel here, whatever the texture's format,
                // whereas Unity writes a PNG without alpha for an RGB24 texture.
                header[9] = 6;   // RGBA
                WriteChunk(file, "IHDR", header);

                byte[] raw = new byte[height * (width * 4 + 1)];
                int o = 0;
                for (int row = 0; row < height; row++)
                {
                    raw[o++] = 0;   // no filter
                    int y = height - 1 - row;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels == null ? default(Color) : pixels[y * width + x];
                        raw[o++] = ToByte(c.r);
                        raw[o++] = ToByte(c.g);
                        raw[o++] = ToByte(c.b);
                        raw[o++] = ToByte(c.a);
                    }
                }
                using (MemoryStream packed = new MemoryStream())
                {
                    using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Fastest, true))
                    {
                        z.Write(raw, 0, raw.Length);
                    }
                    WriteChunk(file, "IDAT", packed.ToArray());
                }
                WriteChunk(file, "IEND", new byte[0]);
                return file.ToArray();
            }
        }

        private static byte ToByte(float v)
        {
            return (byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255);
        }

        private static void WriteUInt(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint ReadUInt(byte[] b, int at)
        {
            return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteUInt(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(head, 4, 4, 0xffffffffu);
            crc = Crc(data, 0, data.Length, crc) ^ 0xffffffffu;
            byte[] tail = new byte[4];
            WriteUInt(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc(byte[] data, int start, int count, uint crc)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = start; i < start + count; i++) crc = s_CrcTable[(crc ^ data[i]) & 0xff] ^ (crc >> 8);
            return crc;
        }

        // ---- reading ----

        internal static Image Decode(byte[] data)
        {
            if (data == null || data.Length < 8) return null;
            bool png = true;
            for (int i = 0; i < 8; i++) png &= data[i] == PngSignature[i];
            if (png) return DecodePng(data);
            if (data[0] == 0xff && data[1] == 0xd8) return JpegSize(data);
            return null;
        }

        private static Image DecodePng(byte[] data)
        {
            int at = 8;
            int width = 0, height = 0, depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            while (at + 8 <= data.Length)
            {
                int length = (int)ReadUInt(data, at);
                string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                int body = at + 8;
                if (length < 0 || body + length > data.Length) break;
                if (type == "IHDR")
                {
                    width = (int)ReadUInt(data, body);
                    height = (int)ReadUInt(data, body + 4);
                    depth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "PLTE")
                {
                    palette = new byte[length];
                    Array.Copy(data, body, palette, 0, length);
                }
                else if (type == "tRNS")
                {
                    paletteAlpha = new byte[length];
                    Array.Copy(data, body, paletteAlpha, 0, length);
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                at = body + length + 4;
            }
            if (width <= 0 || height <= 0) return null;
            Image image = new Image { width = width, height = height, hasAlpha = colorType == 4 || colorType == 6 || paletteAlpha != null };
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (depth != 8 || interlace != 0 || channels == 0 || (colorType == 3 && palette == null)) return image;
            byte[] raw;
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                using (MemoryStream unpacked = new MemoryStream())
                {
                    z.CopyTo(unpacked);
                    raw = unpacked.ToArray();
                }
            }
            catch (InvalidDataException)
            {
                return image;
            }
            int stride = width * channels;
            if (raw.Length < height * (stride + 1)) return image;
            byte[] previous = new byte[stride];
            byte[] line = new byte[stride];
            Color[] pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int start = row * (stride + 1);
                int filter = raw[start];
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= channels ? line[i - channels] : 0;
                    int up = previous[i];
                    int upLeft = i >= channels ? previous[i - channels] : 0;
                    int v = raw[start + 1 + i];
                    switch (filter)
                    {
                        case 1: v += left; break;
                        case 2: v += up; break;
                        case 3: v += (left + up) / 2; break;
                        case 4: v += Paeth(left, up, upLeft); break;
                    }
                    line[i] = (byte)v;
                }
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int p = x * channels;
                    Color c;
                    switch (colorType)
                    {
                        case 0: c = new Color(line[p] / 255f, line[p] / 255f, line[p] / 255f, 1f); break;
                        case 2: c = new Color(line[p] / 255f, line[p + 1] / 255f, line[p + 2] / 255f, 1f); break;
                        case 3:
                            int index = line[p];
                            c = index * 3 + 2 < palette.Length
                                ? new Color(palette[index * 3] / 255f, palette[index * 3 + 1] / 255f, palette[index * 3 + 2] / 255f,
                                    paletteAlpha != null && index < paletteAlpha.Length ? paletteAlpha[index] / 255f : 1f)
                                : new Color(0f, 0f, 0f, 1f);
                            break;
                        case 4: c = new Color(line[p] / 255f, line[p] / 255f, line[p] / 255f, line[p + 1] / 255f); break;
                        default: c = new Color(line[p] / 255f, line[p + 1] / 255f, line[p + 2] / 255f, line[p + 3] / 255f); break;
                    }
                    pixels[y * width + x] = c;
                }
                byte[] swap = previous;
                previous = line;
                line = swap;
            }
            image.pixels = pixels;
            return image;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) return a;
            return pb <= pc ? b : c;
        }

        /// <summary>The size from the frame header; the pixels are not decoded.</summary>
        private static Image JpegSize(byte[] data)
        {
            int at = 2;
            while (at + 4 < data.Length)
            {
                if (data[at] != 0xff)
                {
                    at++;
                    continue;
                }
                int marker = data[at + 1];
                if (marker == 0xff)
                {
                    at++;
                    continue;
                }
                if (marker == 0xd8 || marker == 0x01 || (marker >= 0xd0 && marker <= 0xd7))
                {
                    at += 2;
                    continue;
                }
                int length = data[at + 2] << 8 | data[at + 3];
                bool frame = marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc;
                if (frame && at + 8 < data.Length)
                {
                    int height = data[at + 5] << 8 | data[at + 6];
                    int width = data[at + 7] << 8 | data[at + 8];
                    return width > 0 && height > 0 ? new Image { width = width, height = height } : null;
                }
                if (marker == 0xd9 || marker == 0xda) break;
                at += 2 + length;
            }
            return null;
        }
    }
}
