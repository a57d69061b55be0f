using System.Drawing;

using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace AnalyzerExportFramework
{
    /// <summary>
    /// Subclasses do their formatting in OnBuild, and Build returns the same worksheet that was
    /// passed in.
    /// </summary>
    public abstract class ExcelBuilder
    {
        protected Worksheet sheet;

        protected abstract void OnBuild();

        public ExcelBuilder(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Worksheet Build()
        {
            // Any exception from OnBuild is swallowed, so Build always returns the sheet, even
            // when it is only partly formatted.
            try { OnBuild(); }
            catch { }
            return sheet;
        }

        protected void adjustPictureInCell()
        {
            foreach (Picture pic in sheet.Pictures)
            {
                // get image cell position
                int r = pic.UpperLeftRow;

                // get the cell
                Row row = sheet.Cells.Rows[r];

                // convert from Pixel value to Point value, and add some space
                int height = (pic.Height * 72 / 96) + 4;
                // Pixels become points at 72/96 plus 4 points of padding, so a 96px picture needs
                // 76pt. The row only ever grows here; it never shrinks.
                if (height > row.Height)
                {
                    row.Height = height;
                }

                // adjust image position
                pic.Y = pic.Y + 2; // add some space vertically

                // get image cell position
                int c = pic.UpperLeftColumn;

                // get the cell
                Column col = sheet.Cells.Columns[c];

                // after put picture the cell has new width
                int width = pic.Width;
                // The column width is always set to the picture width, capped at 20, so a narrow
                // picture also makes its column narrower.
                if (width > 20)
                    width = 20;
                col.Width = width;

                //add borders
                Cell _cell = sheet.Cells[r, c];
                Style _style = _cell.GetStyle();
                    _style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                    _style.Borders[BorderType.TopBorder].Color = Color.LightGray;

                    _style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                    _style.Borders[BorderType.LeftBorder].Color = Color.LightGray;

                    _style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                    _style.Borders[BorderType.RightBorder].Color = Color.LightGray;

                    _style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                    _style.Borders[BorderType.BottomBorder].Color = Color.LightGray;
                _cell.SetStyle(_style);
            }

            // reset back the image resize ratio to 100%
            foreach (Picture pic in sheet.Pictures)
            {
                // This runs only after every picture's row and column have been resized.
                pic.HeightScale = 100;
                pic.WidthScale = 100;
            }
        }
    }
}
