/*
 * Runs ExcelExporter end to end on small HTML report parts and reads the saved bytes back through
 * NPOI to check sheets, number formats, borders, merges and pictures. Each test builds ExportTask
 * values with Part and Table, passes them to Save, and inspects the IWorkbook that comes back.
 * Save gets its exporter from BehindLicence, which makes sure the refused licence has already been
 * met before the exporter that is actually used is constructed.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using Xunit;

namespace AnalyzerExportFramework.Tests
{
    public class ExcelExporterTests
    {
        // Currency "$", 3 integer places, 2 decimals, negative pattern "-$n": "$"#,##0.00;-"$"#,##0.00
        const String Money = "0\uF076$\uF0763\uF076.\uF076.\uF0762\uF0761\uF0760\uF076\uF0760\uF076";
        const String Percent = "1\uF076\uF0761\uF076.\uF076.\uF0761\uF0760\uF0760\uF076\uF0760\uF076";
        const String Legend = "<div legendItems=\"true\"><table><tr><td style=\"background-color:#ff0000\"></td><td>North</td></tr></table></div>";

        /// <summary>
        /// The first ExcelExporter in a process meets the refused licence; the code allows a second.
        /// </summary>
        static ExcelExporter BehindLicence(int enableMultiCPU)
        {
            // Only InvalidOperationException, the refused licence, is swallowed here; any other
            // exception from the first construction still fails the test.
            try
            {
                new ExcelExporter();
            }
            catch (InvalidOperationException)
            {
            }
            ExcelExporter exporter = new ExcelExporter();
            // Save passes -1; the multi-CPU test passes 1 and 2.
            exporter.EnableMultiCPU = enableMultiCPU;
            return exporter;
        }

        static ExportTask Part(String sheetName, String partName, String html)
        {
            // ImageDPI 72 feeds the picture sizing checked in the first test, where a 96-dpi pixel
            // size is turned into points.
            return new ExportTask { sheetName = sheetName, partName = partName, html = html, ImageDPI = 72 };
        }

        static IWorkbook Save(params ExportTask[] tasks)
        {
            // WorkbookFactory picks HSSF or XSSF from the bytes, so the workbook's type name shows
            // which format the exporter wrote.
            return WorkbookFactory.Create(new MemoryStream(BehindLicence(-1).Save(tasks)));
        }

        static String Table(params String[] rows)
        {
            // For example, Table("<td>a</td>", "<td>b</td>") gives
            // <table><tr><td>a</td></tr><tr><td>b</td></tr></table>.
            return "<table>" + String.Concat(rows.Select(r => "<tr>" + r + "</tr>")) + "</table>";
        }

        [Fact]
        public void TableSpecsGiveNumbersInTheirFormatAndTextHeaders()
        {
            // A real 40 by 30 pixel PNG is written to disk so that the background-image url in the
            // North row points at a file that can be read.
            String image = Path.Combine(Path.GetTempPath(), "cell-image.png");
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 30))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            IWorkbook book = Save(Part("s", "Sales", Table(
                "<td>##^table</td>",
                "<td colspan=\"2\">Sales by region</td><td>##^column</td>",
                "<td>##^row</td>",
                "<td>Region</td><td>Country</td><td>" + Money + "##^fmtSales</td><td>" + Percent + "##^fmtShare</td>",
                "<td>North</td><td>NO</td><td>1,234.5</td><td>0.25</td><td style=\"background-image:url(" + image + ")\"></td>",
                "<td>South</td><td>SE</td><td>-2,000</td><td>0.75</td>")));
            // Expected layout: sheet row 0 holds the title, row 1 the headers, row 2 North and row
            // 3 South. The HTML rows that hold only markers leave no sheet row.
            ISheet sheet = book.GetSheet("Sales");

            Assert.Equal("HSSFWorkbook", book.GetType().Name);
            // The title spans two columns in the HTML, yet no merged region is expected; the
            // border checks at the end of this test cover how it is drawn.
            Assert.Equal(0, sheet.NumMergedRegions);
            Assert.DoesNotContain(Enumerable.Range(0, 4).SelectMany(r => sheet.GetRow(r).Cells), c => c.ToString().Contains("##^"));
            ICell money = sheet.GetRow(3).GetCell(2);
            // The text -2,000 in the South row, column 2, is expected to arrive as the number
            // -2000.
            Assert.Equal(-2000, money.NumericCellValue);
            Assert.Equal("\"$\"#,##0.00;-\"$\"#,##0.00", money.CellStyle.GetDataFormatString());
            Assert.Equal(BorderStyle.Thin, money.CellStyle.BorderBottom);
            Assert.Equal(NPOI.HSSF.Util.HSSFColor.Grey25Percent.Index, money.CellStyle.BottomBorderColor);
            Assert.Equal("#,#.0%;(#,#.0%)", sheet.GetRow(3).GetCell(3).CellStyle.GetDataFormatString());
            Assert.Equal("Sales", sheet.GetRow(1).GetCell(2).StringCellValue);
            // A cell's background image becomes a picture in that cell, its row grown to hold it.
            NPOI.SS.UserModel.IClientAnchor anchor = ((NPOI.HSSF.UserModel.HSSFPicture)((NPOI.HSSF.UserModel.HSSFPatriarch)sheet.DrawingPatriarch).Children.Single()).ClientAnchor;
            Assert.Equal(new[] { 2, 4 }, new[] { anchor.Row1, anchor.Col1 });
            // The bitmap is 30 pixels high: 30 * 72 / 96 in integer arithmetic is 22, plus 4 gives
            // a row height of 26 points.
            Assert.Equal(30 * 72 / 96 + 4, sheet.GetRow(2).HeightInPoints);
            // The merged title keeps borders on its outer edges only.
            ICellStyle left = sheet.GetRow(0).GetCell(0).CellStyle, right = sheet.GetRow(0).GetCell(1).CellStyle;
            Assert.Equal(new[] { BorderStyle.Thin, BorderStyle.None, BorderStyle.Thin }, new[] { left.BorderLeft, left.BorderRight, left.BorderTop });
            Assert.Equal(new[] { BorderStyle.None, BorderStyle.Thin, BorderStyle.Thin }, new[] { right.BorderLeft, right.BorderRight, right.BorderBottom });
        }

        [Fact]
        public void RowTableKeysItsFormatsByRowAndXlsxIsAsked()
        {
            // With rtable1 the format specs sit in the first cell of each data row. Each value
            // therefore takes its row's format: 2,000 in the Sales row gets the money format, and
            // 0.5 in the Share row the percent one.
            ExportTask task = Part("s", "Rows", Table(
                "<td>##^rtable1</td>",
                "<td>##^row</td><td>##^column</td><td>2023</td><td>2024</td>",
                "<td>" + Money + "##^fmtSales</td><td>1,234.5</td><td>2,000</td>",
                "<td>" + Percent + "##^fmtShare</td><td>0.25</td><td>0.5</td>"));
            // This flag asks for .xlsx, which is checked through the XSSFWorkbook type name.
            task.IsExportExcel2007 = true;
            IWorkbook book = Save(task);
            ISheet sheet = book.GetSheet("Rows");

            Assert.Equal("XSSFWorkbook", book.GetType().Name);
            Assert.Equal("Sales", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(2000, sheet.GetRow(1).GetCell(2).NumericCellValue);
            Assert.Equal("\"$\"#,##0.00;-\"$\"#,##0.00", sheet.GetRow(1).GetCell(2).CellStyle.GetDataFormatString());
            Assert.Equal(0.5, sheet.GetRow(2).GetCell(2).NumericCellValue);
            Assert.Equal("#,#.0%;(#,#.0%)", sheet.GetRow(2).GetCell(2).CellStyle.GetDataFormatString());
        }

        [Fact]
        public void ChartIsItsTitleAndPicturesWithTheLegendUnlessImagesAreLeftOut()
        {
            ExportTask chart = Part("s", "Chart", "<p>chart</p>" + Legend);
            chart.convertToImage = true;
            ExportTask noImage = Part("s", "Hidden", "<p>chart</p>");
            noImage.convertToImage = true;
            noImage.IsExportExcelNoImage = true;
            IWorkbook book = Save(chart, noImage);

            // The second task is converted to an image but told to leave images out. It is
            // expected to produce no sheet, so only Chart remains.
            Assert.Equal(1, book.NumberOfSheets);
            ISheet sheet = book.GetSheet("Chart");
            Assert.Equal("Chart", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.True(book.GetFontAt(sheet.GetRow(0).GetCell(0).CellStyle.FontIndex).IsBold);
            Assert.Equal(2, ((NPOI.HSSF.UserModel.HSSFPicture)((NPOI.HSSF.UserModel.HSSFPatriarch)sheet.DrawingPatriarch).Children.Single()).ClientAnchor.Row1);
            // Two rows of title, then one picture and its gap row, then the legend.
            Assert.Equal("North", sheet.GetRow(4).GetCell(1).StringCellValue);
            // The legend's empty first cell carries the swatch colour as a solid fill.
            Assert.Equal(FillPattern.SolidForeground, sheet.GetRow(4).GetCell(0).CellStyle.FillPattern);
        }

        [Fact]
        public void DashboardStacksPartsOfOneSheetAndNamesAreCutCleanedAndNumbered()
        {
            // The two Board parts are expected to stack on one sheet with a blank row between
            // them: a, b, blank, c.
            ExportTask first = Part("Board", "One", Table("<td>a</td>", "<td>b</td>"));
            first.IsDashboard = true;
            IWorkbook book = Save(first, Part("Board", "Two", Table("<td>c</td>")), Part("A/very:long*sheet?name[that]goes-on", "Three", Table("<td>d</td>")));
            ISheet board = book.GetSheetAt(0);
            Assert.Equal("Board", board.SheetName);
            Assert.Equal(new[] { "a", "b", null, "c" }, Enumerable.Range(0, 4).Select(r => board.GetRow(r) == null ? null : board.GetRow(r).GetCell(0).StringCellValue));
            // Cleaning the name turns each of / : * ? [ ] into _, giving
            // A_very_long_sheet_name_that_goes-on. The first 27 characters of that, plus "...",
            // make the 30-character name expected here.
            Assert.Equal("A_very_long_sheet_name_that...", book.GetSheetAt(1).SheetName);

            book = Save(Part("s", "Sales", Table("<td>a</td>")), Part("s", "Sales", Table("<td>b</td>")));
            // A second part with the same name is expected to get "-1" appended.
            Assert.Equal(new[] { "Sales", "Sales-1" }, new[] { book.GetSheetAt(0).SheetName, book.GetSheetAt(1).SheetName });
        }

        [Fact]
        public void MultiCpuRethrowsAFailingLastTaskAndEndsWithNoTaskToRun()
        {
            // The same checks run with one thread and with two.
            foreach (int threads in new[] { 1, 2 })
            {
                ExportTask broken = Part("s", "Broken", "<p>chart</p><div legendItems=\"true\"><table>");
                broken.convertToImage = true;
                // The broken legend has an unclosed table and comes last, after a part that
                // succeeds. Its NullReferenceException is expected to come out of Save as it is,
                // not wrapped.
                Assert.Throws<NullReferenceException>(() => BehindLicence(threads).Save(new[] { Part("s", "Fine", Table("<td>a</td>")), broken }));
                // A part with empty HTML is expected to add no sheet, so the saved workbook has
                // none.
                Assert.Equal(0, WorkbookFactory.Create(new MemoryStream(BehindLicence(threads).Save(new[] { Part("s", "Empty", "") }))).NumberOfSheets);
            }
        }
    }
}
