/*
 * Converts an HTML fragment or document into an Aspose workbook and keeps its first worksheet in
 * Sheet, with any load failure message left in Error. processHtml wraps a fragment in a full
 * document, moving its style blocks into the head, and rewrites every td tag through the nested
 * sizzers before loading. RearrangeLegendItem then reflows a loaded two-column list into a grid
 * five rows high.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace AnalyzerExportFramework
{
    public class ExcelConverter
    {
        public String Error;
        public Workbook Book;
        public Worksheet Sheet;
        /// <summary>
        /// Both counters start at zero and are never reset, so one RearrangeLegendItem call per
        /// instance is assumed.
        /// </summary>
        int destRowIndex;
        int destColumnIndex;

        /// <summary>
        /// Returns false with Error unset when the workbook loads but has no sheets; Book is still
        /// assigned in that case.
        /// </summary>
        public bool Run(String html)
        {
            html = processHtml(html);

            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(html)))
            {
                try
                {
                    LoadOptions opts = new LoadOptions();
                    opts.CheckExcelRestriction = false;

                    Book = new Workbook(stream, opts);
                    if (Book.Worksheets.Count > 0)
                    {
                        Sheet = Book.Worksheets[0];
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                }
                return false;
            }
        }

        private String processHtml(String html)
        {
            // Only input that starts with exactly lowercase "<html>" skips wrapping. Anything
            // else, including input with leading spaces, has its style blocks moved into a new
            // head.
            if (html.Length < 6 || !html.Substring(0, 6).Equals("<html>"))
            {
                StyleSizzer styleSizzer = new StyleSizzer();
                html = styleSizzer.run(html);

                StringBuilder txt = new StringBuilder();
                txt.Append("<html><head>");
                txt.Append(styleSizzer.css);
                txt.Append("</head><body>");
                txt.Append(html);
                txt.Append("</body></html>");
                html = txt.ToString();
            }
            // This runs on every input. Each cell background image becomes an <img>, and each
            // text-indent becomes leading &nbsp; spaces.
            TdBackImageSizzer backImageSizzer = new TdBackImageSizzer();
            html = backImageSizzer.run(html);

            return html;
        }


        public void RearrangeLegendItem()
        {
            // The count is taken before five blank rows are inserted at the top, so rows 5 to
            // maxRow-1 are the original rows moved down.
            int maxRow = Sheet.Cells.Rows.Count+5;
            Sheet.Cells.InsertRows(0, 5);

            for (int i = 5; i < maxRow; i++)
            {
                putInLegend(i);
            }
        }

        /// <summary>
        /// Copies only the style of column 0 and the value of column 1 into the next slot. Slots
        /// fill five rows down a column pair, then move two columns right. Example: with 7 items,
        /// items 0 to 4 land in columns 0 and 1, and items 5 and 6 in rows 0 and 1 of columns 2 and
        /// 3.
        /// </summary>
        private void putInLegend(int srcRowIndex)
        {
            Style style = Sheet.Cells[srcRowIndex, 0].GetStyle();
            Sheet.Cells[destRowIndex, destColumnIndex].SetStyle(style);
            Sheet.Cells[destRowIndex, destColumnIndex + 1].PutValue(Sheet.Cells[srcRowIndex, 1].Value);
            Style style2 = Sheet.Cells[destRowIndex, destColumnIndex + 1].GetStyle();
            style2.IsTextWrapped = true;
            Sheet.Cells[destRowIndex, destColumnIndex + 1].SetStyle(style2);

            destRowIndex++;
            if (destRowIndex >= 5)
            {
                destRowIndex = 0;
                destColumnIndex += 2;
            }
        }

        public static void debugOutput(String text)
        {
            // Overwrites debugExport.html in the temp folder on each call.
            StreamWriter writer = File.CreateText(Path.GetTempPath() + "debugExport.html");
            try
            {
                writer.WriteLine(text);
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }
        }

        public class StyleSizzer : Sizzer
        {
            public StringBuilder css = new StringBuilder();
            public StyleSizzer()
                : base("<style", "/style>")
            {
            }

            protected override string onTargetFound(string target)
            {
                // Each style block is gathered into css and replaced with nothing in the body
                // text.
                css.Append(target);
                return "";
            }
        }

        public class TdBackImageSizzer : Sizzer
        {
            UrlSizzer urlSizzer = new UrlSizzer();
            TextIndentSizzer tiSizzer = new TextIndentSizzer();

            public TdBackImageSizzer() : base("<td", ">") { }

            protected override string onTargetFound(string target)
            {
                if (target.IndexOf("background-image") != -1)
                {
                    String image = String.Empty;
                    // Reset before each run, so a url from an earlier td is not reused when this
                    // one has none.
                    urlSizzer.url = null;
                    target = urlSizzer.run(target);
                    // Urls containing "RenderInterface" are removed from the tag without adding an
                    // image.
                    if (urlSizzer.url != null && urlSizzer.url.IndexOf("RenderInterface") == -1)
                        image = "<img src='" + urlSizzer.url + "' />";
                    return target + image;
                }
                // A td with a background image has already returned above, so its text-indent is
                // not converted.
                if (target.IndexOf("text-indent") != -1)
                {
                    tiSizzer.pixel = 0;
                    target = tiSizzer.run(target);
                    if (tiSizzer.pixel > 0)
                    {
                        return target + tiSizzer.getSpace();
                    }
                }
                return target;
            }
        }
    }
}
