/*
 * Loads ground.dat as packed 16-byte GroundTile records. MakePreviewCommand reads PixelHeight to
 * bottom-align ground sprites in a 32-pixel cell and treats ids past the table as 32 high.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Lanvavia.MapPreviewMaker.Runtime.Tiles
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct GroundTile
	{
		public ushort SinkDepth;
		public ushort SpeedModifier;
		public ushort TerrainStyle;
		public ushort PixelHeight;

		public byte FrameMask;

		public uint Reserved1;
		public ushort Reserved2;
		public byte Reserved3;
	}

    internal class GroundTiles
    {
        public GroundTile[] Tiles;

        /// <summary>
        /// Reads ground.dat in the game folder. Tiles[0] is tile id 1.
        /// </summary>
        public GroundTiles(string gameDirectory)
        {
            Tiles = RecordReader.Read<GroundTile>(File.ReadAllBytes(Path.Combine(gameDirectory, "ground.dat")), 0);
        }
    }
}
