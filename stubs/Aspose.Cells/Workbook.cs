// Stand-in for Aspose.Cells, which needs a paid licence key: a workbook read from report HTML
// through HtmlAgilityPack and saved as .xls (NPOI's HSSF) or .xlsx (NPOI's XSSF).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Cells.Drawing;
using HtmlAgilityPack;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public enum SaveFormat { Excel97To2003, Xlsx }

    public class LoadOptions
    {
        /// <summary>
        /// The stub never reads these options; in Aspose.Cells this flag decides whether changes to
        /// cells are checked against Excel's limits.
        /// </summary>
        public bool CheckExcelRestriction = true;
    }

    public class XlsSaveOptions
    {
        public SaveFormat SaveFormat;

        public XlsSaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }
    }

    public class License
    {
        /// <summary>
        /// This stand-in holds no key that it could accept: every licence is refused.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The Aspose.Cells license is invalid: this stand-in refuses every key.");
        }
    }

    public class Worksheet
    {
        public String Name;
        public Cells Cells;
        public PictureCollection Pictures = new PictureCollection();

        internal Worksheet(String name)
        {
            Name = name;
            Cells = new Cells(this);
        }

        /// <summary>
        /// Widens the column to its longest line of text.
        /// </summary>
        public void AutoFitColumn(int column)
        {
            // Width here is a count of characters in the longest line, plus one. Aspose.Cells
            // measures the text in the cell's font instead.
            int longest = Cells.Used.Where(c => c.Column == column)
                .SelectMany(c => c.StringValue.Split('\n')).Select(s => s.Length).DefaultIfEmpty(0).Max();
            if (longest + 1 > Cells.Columns[column].Width)
                Cells.Columns[column].Width = longest + 1;
        }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public int Add()
        {
            Add(new Worksheet("Sheet" + (Count + 1)));
            return Count - 1;
        }
    }

    public class Workbook
    {
        public WorksheetCollection Worksheets = new WorksheetCollection();

        /// <summary>
        /// Reads HTML: each table row a row, each td or th a cell, colspan and rowspan a merged
        /// area, and each img whose file can be read a picture. An empty stream gives one empty
        /// sheet.
        /// </summary>
        public Workbook(Stream stream, LoadOptions options)
        {
            Worksheets.Add();
            // Whatever the stream holds is read as HTML text. Aspose.Cells, with default load
            // options, also detects and opens .xls and .xlsx streams through this constructor.
            String html = new StreamReader(stream).ReadToEnd();
            if (html.Length == 0)
                return;
            HtmlDocument dom = new HtmlDocument();
            dom.LoadHtml(html);
            int row = 0;
            String text = "";
            Load(dom.DocumentNode, Worksheets[0], ref row, ref text);
            PutText(Worksheets[0], ref row, ref text);
        }

        static readonly String[] Blocks = { "div", "p", "br", "li", "h1", "h2", "h3", "h4", "h5", "h6" };

        private void Load(HtmlNode node, Worksheet sheet, ref int row, ref String text)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Text)
                {
                    text += child.InnerText;
                }
                else if (child.Name == "table")
                {
                    PutText(sheet, ref row, ref text);
                    HashSet<long> taken = new HashSet<long>();
                    foreach (HtmlNode tr in child.SelectNodes("./tr|./thead/tr|./tbody/tr|./tfoot/tr") ?? Enumerable.Empty<HtmlNode>())
                        LoadRow(tr, sheet, row++, taken);
                }
                else if (child.NodeType == HtmlNodeType.Element && child.Name != "script" && child.Name != "style" && child.Name != "head")
                {
                    bool block = Blocks.Contains(child.Name);
                    if (block)
                        PutText(sheet, ref row, ref text);
                    Load(child, sheet, ref row, ref text);
                    if (block)
                        PutText(sheet, ref row, ref text);
                }
            }
        }

        /// <summary>
        /// Text outside tables becomes a row of one cell.
        /// </summary>
        private void PutText(Worksheet sheet, ref int row, ref String text)
        {
            String value = CellText(text);
            text = "";
            if (value.Length > 0)
                sheet.Cells[row++, 0].PutValue(value, true);
        }

        static String CellText(String html)
        {
            return HtmlEntity.DeEntitize(Regex.Replace(html, @"[ \t\r\n]+", " ")).Trim(' ');
        }

        private void LoadRow(HtmlNode tr, Worksheet sheet, int row, HashSet<long> taken)
        {
            int column = 0;
            foreach (HtmlNode td in tr.ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
            {
                while (taken.Contains(Cells.Key(row, column)))
                    column++;
                int columns = Math.Max(1, td.GetAttributeValue("colspan", 1));
                int rows = Math.Max(1, td.GetAttributeValue("rowspan", 1));
                for (int r = row; r < row + rows; r++)
                    for (int c = column; c < column + columns; c++)
                        taken.Add(Cells.Key(r, c));
                if (columns > 1 || rows > 1)
                    sheet.Cells.Merge(row, column, rows, columns);

                Cell cell = sheet.Cells[row, column];
                cell.PutValue(CellText(td.InnerText), true);
                String color = td.GetAttributeValue("bgcolor", null);
                Match css = Regex.Match(td.GetAttributeValue("style", ""), @"background(-color)?\s*:\s*(#[0-9a-fA-F]{3,6}|[a-zA-Z]+)");
                if (css.Success)
                    color = css.Groups[2].Value;
                try
                {
                    if (color != null)
                    {
                        Style style = cell.GetStyle();
                        style.BackgroundColor = System.Drawing.ColorTranslator.FromHtml(color);
                        cell.SetStyle(style);
                    }
                }
                catch (Exception)
                {
                }
                foreach (HtmlNode img in td.Descendants("img"))
                    AddPicture(sheet, row, column, img.GetAttributeValue("src", ""));
                column += columns;
            }
        }

        private void AddPicture(Worksheet sheet, int row, int column, String src)
        {
            Uri uri;
            String path = Uri.TryCreate(src, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : src;
            try
            {
                using (FileStream file = File.OpenRead(path))
                    sheet.Pictures.Add(row, column, file, 100, 100);
            }
            catch (Exception)
            {
                // A picture that can't be read is left out.
            }
        }

        public void Save(Stream stream, XlsSaveOptions options)
        {
            IWorkbook book = options.SaveFormat == SaveFormat.Xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            Dictionary<String, ICellStyle> styles = new Dictionary<String, ICellStyle>();
            foreach (Worksheet sheet in Worksheets)
            {
                ISheet target = book.CreateSheet(sheet.Name);
                foreach (Cell cell in sheet.Cells.Used)
                {
                    IRow row = target.GetRow(cell.Row) ?? target.CreateRow(cell.Row);
                    ICell result = row.CreateCell(cell.Column);
                    Style style = cell.GetStyle();
                    object value = cell.Value;
                    if (value is double)
                        result.SetCellValue((double)value);
                    else if (value is DateTime)
                    {
                        result.SetCellValue((DateTime)value);
                        if (style.Custom.Length == 0)
                            style.Custom = "m/d/yyyy";
                    }
                    else if (value is bool)
                        result.SetCellValue((bool)value);
                    else if (value != null)
                        result.SetCellValue((String)value);
                    result.CellStyle = StyleOf(book, styles, style);
                }
                foreach (KeyValuePair<int, double> height in sheet.Cells.heights.Where(h => h.Key >= 0))
                    (target.GetRow(height.Key) ?? target.CreateRow(height.Key)).HeightInPoints = (float)height.Value;
                foreach (KeyValuePair<int, double> width in sheet.Cells.widths.Where(w => w.Key >= 0))
                    target.SetColumnWidth(width.Key, (int)Math.Min(255 * 256, width.Value * 256));
                foreach (CellArea area in sheet.Cells.merged)
                    target.AddMergedRegion(new CellRangeAddress(area.StartRow, area.EndRow, area.StartColumn, area.EndColumn));
                if (sheet.Pictures.Count > 0)
                {
                    IDrawing drawing = target.CreateDrawingPatriarch();
                    foreach (Picture pic in sheet.Pictures)
                    {
                        IClientAnchor anchor = book.GetCreationHelper().CreateClientAnchor();
                        anchor.Row1 = pic.UpperLeftRow;
                        anchor.Col1 = pic.UpperLeftColumn;
                        bool jpeg = pic.Data.Length > 1 && pic.Data[0] == 0xFF && pic.Data[1] == 0xD8;
                        byte[] data = pic.Data;
                        if (!jpeg && !(data.Length > 1 && data[0] == 0x89 && data[1] == (byte)'P'))
                            data = ToPng(data);
                        IPicture picture = drawing.CreatePicture(anchor, book.AddPicture(data, jpeg ? PictureType.JPEG : PictureType.PNG));
                        picture.Resize(pic.WidthScale / 100.0, pic.HeightScale / 100.0);
                    }
                }
            }
            book.Write(stream, true);
        }

        static byte[] ToPng(byte[] data)
        {
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(data)))
            using (MemoryStream png = new MemoryStream())
            {
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                return png.ToArray();
            }
        }

        static readonly HSSFPalette Palette = new HSSFWorkbook().GetCustomPalette();

        static short ColorIndex(System.Drawing.Color color)
        {
            return Palette.FindSimilarColor(color.R, color.G, color.B).Indexed;
        }

        private static ICellStyle StyleOf(IWorkbook book, Dictionary<String, ICellStyle> styles, Style style)
        {
            // Only the number format, wrapping, bold, background colour and thin borders reach the
            // saved file. Each colour is rounded to the nearest entry of the .xls palette, even
            // when saving .xlsx. Aspose.Cells writes the whole style, including other border
            // lines, other font settings and exact colours in .xlsx.
            String key = style.Custom + "|" + style.IsTextWrapped + "|" + style.Font.IsBold + "|" + style.BackgroundColor.ToArgb() + "|"
                + String.Join(",", style.Borders.borders.Select(b => b.Key + ":" + b.Value.LineStyle + ":" + b.Value.Color.ToArgb()));
            ICellStyle result;
            if (styles.TryGetValue(key, out result))
                return result;
            result = book.CreateCellStyle();
            if (style.Custom.Length > 0)
                result.DataFormat = book.CreateDataFormat().GetFormat(style.Custom);
            result.WrapText = style.IsTextWrapped;
            if (style.Font.IsBold)
            {
                IFont font = book.CreateFont();
                font.IsBold = true;
                result.SetFont(font);
            }
            if (!style.BackgroundColor.IsEmpty)
            {
                result.FillForegroundColor = ColorIndex(style.BackgroundColor);
                result.FillPattern = FillPattern.SolidForeground;
            }
            foreach (KeyValuePair<BorderType, Border> b in style.Borders.borders.Where(b => b.Value.LineStyle == CellBorderType.Thin))
            {
                short color = ColorIndex(b.Value.Color);
                switch (b.Key)
                {
                    case BorderType.TopBorder: result.BorderTop = BorderStyle.Thin; result.TopBorderColor = color; break;
                    case BorderType.BottomBorder: result.BorderBottom = BorderStyle.Thin; result.BottomBorderColor = color; break;
                    case BorderType.LeftBorder: result.BorderLeft = BorderStyle.Thin; result.LeftBorderColor = color; break;
                    case BorderType.RightBorder: result.BorderRight = BorderStyle.Thin; result.RightBorderColor = color; break;
                }
            }
            styles[key] = result;
            return result;
        }
    }
}
