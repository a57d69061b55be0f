// Stand-in for Aspose.Cells, which needs a paid licence key: the cell model that the project
// calls, written from its callers. Workbook.cs reads HTML into it and writes it out through NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Cells.Drawing;

namespace Aspose.Cells
{
    public enum CellValueType { IsNull, IsBool, IsDateTime, IsNumeric, IsString, IsError }
    public enum ShiftType { Left }

    public struct CellArea
    {
        public int StartRow, StartColumn, EndRow, EndColumn;
    }

    public class Cell
    {
        internal int Row, Column;
        private object value;
        internal Style style;

        internal Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        internal bool IsUsed { get { return value != null || style != null; } }

        public object Value
        {
            get { return value; }
            set { PutValue(value); }
        }

        public String StringValue
        {
            // Here a number's text comes from the current culture and ignores the style's Custom
            // format, whereas Aspose.Cells returns a number as formatted by the cell's style.
            get { return value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture); }
        }

        public CellValueType Type
        {
            get
            {
                if (value == null) return CellValueType.IsNull;
                if (value is String) return CellValueType.IsString;
                if (value is DateTime) return CellValueType.IsDateTime;
                if (value is bool) return CellValueType.IsBool;
                return CellValueType.IsNumeric;
            }
        }

        public void PutValue(object value)
        {
            this.value = value == null || value is String || value is DateTime || value is bool
                ? value : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With isConverted, text that reads as an en-US number or date is stored as one.
        /// </summary>
        public void PutValue(String text, bool isConverted)
        {
            value = isConverted ? Parse(text) : text;
        }

        internal static object Parse(String text)
        {
            CultureInfo enUS = CultureInfo.GetCultureInfo("en-US");
            double number;
            DateTime date;
            if (text == null || text.Length == 0)
                return null;
            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, enUS, out number))
                return number;
            if (Regex.IsMatch(text, @"\d") && DateTime.TryParse(text, enUS, DateTimeStyles.None, out date))
                return date;
            return text;
        }

        public Style GetStyle()
        {
            return style == null ? new Style() : style.Clone();
        }

        public void SetStyle(Style style)
        {
            this.style = style.Clone();
        }

        internal void CopyFrom(Cell source)
        {
            value = source.value;
            style = source.style == null ? null : source.style.Clone();
        }
    }

    public class Row
    {
        private Cells cells;
        private int index;

        internal Row(Cells cells, int index)
        {
            this.cells = cells;
            this.index = index;
        }

        public double Height
        {
            get { double h; return cells.heights.TryGetValue(index, out h) ? h : 12.75; }
            set { cells.heights[index] = value; }
        }

        public bool IsBlank
        {
            get { return !cells.map.Values.Any(c => c.Row == index && c.Value != null); }
        }
    }

    public class Column
    {
        private Cells cells;
        private int index;

        internal Column(Cells cells, int index)
        {
            this.cells = cells;
            this.index = index;
        }

        public double Width
        {
            get { double w; return cells.widths.TryGetValue(index, out w) ? w : 8.43; }
            set { cells.widths[index] = value; }
        }
    }

    public class RowCollection
    {
        private Cells cells;

        internal RowCollection(Cells cells)
        {
            this.cells = cells;
        }

        /// <summary>
        /// The rows held: each row with a cell or a height. Reading cells[r, c] makes a cell there.
        /// </summary>
        public int Count
        {
            get { return cells.map.Values.Select(c => c.Row).Concat(cells.heights.Keys).Distinct().Count(); }
        }

        public Row this[int index]
        {
            get { return new Row(cells, index); }
        }
    }

    public class ColumnCollection
    {
        private Cells cells;

        internal ColumnCollection(Cells cells)
        {
            this.cells = cells;
        }

        public Column this[int index]
        {
            get { return new Column(cells, index); }
        }
    }

    public class Cells
    {
        internal Dictionary<long, Cell> map = new Dictionary<long, Cell>();
        internal Dictionary<int, double> heights = new Dictionary<int, double>();
        internal Dictionary<int, double> widths = new Dictionary<int, double>();
        internal List<CellArea> merged = new List<CellArea>();
        private Worksheet sheet;

        internal Cells(Worksheet sheet)
        {
            this.sheet = sheet;
            Rows = new RowCollection(this);
            Columns = new ColumnCollection(this);
        }

        public RowCollection Rows { get; private set; }
        public ColumnCollection Columns { get; private set; }

        internal static long Key(int row, int column)
        {
            return ((long)row << 20) | (uint)column;
        }

        public Cell this[int row, int column]
        {
            get
            {
                Cell cell;
                if (!map.TryGetValue(Key(row, column), out cell))
                {
                    cell = new Cell(row, column);
                    map[Key(row, column)] = cell;
                }
                return cell;
            }
        }

        internal IEnumerable<Cell> Used { get { return map.Values.Where(c => c.IsUsed); } }

        public int MinRow { get { return Used.Select(c => c.Row).DefaultIfEmpty(-1).Min(); } }
        public int MaxRow { get { return Used.Select(c => c.Row).DefaultIfEmpty(-1).Max(); } }
        public int MinColumn { get { return Used.Select(c => c.Column).DefaultIfEmpty(-1).Min(); } }
        public int MaxColumn { get { return Used.Select(c => c.Column).DefaultIfEmpty(-1).Max(); } }

        /// <summary>
        /// A copy, so that areas can be unmerged while it is walked.
        /// </summary>
        public ArrayList MergedCells
        {
            get { return new ArrayList(merged); }
        }

        internal void Merge(int row, int column, int rows, int columns)
        {
            merged.Add(new CellArea { StartRow = row, StartColumn = column, EndRow = row + rows - 1, EndColumn = column + columns - 1 });
        }

        public void UnMerge(int row, int column, int rows, int columns)
        {
            merged.RemoveAll(a => a.StartRow == row && a.StartColumn == column && a.EndRow == row + rows - 1 && a.EndColumn == column + columns - 1);
        }

        /// <summary>
        /// Moves every cell, height, merged area and picture that lies at row "from" or below by
        /// delta rows.
        /// </summary>
        private void ShiftRows(int from, int delta)
        {
            List<Cell> all = map.Values.ToList();
            map.Clear();
            foreach (Cell cell in all)
            {
                if (cell.Row >= from)
                    cell.Row += delta;
                map[Key(cell.Row, cell.Column)] = cell;
            }
            heights = heights.ToDictionary(h => h.Key >= from ? h.Key + delta : h.Key, h => h.Value);
            for (int i = 0; i < merged.Count; i++)
            {
                CellArea a = merged[i];
                if (a.StartRow >= from) a.StartRow += delta;
                if (a.EndRow >= from) a.EndRow += delta;
                merged[i] = a;
            }
            foreach (Picture pic in sheet.Pictures)
            {
                if (pic.UpperLeftRow >= from)
                    pic.UpperLeftRow += delta;
            }
        }

        public void DeleteRow(int row)
        {
            foreach (Cell cell in map.Values.Where(c => c.Row == row).ToList())
                map.Remove(Key(cell.Row, cell.Column));
            heights.Remove(row);
            sheet.Pictures.RemoveAll(p => p.UpperLeftRow == row);
            // An area of that row alone goes; a taller one loses the row.
            merged.RemoveAll(a => a.StartRow == row && a.EndRow == row);
            ShiftRows(row + 1, -1);
        }

        public void InsertRows(int row, int count)
        {
            ShiftRows(row, count);
        }

        /// <summary>
        /// shiftType is ignored and the remaining cells in those rows always move left, which
        /// matches Aspose.Cells for ShiftType.Left, the only value defined here.
        /// </summary>
        public void DeleteRange(int startRow, int startColumn, int endRow, int endColumn, ShiftType shiftType)
        {
            int width = endColumn - startColumn + 1;
            List<Cell> all = map.Values.ToList();
            map.Clear();
            foreach (Cell cell in all)
            {
                bool inRows = cell.Row >= startRow && cell.Row <= endRow;
                if (inRows && cell.Column >= startColumn && cell.Column <= endColumn)
                    continue;
                if (inRows && cell.Column > endColumn)
                    cell.Column -= width;
                map[Key(cell.Row, cell.Column)] = cell;
            }
        }

        /// <summary>
        /// Copies count rows of source from sourceRow to destinationRow here: values, styles,
        /// heights, merged areas and pictures.
        /// </summary>
        public void CopyRows(Cells source, int sourceRow, int destinationRow, int count)
        {
            int delta = destinationRow - sourceRow;
            Func<int, bool> inRange = r => r >= sourceRow && r < sourceRow + count;
            foreach (Cell cell in source.map.Values.Where(c => inRange(c.Row)).ToList())
                this[cell.Row + delta, cell.Column].CopyFrom(cell);
            foreach (KeyValuePair<int, double> h in source.heights.Where(h => inRange(h.Key)).ToList())
                heights[h.Key + delta] = h.Value;
            foreach (CellArea a in source.merged.Where(a => inRange(a.StartRow)).ToList())
                Merge(a.StartRow + delta, a.StartColumn, a.EndRow - a.StartRow + 1, a.EndColumn - a.StartColumn + 1);
            foreach (Picture pic in source.sheet.Pictures.Where(p => inRange(p.UpperLeftRow)).ToList())
                sheet.Pictures.Add(pic.CopyTo(pic.UpperLeftRow + delta));
        }
    }
}
