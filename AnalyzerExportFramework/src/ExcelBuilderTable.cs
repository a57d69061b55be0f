/*
 * Turns a sheet loaded from exported table HTML into the final table layout by reading marker text
 * in the cells, deleting the markers and restyling every cell. OnBuild first drops blank rows and
 * trims the top-left corner. It then finds the table marker (column mode) or the rtable marker
 * (row mode), the row markers and the column marker, and records tableStart, rowStart and
 * columnStart. Formats named by "##^fmt" cells are stored by index in formats, and FormatTable
 * applies them per column or per row through FormatCell. Order matters: each marker deletion
 * shifts later rows or cells, so all positions are read before formatting, unmerging and picture
 * fitting use them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace AnalyzerExportFramework
{
    public class ExcelBuilderTable:ExcelBuilder
    {
        /// <summary>
        /// Number formats keyed by column index in column mode and by row index in row mode.
        /// </summary>
        private List<ExcelFormat> formats = new List<ExcelFormat>();
        /// <summary>
        /// Index at which the table marker row was deleted, so it now holds the row that followed
        /// the marker. Stays -1 when neither table marker is found.
        /// </summary>
        private int tableStart = -1;
        /// <summary>
        /// In column mode this is a row index taken from the row markers. In row mode it is set to
        /// one less than the column where "##^row" was found, or from the norow marker row.
        /// </summary>
        private int rowStart = -1;
        /// <summary>
        /// Column where the "##^column" cell stood. FormatCell treats cells left of it as label
        /// cells.
        /// </summary>
        private int columnStart = -1;
        /// <summary>
        /// Set to true whenever the "##^table" marker is absent.
        /// </summary>
        private bool measuresOnRow = false;
        /// <summary>
        /// Lets FormatCell turn numeric text into numbers in row mode. Set only when the text after
        /// the table marker is exactly "1".
        /// </summary>
        private bool exportFormatCellAsNumber = false;

        public ExcelBuilderTable(Worksheet sheet) : base(sheet)
        {
        }

        /// <summary>
        /// Null or any other text leaves the flag unchanged, so this call never resets it to false.
        /// </summary>
        private void setExportFormatCellAsNumber(String value)
        {
            if (value != null && value.Equals("1"))
                exportFormatCellAsNumber = true;
        }

        protected override void OnBuild()
        {
            // A negative value skips format reading. Example: in column mode with neither row
            // marker present, findRow returns -1, rowStart becomes -2, formatStart becomes -2 and
            // findFormatter is not called.
            int formatStart = -1;

            // Runs before any marker search, so the positions returned afterwards match the sheet
            // without its blank rows.
            removeEmptyRows();

            String value = null;
            // value receives whatever follows the marker text in that cell; it is used later for
            // the number flag.
            tableStart = startWithRow("##^table", out value);
            if (tableStart == -1)
            {
                // Row mode is chosen as soon as "##^table" is missing, whether or not "##^rtable"
                // is found.
                tableStart = startWithRow("##^rtable",out value);
                this.measuresOnRow = true;
                // Searches every cell, not just the first column, and returns a column index. The
                // tag is cut out of the cell's text, but the cell itself stays.
                rowStart = findMeasureOnRowColumn("##^row");
                if (rowStart == -1)
                {
                    // findRow deletes the norow marker row, so the row above it becomes rowStart,
                    // and formats are read from column 1.
                    rowStart = findRow("##^norow") - 1;
                    formatStart = 1;
                }
                else
                {
                    // Formats are read from the tagged column itself, and rowStart becomes the
                    // column before it.
                    formatStart = rowStart;
                    rowStart = rowStart - 1;
                }
                    
            }
            else
            {
                // findRow deletes the marker row, so the returned index holds the row that
                // followed it, and formats are read from that row. Example: "##^row" at row 2 is
                // deleted, the old row 3 moves up to 2, and rowStart and formatStart are both 2.
                rowStart = findRow("##^row");
                // Without "##^row" the norow marker row is deleted, and the row above it counts as
                // the header row.
                if (rowStart == -1)
                    rowStart = findRow("##^norow") - 1;
                formatStart = rowStart;
            }
            if (formatStart >= 0)
                this.findFormatter(formatStart);

            // Called after both branches because value may come from either table marker. With no
            // marker it stays null and the flag stays false.
            setExportFormatCellAsNumber(value);

            // Read after the row markers are deleted and the format tags stripped, so the column
            // index matches the final layout. It is -1 when the marker is absent.
            columnStart = this.findColumn("##^column");

            // Formatting runs before unmergeCell, which then rewrites the borders of merged areas
            // over those set here.
            this.FormatTable();
            this.unmergeCell();
            this.adjustPictureInCell();
        }

        private void findFormatter(int formatStart)
        {
            // Row mode reads one cell per row from column formatStart and keys each format by row.
            // Column mode reads one cell per column from row formatStart and keys it by column.
            if (this.measuresOnRow)
            {
                for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
                {
                    Cell cell = sheet.Cells[r,formatStart];
                    this.findFormatter(cell,r);
                }
            }
            else
            {
                for (int c = sheet.Cells.MinColumn; c <= sheet.Cells.MaxColumn; c++)
                {
                    Cell cell = sheet.Cells[formatStart,c];
                    this.findFormatter(cell, c);
                }
            }
        }

        /// <summary>
        /// Splits a cell such as "0.00##^fmtSales" into the format "0.00", stored under
        /// formatIndex, and the visible text "Sales", which is written back to the cell.
        /// </summary>
        private void findFormatter(Cell cell, int formatIndex)
        {
            if (cell.Value != null)
            {
                string cv = cell.Value.ToString();
                string formatter = "##^fmt";
                int pos = cv.IndexOf(formatter);
                if (pos != -1)
                {
                    string format = cv.Substring(0,pos);
                    // A format that ExcelFormat rejects is dropped, but the marker is still
                    // stripped from the cell text below.
                    try
                    {
                        ExcelFormat ef = new ExcelFormat(formatIndex, format);
                        this.formats.Add(ef);
                    }
                    catch (Exception)
                    {
                    }
                    // Only the first marker splits the text. Anything after it, including a second
                    // marker, stays in the cell.
                    int start = pos + formatter.Length;
                    cv = cv.Substring(start, cv.Length - start);
                    cell.Value = cv;
                }
            }
        }

        /// <summary>
        /// Checks only the first used column, matches by prefix and deletes the first matching row.
        /// The returned index then holds the row that followed it.
        /// </summary>
        private int startWithRow(string tag, out String value)
        {
            value = null;
            for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
            {
                Cell cell  = sheet.Cells[r,sheet.Cells.MinColumn];
                if (cell.Value != null && cell.Value.ToString().StartsWith(tag))
                {
                    sheet.Cells.DeleteRow(r);
                    value = cell.Value.ToString().Remove(0, tag.Length);
                    return r;
                }

            }
            return -1;

        }

        /// <summary>
        /// Like startWithRow, but the first-column cell must equal the tag exactly. The matching
        /// row is deleted.
        /// </summary>
        private int findRow(string tag)
        {
            for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
            {
                Cell cell  = sheet.Cells[r,sheet.Cells.MinColumn];
                // Equals on the stored value matches only a string cell whose whole text is the
                // tag.
                if (cell.Value != null && cell.Value.Equals(tag))
                {
                    sheet.Cells.DeleteRow(r);
                    return r;
                }

            }
            return -1;

        }

        /// <summary>
        /// Scans row by row, left to right, and stops at the first cell whose text contains the tag
        /// anywhere. The cell keeps the rest of its text; only the column is returned.
        /// </summary>
        private int findMeasureOnRowColumn(string tag)
        {
            for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
            {
                for (int c = sheet.Cells.MinColumn; c <= sheet.Cells.MaxColumn; c++)
                {
                    Cell cell = sheet.Cells[r, c];
                    if ( cell.StringValue != null && cell.StringValue.IndexOf(tag)!=-1)
                    {
                        cell.Value = cell.StringValue.Replace(tag, "");
                        return c;
                    }
                }

            }
            return -1;
        }

        /// <summary>
        /// Scans the whole used range for a cell exactly equal to the tag and deletes only that
        /// cell, shifting the rest of its row one place left. The returned column is where the
        /// marker stood.
        /// </summary>
        private int findColumn(string tag)
        {
            for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
            {
                for (int c = sheet.Cells.MinColumn; c <= sheet.Cells.MaxColumn; c++)
                {
                    Cell cell = sheet.Cells[r, c];
                    if (cell.Value != null && cell.Value.Equals(tag))
                    {
                        sheet.Cells.DeleteRange(r,c,r,c,ShiftType.Left);
                        return c;
                    }
                }

            }
            return -1;

        }

        /// <summary>
        /// Makes up to four passes, each deleting only the first blank row found, so at most four
        /// blank rows are removed. The break restarts the scan because DeleteRow moves the later
        /// rows up.
        /// </summary>
        private void removeEmptyRows()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int r = 0; r < sheet.Cells.Rows.Count; r++)
                {
                    if (sheet.Cells.Rows[r].IsBlank)
                    {
                        sheet.Cells.DeleteRow(r);
                        break;
                    }
                }
            }

            // trim wide space
            for (int r = 0; r < 5; r++)
            {
                for (int c = 0; c < 5; c++)
                {
                    Cell cell = sheet.Cells[r, c];
                    if (cell.Value != null)
                    {
                        cell.Value = cell.Value.ToString().Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Linear search: if several formats share an index, the first one added wins. Null makes
        /// FormatCell treat the cell like a label cell.
        /// </summary>
        private ExcelFormat findFormat(int col)
        {
            foreach (ExcelFormat ef in this.formats)
            {
                if ( ef.Index == col)
                    return ef;
            }
            return null;
        }

        private void adjustPicture()
        {
            foreach (Picture pic in sheet.Pictures)
            {
                // get image cell position
                int r = pic.UpperLeftRow;

                // get the cell
                Row row = sheet.Cells.Rows[r];

                // convert from Pixel value to Point value, and add some space
                int height = (pic.Height * 72 / 96) + 4;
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
                pic.HeightScale = 100;
                pic.WidthScale = 100;
            }
        }

        /// <summary>
        /// Splits each merged area back into single cells and gives it a thin light gray outline.
        /// The first row gets a top border, the last row a bottom border and the outer columns side
        /// borders. Inner bottom, left and right borders are cleared, and inner top borders are
        /// left as they were.
        /// </summary>
        private void unmergeCell()
        {
            // One exception ends the whole loop, so any areas after the failing one stay merged.
            try
            {
                foreach (CellArea area in sheet.Cells.MergedCells)
                {
                    // UnMerge takes row and column counts, so an area spanning rows 2 to 4 gives 3
                    // rows.
                    sheet.Cells.UnMerge(area.StartRow, area.StartColumn, area.EndRow - area.StartRow + 1, area.EndColumn - area.StartColumn + 1);
                    for (int r = area.StartRow; r <= area.EndRow; r++)
                    {
                        for (int c = area.StartColumn; c <= area.EndColumn; c++)
                        {
                            Cell cell = sheet.Cells[r, c];
                            Style style = cell.GetStyle();
                            Border border = style.Borders[BorderType.TopBorder];
                            if (r == area.StartRow) // border the first row
                            {
                                border.LineStyle = CellBorderType.Thin;
                                border.Color = Color.LightGray;
                            }
                            border = style.Borders[BorderType.BottomBorder];
                            if (r == area.EndRow) // border the last row
                            {
                                border.LineStyle = CellBorderType.Thin;
                                border.Color = Color.LightGray;
                            }
                            else
                            {
                                border.LineStyle = CellBorderType.None;
                            }
                            border = style.Borders[BorderType.LeftBorder];
                            if (c == area.StartColumn) // border the first column
                            {
                                border.LineStyle = CellBorderType.Thin;
                                border.Color = Color.LightGray;
                            }
                            else
                            {
                                border.LineStyle = CellBorderType.None;
                            }
                            border = style.Borders[BorderType.RightBorder];
                            if (c == area.EndColumn) // border the last column
                            {
                                border.LineStyle = CellBorderType.Thin;
                                border.Color = Color.LightGray;
                            }
                            else
                            {
                                border.LineStyle = CellBorderType.None;
                            }
                            cell.SetStyle(style);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // already unmerged
            }
        }

        private void FillRowHeaderText()
        {
            if (this.measuresOnRow)
            {
                for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
                {
                    for (int c = sheet.Cells.MinColumn; c <= sheet.Cells.MaxColumn; c++)
                    {
                        this.FillRowHeaderTextCell(r, c);
                    }
                }
            }
        }

        private void FillRowHeaderTextCell(int row, int col)
        {
                Cell cell = sheet.Cells[row, col];
                if (col < this.columnStart && row > this.rowStart && cell.Value == null)
                {
                    Style style = cell.GetStyle();
                    if (style.BackgroundColor.Name.Equals("fdfff0"))
                    {
                        this.copyTextFromAboveCell(cell,row,col,"fdfff0");
                        return;
                    }
                    if (style.BackgroundColor.Name.Equals("dde9f3"))
                    {
                        this.copyTextFromAboveCell(cell, row, col,"dde9f3");
                        return;
                    }
                }
        }

        private void copyTextFromAboveCell(Cell target,int row, int col, string color)
        {
            if (row-1 > 0 )
            {
                Cell above = sheet.Cells[row-1,col];
                if (above.Value != null)
                {
                    Style style = above.GetStyle();
                    if (style != null)
                    {
                        String cellColor = style.BackgroundColor.Name;
                        if (cellColor.Equals(color))
                        {
                            target.PutValue(above.Value);
                            target.SetStyle(style);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every cell in the used range goes through FormatCell. Row mode looks up one format per
        /// row and applies it across that row; column mode looks up one per column and applies it
        /// down the column.
        /// </summary>
        private void FormatTable()
        {
            if (this.measuresOnRow)
            {
                for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
                {
                    ExcelFormat ef = this.findFormat(r);
                    for (int c = sheet.Cells.MinColumn; c <= sheet.Cells.MaxColumn; c++)
                    {
                        this.FormatCell(r, c, ef);
                    }
                }
            }
            else
            {
                for (int c = sheet.Cells.MinColumn; c <= sheet.Cells.MaxColumn; c++)
                {
                    ExcelFormat ef = this.findFormat(c);
                    for (int r = sheet.Cells.MinRow; r <= sheet.Cells.MaxRow; r++)
                    {
                        this.FormatCell(r, c, ef);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a thin light gray border on all four sides of the given style. The caller still has
        /// to call SetStyle.
        /// </summary>
        private void fillStyle(Style style)
        {
            style.Borders[BorderType.BottomBorder].Color = Color.LightGray;
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

            style.Borders[BorderType.TopBorder].Color = Color.LightGray;
            style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;

            style.Borders[BorderType.RightBorder].Color = Color.LightGray;
            style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;

            style.Borders[BorderType.LeftBorder].Color = Color.LightGray;
            style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
        }

        /// <summary>
        /// Removes one trailing "&amp;nbsp;" (six characters), turns "&amp;lt;" and "&amp;gt;" back
        /// into angle brackets and stores the result as plain text. Example: "a &amp;lt;
        /// b&amp;nbsp;" first becomes "a &amp;lt; b", then "a &lt; b".
        /// </summary>
        private void checkNbsp(Cell cell)
        {
            string str = cell.StringValue;
            if (str != null)
            {
                if (str.EndsWith("&nbsp;"))
                {
                    str = str.Substring(0, str.Length - 6);
                    cell.PutValue(str, false);
                }
                if (str.IndexOf("&lt;") != -1 || str.IndexOf("&gt;") != -1)
                {
                    string newValue = str.Replace("&lt;", "<").Replace("&gt;", ">");
                    cell.PutValue(newValue, false);
                }
            }
        }

        /// <summary>
        /// Null or empty cells are skipped. The all flag marks header and label cells: they get
        /// entity cleanup and borders but no stored format, while other cells with a known format
        /// get that format's style.
        /// </summary>
        private void FormatCell(int row, int col, ExcelFormat format)
        {
            Cell cell = sheet.Cells[row, col];
            if (cell.Value != null)
            {
                string txt = cell.Value.ToString();
                if (txt.Length > 0)
                {
                    Style style = cell.GetStyle();

                    // wrap all text in row after columnStart and column > row
                    bool all = false;
                    // When tableStart is -1, every row passes this check.
                    if (row >= this.tableStart)
                    {
                        if (this.measuresOnRow)
                        {
                            // Row mode: the column just before columnStart, below rowStart, holds
                            // the wrapped row labels.
                            if (col == this.columnStart - 1 && row > this.rowStart)
                            {
                                style.IsTextWrapped = true;
                                all = true;
                            }
                        }
                        else
                        {
                            // Column mode: on the rowStart row, the headers from columnStart
                            // rightwards are wrapped.
                            if (col >= this.columnStart && row == this.rowStart)
                            {
                                style.IsTextWrapped = true;
                                all = true;
                            }
                        }
                        // Cells left of columnStart, or at or above rowStart, are labels too. When
                        // columnStart is -1, no column is left of it.
                        if (col < this.columnStart)
                            all = true;
                        if (row <= this.rowStart)
                            all = true;
                    }

                    bool text = false;
                    // A "##T^" tag keeps the cell as text. The tag is removed, the rest is stored
                    // without conversion, and the number conversion below is skipped.
                    if (txt.IndexOf("##T^") != -1)
                    {
                        txt = txt.Replace("##T^", "");
                        cell.PutValue(txt, false);
                        text = true;
                    }
                    // A value longer than 15 characters that contains " 12:00:00 AM" loses those
                    // 12 characters, so only the text before the time remains.
                    if (txt.Length > 15)
                    {
                        int findIndex = txt.IndexOf(" 12:00:00 AM");
                        if (findIndex != -1)
                        {
                            txt = txt.Remove(findIndex, 12);
                            cell.PutValue(txt, false);
                        }
                    }
                    // cell.Type is read after the PutValue calls above, so a tagged or
                    // time-stripped value is a string by this point.
                    if (!all && format != null)
                    {
                        format.ApplyStyle(style);
                        
                        switch (cell.Type)
                        {
                            case CellValueType.IsNull:
                                break;
                            case CellValueType.IsBool:
                                break;
                            // Dates are written back as text and the custom number format is
                            // cleared, so the sheet shows the text and not a formatted date.
                            case CellValueType.IsDateTime:
                                cell.PutValue(txt, false);
                                style.Custom = "";
                                break;
                            case CellValueType.IsNumeric:
                                break;
                            case CellValueType.IsString:
                                // In row mode, untagged strings in data columns within rows rowStart
                                // to 5 become numbers only when the table marker carried "1".
                                // PutValue with true lets Aspose convert them.
                                if (!text && this.measuresOnRow && col >= this.columnStart && row >= this.rowStart && row <= 5 && exportFormatCellAsNumber)
                                {
                                        double value = 0;
                                        // Parsing follows the thread culture, which
                                        // ExcelAsync.Convert sets to en-US, so "1,234.5" parses
                                        // and "1.234,5" does not.
                                        if (double.TryParse(txt, out value))
                                        {
                                            // Passing true asks Aspose to convert the text, so a
                                            // numeric string becomes a number cell.
                                            cell.PutValue(txt, true);
                                        }
                                        else
                                        {
                                            cell.PutValue(txt, false);
                                        }
                                }
                                else
                                {
                                    cell.PutValue(txt, false);
                                }
                                break;
                            case CellValueType.IsError:
                                break;
                        }
                    }
                    else
                    {
                        // Label cells, and data cells without a format, get entity cleanup or
                        // number conversion and then a full border.
                        switch (cell.Type)
                        {
                            case CellValueType.IsNull:
                                break;
                            case CellValueType.IsBool:
                                break;
                            case CellValueType.IsDateTime:
                                // Dates in label cells keep their value and only get entity
                                // cleanup. Other dates become text with no custom format.
                                if (all)
                                {
                                    checkNbsp(cell);
                                }
                                else
                                {
                                    cell.PutValue(txt, false);
                                    style.Custom = "";
                                }
                                break;
                            case CellValueType.IsNumeric:
                                break;
                            case CellValueType.IsString:
                                if (all)
                                {
                                    checkNbsp(cell);
                                }
                                else
                                {
                                    // Only the top-left 5 by 5 block is converted. Example: "42"
                                    // at row 1, column 1 becomes the number 42, while "42" at row
                                    // 6 stays text.
                                    if (!text && row < 5 && col < 5)
                                    {
                                        double value = 0;
                                        if (double.TryParse(txt, out value))
                                        {
                                            cell.PutValue(value);
                                        }
                                    }
                                }
                                break;
                            case CellValueType.IsError:
                                break;
                        }
                        // Only this branch adds the light gray borders here; cells in the
                        // formatted branch get none from this method.
                        this.fillStyle(style);
                    }
                    // Writes back the wrap, format and border changes made on the style taken at
                    // the start.
                    cell.SetStyle(style);
                }
            }
        }
    }
}
