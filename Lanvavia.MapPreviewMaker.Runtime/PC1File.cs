/*
 * Decodes one PC1 sprite file into a 32-bit ARGB bitmap. GetBitmap checks the signature and reads
 * width and height from the header. It then skips the rest of the header and any extra block, and
 * reads 16-bit chunk words until a chunk of type 0. Each chunk writes a run of transparent pixels,
 * writes a run of literal RGB565 pixels, or moves to the start of the next row. Every word is read
 * through ReadWord, so a short file also unlocks and disposes the bitmap before the exception
 * leaves.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Lanvavia.MapPreviewMaker.Runtime
{
    internal class PC1File
    {
        private PC1File()
        {
        }

        /// <summary>
        /// Decodes run-length rows of RGB565 pixels into 32bpp ARGB and closes the stream. The file
        /// has a 32-byte header plus extraHeader skipped bytes.
        /// </summary>
        public static unsafe Bitmap GetBitmap(Stream pc1Stream)
        {
            using (BinaryReader reader = new BinaryReader(pc1Stream))
            {
                const uint signature = 0x66314350;

                uint sign = reader.ReadUInt32();

                if (sign != signature)
                {
                    throw new ApplicationException("File is not PC1 format.");
                }

                uint width  = reader.ReadUInt32();
                uint height = reader.ReadUInt32();

                reader.ReadUInt32();
                reader.ReadUInt32();
                reader.ReadUInt32();

                uint extraHeader = reader.ReadUInt32();

                reader.ReadUInt32();

                if (extraHeader > 0)
                {
                    pc1Stream.Seek(extraHeader, SeekOrigin.Current);
                }

                Bitmap bm = new Bitmap((int)width, (int)height, PixelFormat.Format32bppArgb);
                BitmapData bd = bm.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

                uint* p = (uint*)bd.Scan0;
                uint* start = p;
                // end is one pixel past the locked buffer. Each run is checked against it, so runs
                // are bounded by the buffer as a whole, not by the current row.
                uint* end = start + (long)(bd.Stride / 4) * height;

                ushort chunkType;
                ushort count;
                // Counts pixels written in the current row, for use by the row-end chunk.
                int index = 0;
                // The loop runs until a chunk of type 0, whose count is ignored; every other type
                // continues after its own step.
                do
                {
                    ushort header = ReadWord(reader, bm, bd);

                    // The top two bits give the chunk type, and the low 14 bits a count of up to
                    // 16383.
                    chunkType = (ushort)(header & 0xC000);
                    count     = (ushort)(header & 0x3FFF);

                    switch (chunkType)
                    {
                        // Writes count fully transparent pixels, all bits zero.
                        case 0x8000:
                            {
                                if ((p < start) || (count > end - p))
                                {
                                    bm.UnlockBits(bd);
                                    bm.Dispose();
                                    throw new ApplicationException("PC1 pixel data exceeds image bounds.");
                                }

                                index += count;

                                for (ushort i = 0; i < count; ++i)
                                {
                                    *p = 0;
                                    ++p;
                                }
                                continue;
                            }
                        case 0x4000:
                            {
                                if ((p < start) || (count > end - p))
                                {
                                    bm.UnlockBits(bd);
                                    bm.Dispose();
                                    throw new ApplicationException("PC1 pixel data exceeds image bounds.");
                                }

                                index += count;

                                for (ushort i = 0; i < count; ++i)
                                {
                                    // Each 5 or 6 bit channel is widened to 8 bits by repeating
                                    // its top bits, and the pixel is made opaque.
                                    uint c = ReadWord(reader, bm, bd);
                                    // Example: 0xF800 gives r 31, g 0 and b 0, written as
                                    // 0xFFFF0000.
                                    uint r = (c >> 11) & 0x1F;
                                    uint g = (c >> 5) & 0x3F;
                                    uint b = c & 0x1F;
                                    *p = 0xFF000000 | (((r << 3) | (r >> 2)) << 16) | (((g << 2) | (g >> 4)) << 8) | ((b << 3) | (b >> 2));
                                    ++p;
                                }
                                continue;
                            }

                        case 0xC000:
                            {
                                // Skips the rest of the row. With width 64 a row is 64 pixels, so
                                // after 10 written pixels p moves on by 54. p can pass end here,
                                // and the next run's check then rejects it.
                                p += (bd.Stride / 4 - index);
                                index = 0;
                                continue;
                            }
                    }
                } while (chunkType != 0);

                bm.UnlockBits(bd);

                return bm;
            }
        }

        /// <summary>
        /// Data that ends before the closing chunk releases the bitmap, as the bounds errors do.
        /// </summary>
        private static ushort ReadWord(BinaryReader reader, Bitmap bm, BitmapData bd)
        {
            try
            {
                return reader.ReadUInt16();
            }
            catch (EndOfStreamException)
            {
                // throw; rethrows the original EndOfStreamException with its stack.
                bm.UnlockBits(bd);
                bm.Dispose();
                throw;
            }
        }
    }
}
