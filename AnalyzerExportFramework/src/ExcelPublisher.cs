/*
 * Assembles exported parts into one Aspose.Cells workbook, either one worksheet per part or, in
 * dashboard mode, several parts stacked down one worksheet per dashboard name. In normal mode each
 * part fills the current last sheet, which is then renamed, and a fresh empty sheet is appended.
 * In dashboard mode a new dashboard name appends the empty sheet first and fills the one before
 * it. Either way the last sheet stays empty, and Publish removes it. Parts arrive as rendered
 * images with an optional legend, or as a source worksheet whose rows are copied; callers add
 * every part through AddSheet and call Publish once at the end.
 */
using System;
using Aspose.Cells;
using System.IO;
using Aspose.Cells.Drawing;

namespace AnalyzerExportFramework {
    public class ExcelPublisher {
        private bool isDashboard = false;
        private Workbook book;
        private int dashboardSheetIndex = 0;
        /// <summary>
        /// Next free row on the current dashboard sheet; reset to 0 whenever a new dashboard sheet
        /// starts.
        /// </summary>
        private int dashboardRowIndex = 0;
        private String dashboardName = String.Empty;

        public ExcelPublisher(bool isDashboard) {
            this.isDashboard = isDashboard;
            LoadOptions opt = new LoadOptions();
            opt.CheckExcelRestriction = false;
            using (MemoryStream stream = new MemoryStream()) {
                book = new Workbook(stream, opt);
                if (book.Worksheets.Count > 0) {
                    // This initial sheet is the first placeholder that later parts fill and
                    // rename.
                    book.Worksheets[0].Name = "WorkbookEmptySheet";
                }
            }

        }
        /// <summary>
        /// Normal mode writes into the last sheet; dashboard mode writes into the sheet chosen by
        /// dashboardBegin, which sits just before the trailing placeholder.
        /// </summary>
        private int CurrentSheetIndex {
            get {
                if (isDashboard) {
                    return dashboardSheetIndex;
                }
                return book.Worksheets.Count - 1;
            }
        }
        public Workbook Publish(bool firstColumnAutoWidth) {
            foreach (Worksheet sheet in book.Worksheets) {
                // Column auto-fit is skipped for sheets whose last used row index is above 2000.
                if (sheet.Cells.MaxRow <= 2000) {
                    int startCol = sheet.Cells.MinColumn;
                    if (!firstColumnAutoWidth) {
                        // When false, the first used column keeps its width and fitting starts one
                        // column to the right.
                        startCol++;
                    }
                    for (int i = startCol; i <= sheet.Cells.MaxColumn; ++i) {
                        sheet.AutoFitColumn(i);
                    }
                }
            }


            // Drops the trailing placeholder, so Publish must run only once; a second call would
            // remove a sheet with content.
            book.Worksheets.RemoveAt(book.Worksheets.Count - 1);
            return book;
        }
        /// <summary>
        /// Static, so placeholder names keep counting across every publisher in the process and
        /// stay distinct.
        /// </summary>
        private static int sheetCounter = 0;
        private Worksheet CurrentSheet {
            get {
                return book.Worksheets[CurrentSheetIndex];
            }
        }
        private bool isSheetNameExist(String sheetName) {
            foreach (Worksheet sheet in book.Worksheets) {
                // Compared case-insensitively, as Excel treats sheet names.
                if (sheet.Name != null && sheet.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }
        private void SetSheetName(Worksheet sheet, String name) {
            try {
            // Excel caps sheet names at 31 characters; longer names become their first 27
            // characters plus "...", 30 characters in all.
            if (name.Length > 31) {
                name = name.Substring(0, 27) + "...";
            }
            name = name.Replace(';', '_');
            name = name.Replace(':', '_');
            name = name.Replace('\\', '_');
            name = name.Replace('/', '_');
            name = name.Replace('?', '_');
            name = name.Replace('*', '_');
            name = name.Replace('[', '_');
            name = name.Replace(']', '_');
            int index = 1;
            // Suffixes accumulate rather than replace: a taken "Sales" tries "Sales-1", then
            // "Sales-1-2", stopping after 1000 tries. The sheet's own current name also counts as
            // taken.
            while (isSheetNameExist(name)) {
                name = name + "-" + index;
                index++;
                if (index > 1000) {
                    break;
                }
            }
            // Any exception in this block is swallowed, and the sheet keeps its previous name.
            sheet.Name = name;
            } catch {
            }
        }
        private void addEmptySheet() {
            book.Worksheets.Add();
            book.Worksheets[book.Worksheets.Count - 1].Name = "AnalyzerEmptyPage" + (sheetCounter ++);
        }
        private int dashboardBegin(String sheetName) {
            // Consecutive parts with the same dashboard name stack on one sheet; a different name
            // starts a new sheet.
            if( !sheetName.Equals(this.dashboardName)) {
                addEmptySheet();
                // The newly added sheet becomes the trailing placeholder, and the former
                // placeholder just before it becomes the dashboard sheet; on the first call that
                // is the initial sheet at index 0.
                this.dashboardSheetIndex = book.Worksheets.Count - 2;
                this.dashboardRowIndex = 0;
                this.dashboardName = sheetName;
                SetSheetName(CurrentSheet, sheetName);
            }
            return this.dashboardRowIndex;
        }
        private void dashboardEnd(int rowCount) {
            // The extra 1 leaves a blank row between stacked parts.
            this.dashboardRowIndex += rowCount + 1;
        }
        public void AddSheet(String sheetName, String partName, MemoryStream[] images, Worksheet legendItem) {
            if (isDashboard) {
                int targetRow = dashboardBegin(sheetName);
                int count = copyFrom(images, targetRow, partName);
                dashboardEnd(count);
                if (legendItem != null) {
                    // The row count passed here is ignored in dashboard mode, because
                    // AddLegendItem places the legend from dashboardRowIndex instead.
                    AddLegendItem(legendItem, 0);
                }
            } else {
                int count = copyFrom(images, 0, partName);
                if (legendItem != null) {
                    AddLegendItem(legendItem, count);
                }
                SetSheetName(CurrentSheet, partName);
                addEmptySheet();
            }
        }
        private void AddLegendItem(Worksheet legendItem, int rowCount) {
            Worksheet sheet = CurrentSheet;
            if (isDashboard) {
                // After dashboardEnd, dashboardRowIndex - 1 is the blank separator row, so the
                // five legend rows start there and the index then moves past them.
                sheet.Cells.CopyRows(legendItem.Cells, 0, this.dashboardRowIndex - 1, 5);
                this.dashboardRowIndex += 5;
            } else {
                // The five legend rows go directly below the title and images, at the row count
                // copyFrom returned.
                sheet.Cells.CopyRows(legendItem.Cells, 0, rowCount, 5);
            }
        }
        /// <summary>
        /// Writes a bold title at targetRow, then puts each image at 100% scale in column 0,
        /// starting two rows below the title and two rows apart. With 3 images from row 10, the
        /// title is row 10, the pictures sit in rows 12, 14 and 16, and 8 is returned.
        /// </summary>
        private int copyFrom(MemoryStream[] images, int targetRow, String partName) {
            int index = targetRow;
            Worksheet sheet = CurrentSheet;
            Cell title = sheet.Cells[index, 0];
            title.Value = partName;
            Style style = title.GetStyle();
            style.Font.IsBold = true;
            title.SetStyle(style);
            index += 2;
            foreach (MemoryStream img in images) {
                int picIndex = sheet.Pictures.Add(index, 0, img, 100, 100);
                Picture picture = sheet.Pictures[picIndex];
                AdjustPictureCellSize(sheet, picture);
                index += 2;
            }
            return index - targetRow;
        }
        public void AddSheet(String sheetName, String partName, Worksheet sheet) {
            if (isDashboard) {
                int targetRow = dashboardBegin(sheetName);
                int count = copyFrom(sheet, targetRow);
                dashboardEnd(count);
            } else {
                copyFrom(sheet, 0);
                SetSheetName(CurrentSheet, partName);
                addEmptySheet();
            }
        }

        private int copyFrom(Worksheet srcSheet, int targetRow) {
            Worksheet sheet = CurrentSheet;
            // Covers the source's used range MinRow..MaxRow; for example, rows 2 to 9 give 8 rows,
            // placed from targetRow on.
            int count = srcSheet.Cells.MaxRow - srcSheet.Cells.MinRow + 1;
            sheet.Cells.CopyRows(srcSheet.Cells, srcSheet.Cells.MinRow, targetRow, count);
            return count;
        }
        protected void AdjustPictureCellSize(Worksheet sheet, Picture p) {
            int rowIndex = p.UpperLeftRow;
            Row r = sheet.Cells.Rows[rowIndex];
            // For example, a 200 px picture gives 200 × 72 / 96 + 4 = 154 points, the 4 points
            // serving as padding.
            double newHeight = (p.Height * 72.0 / 96.0) + 4; //96dpi to 72dpi
            // The row only grows, so taller content already in that row keeps its height.
            if (newHeight > r.Height) {
                r.Height = newHeight;
            }
            // Nudges the picture down by 2 inside its row, then frees the aspect ratio and resets
            // both scales to 100.
            p.Y += 2;

            p.IsLockAspectRatio = false;
            p.IsLocked = false;
            p.HeightScale = 100;
            p.WidthScale = 100;
        }
    }
}
