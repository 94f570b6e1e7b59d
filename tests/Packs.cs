/*
 * Writes test packs to disk as a plain run of entries, with helpers that turn text, or a PNG of
 * one flat colour, into an entry's bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace NFSSABooster.Tests
{
    /// <summary>
    /// Writes packs in PackReader's format, and plain images for them.
    /// </summary>
    static class Packs
    {
        public static void Write(string path, params Tuple<string, byte[]>[] entries)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                foreach (Tuple<string, byte[]> entry in entries)
                {
                    // Each entry is one length byte, the ASCII name, a four-byte little-endian
                    // data length from BinaryWriter, then the data; the file holds nothing but
                    // these entries back to back.
                    writer.Write((byte)entry.Item1.Length);
                    writer.Write(Encoding.ASCII.GetBytes(entry.Item1));
                    writer.Write(entry.Item2.Length);
                    writer.Write(entry.Item2);
                }
            }
        }

        public static Tuple<string, byte[]> Entry(string name, string text)
        {
            return Tuple.Create(name, Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Defaults to a 60 by 60 image; decal entries pass 256 by 64.
        /// </summary>
        public static Tuple<string, byte[]> Entry(string name, Color color, int width = 60, int height = 60)
        {
            return Tuple.Create(name, Png(color, width, height));
        }

        public static byte[] Png(Color color, int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (MemoryStream stream = new MemoryStream())
            {
                // The whole 32-bit ARGB bitmap, alpha included, is cleared to one colour, so every
                // pixel reads back the same.
                using (Graphics graphics = Graphics.FromImage(bitmap)) graphics.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
