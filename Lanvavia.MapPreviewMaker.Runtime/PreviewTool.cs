/*
 * Public entry point. It holds the game folder, taken from the current directory at construction,
 * and builds a new MakePreviewCommand for every preview, so the tables, map and sprites are read
 * again each time. The returned bitmap outlives the command and belongs to the caller. SavePreview
 * writes it and then disposes it. Previews requested without a format use 32bppArgb.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Lanvavia.MapPreviewMaker.Runtime
{
    public sealed class PreviewTool
    {
        private string mGameDirectory;

        public PreviewTool()
        {
            this.GameDirectory = System.Environment.CurrentDirectory;
        }

        public Bitmap GetPreview(string map, PreviewType type)
        {
            return GetPreview(map, type, PixelFormat.Format32bppArgb);
        }

        public Bitmap GetPreview(string map, PreviewType type, PixelFormat pixelFormat)
        {
            using (MakePreviewCommand command = new MakePreviewCommand(this.GameDirectory, map, type, pixelFormat))
            {
                return command.GetPreview();
            }
        }

        public void SavePreview(string map, string targetFile, PreviewType type)
        {
            using (Bitmap bitmap = GetPreview(map, type))
            {
                // Save picks the format from defaults, not from the file extension.
                bitmap.Save(targetFile);
            }
        }

        public void SavePreview(string map, string targetFile, PreviewType type, PixelFormat pixelFormat)
        {
            using (Bitmap bitmap = GetPreview(map, type, pixelFormat))
            {
                bitmap.Save(targetFile);
            }
        }

        public string GameDirectory
        {
            get
            {
                return this.mGameDirectory;
            }
            set
            {
                // Null is rejected here, while a missing folder shows up only when a preview opens
                // its files.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.mGameDirectory = value;
            }
        }
    }
}
