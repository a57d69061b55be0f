// Stand-in for Aspose.Cells' cell style: what the project sets on a cell, written out by Workbook.Save.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Aspose.Cells
{
    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder }
    public enum CellBorderType { None, Thin }

    public class Border
    {
        public CellBorderType LineStyle;
        public Color Color;
    }

    public class BorderCollection
    {
        internal Dictionary<BorderType, Border> borders = new Dictionary<BorderType, Border>();

        public Border this[BorderType type]
        {
            get
            {
                Border border;
                if (!borders.TryGetValue(type, out border))
                {
                    border = new Border();
                    borders[type] = border;
                }
                return border;
            }
        }
    }

    /// <summary>
    /// Only boldness is held here, whereas Aspose.Cells' Font also carries name, size, colour and
    /// more.
    /// </summary>
    public class Font
    {
        public bool IsBold;
    }

    public class Style
    {
        public BorderCollection Borders = new BorderCollection();
        /// <summary>An Excel number format; empty for the general one.</summary>
        public String Custom = "";
        public bool IsTextWrapped;
        public Color BackgroundColor = Color.Empty;
        public Font Font = new Font();

        public Style Clone()
        {
            Style copy = new Style();
            foreach (KeyValuePair<BorderType, Border> b in Borders.borders)
                copy.Borders.borders[b.Key] = new Border { LineStyle = b.Value.LineStyle, Color = b.Value.Color };
            copy.Custom = Custom;
            copy.IsTextWrapped = IsTextWrapped;
            copy.BackgroundColor = BackgroundColor;
            copy.Font.IsBold = Font.IsBold;
            return copy;
        }
    }
}
