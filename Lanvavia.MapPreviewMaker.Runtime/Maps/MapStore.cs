/*
 * Loads a map as a fixed 512 by 512 grid of MapLow cells followed by MapHigh layer records, each
 * linked to the next through its Layer word.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lanvavia.MapPreviewMaker.Runtime.Maps
{
    /// <summary>
    /// 8 bytes packed. Layer holds a height byte and a 24-bit 1-based High index; Ground1 and
    /// Ground2 are ground codes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct MapLow
    {
        public uint Layer;
        public UInt16 Ground1;
        public UInt16 Ground2;
    }

    /// <summary>
    /// 24 bytes packed. Everything in the stream after the grid is read as these.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]    
    internal struct MapHigh
    {
        public uint Layer;
        public byte Properties1;
        public byte Properties2;
        public byte Properties3;
        public byte Properties4;
        public uint Properties5;
        public uint Properties6;
        public UInt16 Properties7;
        public byte Properties8;
        public byte WallTileX;
        public UInt16 WallTileY;
        public UInt16 Floor;
    }

    internal class MapStore
    {
        public MapLow[,] Low;
        public MapHigh[] High;

        /// <summary>
        /// Reads 512 by 512 MapLow records, then the rest of the stream as MapHigh records. The
        /// stream is left open.
        /// </summary>
        public MapStore(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] data = memory.ToArray();

            Low = new MapLow[512, 512];
            RecordReader.Copy(data, 0, Low);

            // High starts after the grid's 512 × 512 × 8 = 2,097,152 bytes.
            High = RecordReader.Read<MapHigh>(data, Marshal.SizeOf(typeof(MapLow)) * Low.Length);
        }

        private static void Split(uint original, out uint top, out uint bottom)
        {
            // top keeps the byte in place, so Reconstruct restores the word with a plain OR.
            top    = original & 0xFF000000;
            bottom = original & 0x00FFFFFF;
        }

        private static uint Reconstruct(uint top, uint bottom)
        {
            return top | bottom;
        }
    }
}
