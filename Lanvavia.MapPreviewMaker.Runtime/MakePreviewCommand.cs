/*
 * Renders a 512 by 512 map grid as an isometric picture and returns it as one bitmap. The
 * constructor loads the ground and wall tables and the map, picks the view geometry for the
 * preview type, loads colour brushes for the two Realtime types, and creates a back buffer the
 * size of one section. GetPreview then works through ViewXSections by ViewYSections sections. For
 * each one it sets the view offset, clears the back buffer, draws the whole map into it and scales
 * it into that section's cell of the composite. Web and Game draw sprites from art files cached in
 * tiles, while the Realtime types fill solid rectangles from the brush tables.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Lanvavia.MapPreviewMaker.Runtime.Maps;
using Lanvavia.MapPreviewMaker.Runtime.Tiles;

namespace Lanvavia.MapPreviewMaker.Runtime
{
    internal sealed class MakePreviewCommand : IDisposable
    {
        /// <summary>
        /// Number of back-buffer sections across and down. The output is sections times the new
        /// size: Web gives 4 × 2048 by 4 × 1024, that is 8192 by 4096, and Game gives 1024 by 512.
        /// </summary>
        private int        ViewXSections      = 4;
        private int        ViewYSections      = 4;
        /// <summary>
        /// Origin of the section being drawn, in whole-map pixels. GetPreview sets it and Draw
        /// subtracts it. Fill does not subtract it, which fits the one-section Realtime types,
        /// where it stays 0.
        /// </summary>
        private int        ViewXOffset;
        private int        ViewYOffset;
        /// <summary>
        /// Size of the back buffer, which holds one section. The whole map spans ViewWidth ×
        /// ViewXSections, which is 32768 pixels across by default.
        /// </summary>
        private int        ViewWidth          = 8192;
        private int        ViewHeight         = 4096;
        /// <summary>
        /// Size each section is scaled to in the composite. It equals ViewWidth and ViewHeight only
        /// in the Realtime types, and GetPreview uses that to choose nearest-neighbour scaling.
        /// </summary>
        private int        ViewNewWidth       = 2048;
        private int        ViewNewHeight      = 1024;

        /// <summary>
        /// On-screen footprint of one map cell. Each stacked layer moves up by ViewTileWallHeight
        /// minus ViewTileHeight: 96 pixels by default and 5 in the Realtime types.
        /// </summary>
        private int        ViewTileWidth      = 64;
        private int        ViewTileHeight     = 32;
        private int        ViewTileWallHeight = 128;

        private PreviewType previewType;
        
        /// <summary>
        /// Format of the composite bitmap only; the back buffer is always 32bppRgb.
        /// </summary>
        private PixelFormat pixelType;

        private string       gameDir;

        private GroundTiles  ground;
        private WallTiles    wall;
        private MapStore     store;

        /// <summary>
        /// Solid brushes indexed by ground or wall id from 1 to 4095, filled by LoadTileColors.
        /// They stay null for Web and Game, and a null entry means no colour.
        /// </summary>
        private Brush[]      colorGround;
        private Brush[]      colorWalls;

        /// <summary>
        /// Decoded sprites cached by [group, tile]. A null entry draws nothing and is tried again
        /// on the next request.
        /// </summary>
        private Bitmap[,]           tiles;
        private Bitmap              backBuffer;
        private Graphics            backBufferGraphics;
        private Bitmap              compositeBuffer;
        private Graphics            compositeGraphics;
        /// <summary>
        /// Colour key that makes black sprite pixels be skipped when drawn.
        /// </summary>
        private ImageAttributes     transparency;

        public MakePreviewCommand(string gameDirectory, string mapFile, PreviewType type, PixelFormat pixelFormat)
        {
            gameDir = gameDirectory;

            // GameDirectory reads gameDir, so gameDir must be set before these two loads.
            ground  = new GroundTiles(GameDirectory);
            wall    = new WallTiles(GameDirectory);
            
            // The map is read whole, so the stream is closed when the constructor returns.
            using (Stream fileStream = File.OpenRead(mapFile))
            {
                store   = new MapStore(fileStream);
            }

            // Web and Game keep 4 by 4 sections of 8192 by 4096 and differ only in how far each
            // section is shrunk: by 4 for Web and by 32 for Game. The Realtime types draw the map
            // once at output size.
            switch (type)
            {
                case PreviewType.Web:
                    ViewNewWidth = 2048;
                    ViewNewHeight = 1024;
                    break;
                case PreviewType.Game:
                    ViewNewWidth = 256;
                    ViewNewHeight = 128;
                    break;
                // With 4 by 1 cells, DrawMap starts at x 1022 and steps 2 left and 1 down per
                // diagonal. Cell positions run from x 0 to 2044 and y 0 to 1022, inside the 2048
                // by 1024 buffer.
                case PreviewType.RealtimePerspective:
                    ViewWidth = 2048;
                    ViewHeight = 1024;
                    ViewNewWidth = 2048;
                    ViewNewHeight = 1024;
                    ViewXSections = 1;
                    ViewYSections = 1;
                    ViewTileWidth = 4;
                    ViewTileHeight = 1;
                    ViewTileWallHeight = 6;

                    LoadTileColors();
                    break;
                // With 2 by 1 cells, DrawMap starts at x 511 and steps 1 left and 1 down, so the
                // map fills a 1024 by 1024 square.
                case PreviewType.RealtimeDiamond:
                    ViewWidth = 1024;
                    ViewHeight = 1024;
                    ViewNewWidth = 1024;
                    ViewNewHeight = 1024;
                    ViewXSections = 1;
                    ViewYSections = 1;
                    ViewTileWidth = 2;
                    ViewTileHeight = 1;
                    ViewTileWallHeight = 6;

                    LoadTileColors();
                    break;
                // An unknown type throws after the map is read but before any drawing state is
                // created.
                default:
                    throw new ArgumentException("Invalid type.", "type");
            }

            previewType = type;
            pixelType   = pixelFormat;

            InitializeDrawing();
        }

        /// <summary>
        /// Looks up the fill colour of a 16-bit ground code by its low 14 bits, ignoring the two
        /// frame bits. Id 0 and ids past the table give null, which callers skip. Only the Realtime
        /// path calls this, and only there does colorGround exist.
        /// </summary>
        private void GetGroundColor(UInt16 original, out System.Drawing.Brush color)
        {
            int y = (original & 0x3FFF);

            if ((y >= 1) && (y < colorGround.Length))
            {
                color = colorGround[y];
            }
            else
            {
                color = null;
            }
        }

        /// <summary>
        /// Looks up a wall colour by the wall id wy. Ids outside 1 to the table length minus 1 give
        /// null.
        /// </summary>
        private void GetWallColor(int wx, int wy, out System.Drawing.Brush color)
        {
            if ((wy >= 1) && (wy < colorWalls.Length))
            {
                color = colorWalls[wy];
            }
            else
            {
                color = null;
            }
        }

        /// <summary>
        /// Splits a 16-bit ground code into frame column x (top two bits, 0 to 3) and tile id y
        /// (low 14 bits), and gives the sprite height. Example: 0x4005 yields x 1, y 5 and the
        /// PixelHeight of Tiles[4], because ground.dat is 1-based. Id 0 gives height 0, and an id
        /// past the table gives 32, one full cell.
        /// </summary>
        private void GetTileCodes(UInt16 original, out int x, out int y, out int height)
        {
            x = (original & 0xC000) >> 14;
            y = (original & 0x3FFF);

            if (y < 1)
            {
                y = height = 0;
                return;
            }

            if (y > ground.Tiles.Length)
            {
                height = 32;
                return;
            }

            height = ground.Tiles[y - 1].PixelHeight;
        }

        /// <summary>
        /// Splits a layer word into a top-byte height and a 24-bit 1-based index into store.High,
        /// where 0 ends the chain. Example: 0x02000003 gives height 2 and points at High[2].
        /// </summary>
        private void GetLayerCodes(uint original, out int height, out int index)
        {
            height = (int)((original & 0xFF000000) >> 24);
            index  = (int)(original & 0x00FFFFFF);
        }

        /// <summary>
        /// Draws one cell as solid colour blocks: first the ground, then each stacked layer reached
        /// through the Layer chain.
        /// </summary>
        private void DrawMapTileRealtime(int tileX, int tileY, int x, int y)
        {
            int width      = ViewTileWidth;
            int height     = ViewTileHeight;
            int wallOffset = ViewTileWallHeight;

            int ux;
            int by;
            int wallIndex;

            GetLayerCodes(store.Low[tileX, tileY].Layer, out by, out wallIndex);

            Brush color;
            Brush color2;

            GetGroundColor(store.Low[tileX, tileY].Ground1, out color);
            GetGroundColor(store.Low[tileX, tileY].Ground2, out color2);
            // Ground2 covers Ground1 entirely, so Ground1 is filled only when Ground2 has no
            // colour.
            if ((color != null) && (color2 == null))
            {
                Fill(x, y, width, height, color);
            }

            if (color2 != null)
            {
                Fill(x, y, width, height, color2);
            }

            while (wallIndex != 0)
            {
                // Each layer starts 5 pixels higher in both Realtime types (6 minus 1), so its
                // 6-pixel wall block reaches down over the cell below it.
                y -= wallOffset - height;

                ux = store.High[wallIndex - 1].WallTileX;
                by = store.High[wallIndex - 1].WallTileY;

                if (by != 0)
                {
                    GetWallColor(ux, by, out color);
                    if (color != null)
                    {
                        Fill(x, y, width, wallOffset, color);
                    }
                }

                // The floor is filled after the wall so it caps the wall block.
                GetGroundColor(store.High[wallIndex - 1].Floor, out color);
                if (color != null) {
                    Fill(x, y, width, height, color);
                }

                // The loop ends when a record's link index is 0.
                GetLayerCodes(store.High[wallIndex - 1].Layer, out by, out wallIndex);
            }
        }

        /// <summary>
        /// Draws one cell from art sprites. The ground comes from group 1. Then, for each layer, it
        /// draws the wall from group 3, an optional second wall or ground piece chosen by
        /// Properties1, and the floor. Later draws cover earlier ones.
        /// </summary>
        private void DrawMapTileDefault(int tileX, int tileY, int x, int y)
        {
            int ux;
            int by;
            int height;

            // Draw the ground tiles.

            GetTileCodes(store.Low[tileX, tileY].Ground1, out ux, out by, out height);
            // Ids below 2 are skipped. The sprite's bottom is aligned to the bottom of the
            // 32-pixel cell, so a height of 48 is drawn from y minus 16. Column ux selects a
            // 64-pixel frame.
            if (by > 1)
            {
                Draw(x, y + 32 - height, ux * 64, 0, 64, height, 1, by, true);
            }

            GetTileCodes(store.Low[tileX, tileY].Ground2, out ux, out by, out height);
            if (by > 1)
            {
                Draw(x, y + 32 - height, ux * 64, 0, 64, height, 1, by, true);
            }

            // Draw the wall tiles.

            int wallIndex;
            int layerHeight;
            int realHeight = y;

            GetLayerCodes(store.Low[tileX, tileY].Layer, out layerHeight, out wallIndex);

            while (wallIndex != 0)
            {
                // Each layer sits 96 pixels above the one below (128 wall height minus 32 cell
                // height).
                realHeight -= ViewTileWallHeight - ViewTileHeight;

                ux = store.High[wallIndex - 1].WallTileX;
                by = store.High[wallIndex - 1].WallTileY;
                // A wall whose id is outside wall.dat is drawn as 64 by 128.
                int wallWidth = 64;
                int wallHeight = 128;
                if ((by > 0) && (by < wall.Tiles.Length))
                {
                    wallWidth = (int)wall.Tiles[by].Width;
                    wallHeight = (int)wall.Tiles[by].Height;
                }

                if (by != 0)
                {
                    // The wall is centred on the 64-pixel cell and bottom-aligned to realHeight
                    // plus 128, so a 128-wide wall starts at x minus 32. Frame ux is taken at ux
                    // times the wall width.
                    Draw(x + 32 - wallWidth / 2, realHeight + 128 - wallHeight, ux * wallWidth, 0, wallWidth, wallHeight, 3, by, true);
                }

                // When Properties1 is 38, a second wall is drawn with id Properties2 plus
                // Properties3 times 256 (low byte and high byte) and frame Properties4. It is
                // placed like the first wall.
                if ((by > 0) && (by <= wall.Tiles.Length) && (store.High[wallIndex - 1].Properties1 == 38))
                {
                    ux = store.High[wallIndex - 1].Properties4;
                    by = store.High[wallIndex - 1].Properties2 + store.High[wallIndex - 1].Properties3 * 256;

                    wallWidth = 64;
                    wallHeight = 128;

                    if ((by > 0) && (by < wall.Tiles.Length))
                    {
                        wallWidth = (int)wall.Tiles[by].Width;
                        wallHeight = (int)wall.Tiles[by].Height;
                    }

                    if (by != 0)
                    {
                        Draw(x + 32 - wallWidth / 2, realHeight + 128 - wallHeight, ux * wallWidth, 0, wallWidth, wallHeight, 3, by, true);
                    }
                }
                
                // When Properties1 is 33, Properties2 and Properties3 form a ground code. Its
                // sprite is bottom-aligned with the wall's bottom edge at realHeight plus 128.
                if (store.High[wallIndex - 1].Properties1 == 33)
                {
                    GetTileCodes((UInt16)(store.High[wallIndex - 1].Properties2 + store.High[wallIndex - 1].Properties3 * 256), out ux, out by, out height);
                    if (by > 1)
                    {
                    Draw(x, realHeight + 128 - height, ux * 64, 0, 64, height, 1, by, true);
                }
                }

                // The floor is bottom-aligned to the layer's own 32-pixel cell at realHeight.
                GetTileCodes(store.High[wallIndex - 1].Floor, out ux, out by, out height);
                if (by > 1)
                {
                    Draw(x, realHeight + 32 - height, ux * 64, 0, 64, height, 1, by, true);
                }

                GetLayerCodes(store.High[wallIndex - 1].Layer, out layerHeight, out wallIndex);
            }
        }

        private void DrawMapTile(int tileX, int tileY, int x, int y)
        {
            switch (previewType)
            {
                case PreviewType.Web:
                case PreviewType.Game:
                    DrawMapTileDefault(tileX, tileY, x, y);
                    break;
                case PreviewType.RealtimePerspective:
                case PreviewType.RealtimeDiamond:
                    DrawMapTileRealtime(tileX, tileY, x, y);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Walks the grid along diagonals dy = x + y from 0 to 1023, so cells further back are
        /// drawn first and nearer ones over them. Each diagonal sits decY lower and starts decX
        /// further left, and each step in y along a diagonal moves ViewTileWidth right. Default
        /// example: startX is 16352, decX 32 and decY 16. Low[0,0] lands at (16352, 0); on diagonal
        /// 1, Low[0,1] lands at (16320, 16) and Low[1,0] at (16384, 16).
        /// </summary>
        private void DrawMap()
        {
            int startX = (ViewWidth * ViewXSections) / 2 - ViewTileWidth / 2;
            int startY = 0;
            int decX = (int)Math.Ceiling((float)ViewTileWidth / 2);
            int decY = (int)Math.Ceiling((float)ViewTileHeight / 2);

            for (int dy = 0; dy < 1024; ++dy)
            {
                for (int y = 0; y <= dy; ++y)
                {
                    int x = (dy - y);

                    if ((x >= 0) && (x <= 511) && (y >= 0) && (y <= 511))
                    {
                        int destX = startX + (y * ViewTileWidth);
                        int destY = startY;

                        // y is the first Low index. The whole map is drawn for every section, and
                        // Draw drops sprites that fall outside the current one.
                        DrawMapTile(y, x, destX, destY);
                    }
                }

                startX -= decX;
                startY += decY;
            }
        }

        /// <summary>
        /// Reads resource.vvv as pairs of 32-bit words, id then colour, until the stream ends. The
        /// top bit of the id selects the wall table and the rest is the tile id; ids 0 and 4096 or
        /// more are dropped. A later pair for the same id replaces the earlier brush, and a
        /// trailing partial pair ends the loop like a clean end.
        /// </summary>
        private void LoadTileColors()
        {
            string resourcePath = Path.Combine(GameDirectory, "resource.vvv");

            int colorCount = 4096;
            bool foundEnd  = false;

            using (BinaryReader reader = new BinaryReader(File.OpenRead(resourcePath)))
            {
                colorGround = new Brush[colorCount];
                colorWalls  = new Brush[colorCount];

                while (!foundEnd)
                {
                    try
                    {
                        uint index = reader.ReadUInt32();
                        uint color = reader.ReadUInt32();

                        uint tileIndex = (index & 0x7FFFFFFF);
                        bool wallTile  = ((index & 0x80000000) == 0x80000000);

                        if ((tileIndex >= 1) && (tileIndex < colorCount))
                        {
                            // Alpha is forced to opaque, so the file's top colour byte is ignored.
                            color |= 0xFF000000;

                            SolidBrush brush = new SolidBrush(Color.FromArgb((int)color));

                            if (wallTile)
                            {
                                colorWalls[tileIndex] = brush;
                            }
                            else
                            {
                                colorGround[tileIndex] = brush;
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        foundEnd = true;
                    }
                }
            }
        }

        private void Clear()
        {
            backBufferGraphics.Clear(Color.Black);
        }

        /// <summary>
        /// Fills in back-buffer coordinates without the view offset. Width and height grow by 1, so
        /// neighbouring cells overlap by one pixel.
        /// </summary>
        private void Fill(int x, int y, int width, int height, Brush color)
        {
            backBufferGraphics.FillRectangle(color, x, y, width + 1, height + 1);
        }

        /// <summary>
        /// Moves the rectangle into section coordinates and draws it only if it overlaps the
        /// section, so sprites outside the section are never loaded. Example: in the second Web
        /// section across, a sprite at x 8200 lands at 8.
        /// </summary>
        private void Draw(int x, int y, int srcX, int srcY, int width, int height, int group, int tile, bool transparent)
        {
            x -= ViewXOffset;
            y -= ViewYOffset;

            if ((tile >= 0) && (tile < 2048) &&
                (group >= 0) && (group < 12) &&
                (x + width >= 0) && (x < ViewWidth) &&
                (y + height >= 0) && (y < ViewHeight))
            {
                LoadSurface(group, tile);

                if (tiles[group, tile] != null)
                {
                    Rectangle rectangle = new Rectangle(x, y, width, height);

                    // Transparent draws skip pixels matching the black colour key.
                    if (transparent)
                    {
                        backBufferGraphics.DrawImage(tiles[group, tile], rectangle, srcX, srcY, width, height, GraphicsUnit.Pixel, transparency);
                    }
                    else
                    {
                        backBufferGraphics.DrawImage(tiles[group, tile], rectangle, srcX, srcY, width, height, GraphicsUnit.Pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Loads ArtDir\group\tile.Pc1 from the game folder into the cache once. A file that cannot
        /// be opened leaves the entry null. A file that fails to decode throws out of GetPreview.
        /// </summary>
        private void LoadSurface(int group, int tile)
        {
            if (tiles[group, tile] == null)
            {
                string file = Path.Combine(GameDirectory, string.Format("ArtDir\\{0}\\{1}.Pc1", group, tile));

                FileStream stream;

                try
                {
                    stream = File.OpenRead(file);
                }
                catch
                {
                    return;
                }

                tiles[group, tile] = PC1File.GetBitmap(stream);
            }
        }

        private void InitializeDrawing()
        {
            backBuffer         = new Bitmap(ViewWidth, ViewHeight, PixelFormat.Format32bppRgb);
            backBufferGraphics = Graphics.FromImage(backBuffer);
            // Holds at most 11 groups by 2048 tiles. It fills lazily and is released by Dispose.
            tiles              = new Bitmap[11, 2048];

            transparency = new ImageAttributes();
            transparency.SetColorKey(Color.Black, Color.Black);
        }

        public string GameDirectory
        {
            get
            {
                return gameDir;
            }
        }

        /// <summary>
        /// Builds a new composite on each call. The caller owns it, and Dispose does not release
        /// it.
        /// </summary>
        public Bitmap GetPreview()
        {
            compositeBuffer = new Bitmap(ViewXSections * ViewNewWidth, ViewYSections * ViewNewHeight, pixelType);
            compositeGraphics = Graphics.FromImage(compositeBuffer);

            // Nearest-neighbour is used when sections are copied without scaling; bicubic is used
            // when they are shrunk.
            if ((ViewWidth == ViewNewWidth) && (ViewHeight == ViewNewHeight))
            {
                compositeGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            }
            else
            {
                compositeGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            }

            compositeGraphics.Clear(Color.Black);

            for (int x = 0; x < ViewXSections; ++x)
            {
                for (int y = 0; y < ViewYSections; ++y)
                {
                    // The offsets must be set before DrawMap so Draw places sprites relative to
                    // this section.
                    ViewXOffset = x * ViewWidth;
                    ViewYOffset = y * ViewHeight;

                    Clear();

                    DrawMap();

                    Rectangle srcRect = new Rectangle(0, 0, ViewWidth + 1, ViewHeight + 1);
                    Rectangle destRect = new Rectangle(x * ViewNewWidth, y * ViewNewHeight, ViewNewWidth + 1, ViewNewHeight + 1);

                    compositeGraphics.DrawImage(backBuffer, destRect, srcRect, GraphicsUnit.Pixel);
                }
            }

            // Only the graphics object is released here, because compositeBuffer is returned.
            compositeGraphics.Dispose();

            return compositeBuffer;
        }

        /// <summary>
        /// Releases the back buffer, cached sprites and brushes but not the returned composite, so
        /// a preview stays usable after the command is disposed.
        /// </summary>
        public void Dispose()
        {
            backBufferGraphics.Dispose();
            backBuffer.Dispose();
            transparency.Dispose();

            foreach (Bitmap tile in tiles)
            {
                if (tile != null)
                {
                    tile.Dispose();
                }
            }

            // The brush tables exist only in the block modes.
            foreach (Brush[] colors in new Brush[][] { colorGround, colorWalls })
            {
                if (colors != null)
                {
                    foreach (Brush brush in colors)
                    {
                        if (brush != null)
                        {
                            brush.Dispose();
                        }
                    }
                }
            }
        }
    }
}
