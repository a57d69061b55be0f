// Stand-in for Aspose.Cells' pictures: an image placed at a cell, written out by Workbook.Save.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Cells.Drawing
{
    public class Picture
    {
        public int UpperLeftRow;
        public int UpperLeftColumn;
        /// <summary>Offset from the top of the cell, in pixels.</summary>
        public int Y;
        public int WidthScale = 100;
        public int HeightScale = 100;
        public bool IsLockAspectRatio = true;
        public bool IsLocked = true;
        internal byte[] Data;
        internal int OriginalWidth, OriginalHeight;

        /// <summary>In pixels, scaled.</summary>
        public int Width { get { return OriginalWidth * WidthScale / 100; } }
        public int Height { get { return OriginalHeight * HeightScale / 100; } }

        internal Picture CopyTo(int row)
        {
            Picture copy = (Picture)MemberwiseClone();
            copy.UpperLeftRow = row;
            return copy;
        }
    }

    public class PictureCollection : List<Picture>
    {
        /// <summary>
        /// Places the image at the cell, at the scales given in percent, and returns its index.
        /// </summary>
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
        {
            Picture pic = new Picture { UpperLeftRow = upperLeftRow, UpperLeftColumn = upperLeftColumn, WidthScale = widthScale, HeightScale = heightScale };
            MemoryStream copy = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(copy);
            pic.Data = copy.ToArray();
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(pic.Data)))
            {
                pic.OriginalWidth = image.Width;
                pic.OriginalHeight = image.Height;
            }
            Add(pic);
            return Count - 1;
        }
    }
}
