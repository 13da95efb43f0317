/*
 * Loads wall.dat as packed 24-byte WallTile records. MakePreviewCommand centres each wall sprite
 * by its Width, bottom-aligns it by Height and steps frames by Width. Ids outside the table use 64
 * by 128.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Lanvavia.MapPreviewMaker.Runtime.Tiles
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct WallTile
	{
		public uint Width;
		public uint Height;
		public uint Frames;

		public uint Properties;

		public uint StairInfo;
		public ushort StairDir;
		public ushort Reserved;
	}

    internal class WallTiles
    {
        public WallTile[] Tiles;

        /// <summary>
        /// Reads wall.dat in the game folder. Tiles[i] is wall id i.
        /// </summary>
        public WallTiles(string gameDirectory)
        {
            Tiles = RecordReader.Read<WallTile>(File.ReadAllBytes(Path.Combine(gameDirectory, "wall.dat")), 0);
        }
    }
}
